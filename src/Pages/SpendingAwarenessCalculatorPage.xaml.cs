/*
 * Runs a looping finger-swipe animation on this page while the bound page model's ShowTutorial is
 * true. The flag is checked when the binding context is set and again on each ShowTutorial change.
 * A cancel flag stops the loop after its current cycle, and a running flag keeps a second loop
 * from starting.
 */
using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using System.ComponentModel;
using System.Threading.Tasks;
using BralaVik.PageModels;

namespace BralaVik.Pages
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class SpendingAwarenessCalculatorPage : BasePage
    {
        private bool _animationRunning = false;
        /// <summary>
        /// Read by Animation only between full cycles, so a stop takes effect up to eight seconds
        /// later.
        /// </summary>
        private bool _animationCancelRequest = false;

        private async Task Animation()
        {
            _animationRunning = true;
            while (!_animationCancelRequest)
            {

                // FingerDown is not awaited, so both images move together and FingerUp's await
                // paces each one-second step.
                FingerDown.TranslateTo(150, 0, 1000);
                await FingerUp.TranslateTo(150, 0, 1000);
                FingerDown.TranslateTo(0, 0, 1000);
                await FingerUp.TranslateTo(0, 0, 1000);
                FingerDown.TranslateTo(-150, 0, 1000);
                await FingerUp.TranslateTo(-150, 0, 1000);
                FingerDown.TranslateTo(0, 0, 1000);
                await FingerUp.TranslateTo(0, 0, 1000);
            }
            _animationRunning = false;
        }

        protected override void OnBindingContextChanged()
        {
            base.OnBindingContextChanged();
            CheckForTutorialStart((BindingContext as BasePageModel).ShowTutorial);

            (BindingContext as BasePageModel).PropertyChanged += ViewModelPropertyChanged;
        }

        private void ViewModelPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == nameof(BasePageModel.ShowTutorial))
            {
                CheckForTutorialStart((sender as BasePageModel).ShowTutorial);
            }
        }

        private void CheckForTutorialStart(bool showTutorial)
        {
            if (showTutorial)
            {
                // Clearing the request before the running check lets a loop still finishing its
                // cycle keep going instead of starting another.
                _animationCancelRequest = false;
                if (!_animationRunning)
                {
                    Task.Run(() => Animation());
                }
            }
            else
            {
                _animationCancelRequest = true;
            }

        }
    }
}
