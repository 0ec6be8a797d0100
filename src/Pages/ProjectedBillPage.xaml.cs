/*
 * Plays a looping finger-swipe hint animation while the bound page model's ShowTutorial is true,
 * and stops it when it turns false. ShowTutorial is read when the binding context is set and on
 * each change, and both paths call CheckForTutorialStart, which steers the loop through two shared
 * flags.
 */
using System;
using System.Linq.Expressions;
using System.Threading.Tasks;
using BralaVik.PageModels;
using Xamarin.Forms;

namespace BralaVik.Pages
{
    public partial class ProjectedBillPage : BasePage
    {
        private bool _animationRunning;
        private bool _animationCancelRequest;

        public ProjectedBillPage()
        {
            InitializeComponent();
        }

        private async Task Animation()
        {
            _animationRunning = true;

            // The cancel flag is checked only between full cycles, so a stop takes effect only
            // after the current four-second cycle ends.
            while (!_animationCancelRequest)
            {
                // FingerDown moves are not awaited, so each runs alongside the awaited FingerUp
                // move to the same offset.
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

            CheckForTutorialStart(((BasePageModel) BindingContext).ShowTutorial);
            ((BasePageModel) BindingContext).PropertyChanged += ViewModelPropertyChanged;
        }

        private void ViewModelPropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            if (e.PropertyName == nameof(ProjectedBillPageModel.ShowTutorial))
            {
                CheckForTutorialStart(((BasePageModel) sender).ShowTutorial);
            }
        }

        private void CheckForTutorialStart(bool showTutorial)
        {
            if (showTutorial)
            {
                // Clearing the request first lets a loop that has not yet exited keep running
                // instead of a second one starting.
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
