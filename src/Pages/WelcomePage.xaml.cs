/*
 * Plays a repeating finger-swipe hint while the bound page model's ShowTutorial is true. The flag
 * is read when the binding context is set and on each later ShowTutorial change, and both paths go
 * through CheckForTutorialStart, which sets or clears a cancel flag and starts the loop only when
 * none is running.
 */
using System.Threading.Tasks;
using BralaVik.Models;
using BralaVik.PageModels;
using Syncfusion.SfRotator.XForms;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace BralaVik.Pages
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class WelcomePage : BasePage
    {
        bool _animationRunning;
        /// <summary>
        /// The loop reads this once per full cycle, so setting it true stops the loop after that
        /// cycle ends at x = 0.
        /// </summary>
        bool _animationCancelRequest;

        public WelcomePage()
        {
            InitializeComponent();
        }

        async void Animation()
        {
            _animationRunning = true;

            while( !_animationCancelRequest )
            {
                // FingerDown is not awaited, so both fingers move together, and awaiting FingerUp
                // paces each 1000 ms step.
                FingerDown.TranslateTo( 150, 0, 1000 );
                await FingerUp.TranslateTo( 150, 0, 1000 );
                FingerDown.TranslateTo( 0, 0, 1000 );
                await FingerUp.TranslateTo( 0, 0, 1000 );
                FingerDown.TranslateTo( -150, 0, 1000 );
                await FingerUp.TranslateTo( -150, 0, 1000 );
                FingerDown.TranslateTo( 0, 0, 1000 );
                await FingerUp.TranslateTo( 0, 0, 1000 );
            }

            _animationRunning = false;
        }

        protected override void OnBindingContextChanged()
        {
            base.OnBindingContextChanged();

            CheckForTutorialStart( ( ( BasePageModel ) BindingContext ).ShowTutorial );

            ( ( BasePageModel ) BindingContext ).PropertyChanged += ViewModelPropertyChanged;
        }

        void ViewModelPropertyChanged( object sender, System.ComponentModel.PropertyChangedEventArgs e )
        {
            if( e.PropertyName != "ShowTutorial" )
            {
                return;
            }
            CheckForTutorialStart( ( ( BasePageModel ) sender ).ShowTutorial );
        }

        void CheckForTutorialStart( bool showTutorial )
        {
            if( showTutorial )
            {
                _animationCancelRequest = false;

                // Prevents a second loop, since clearing the cancel flag alone lets a running loop
                // continue.
                if( !_animationRunning )
                {
                    Task.Run( Animation );
                }
            }
            else
            {
                _animationCancelRequest = true;
            }
        }
    }
}
