/*
 * Builds the appliance templates in code, then waits for the page model to arrive as
 * BindingContext and wires its events to show or hide the appliance list, assumptions view and
 * details panel. When the model asks for the finger hint, a timed sequence runs. The horizontal
 * finger slides left and the up finger appears above the list. After one second the down finger
 * appears and all fingers slide toward the requested position. At 1.8 seconds the fingers hide,
 * the model's AnimationRun flag is set and the tutorial popup fades. View changes from the
 * background task go through the dispatcher.
 */
namespace BralaVik.Pages
{
    using System;
    using System.Threading;
    using System.Threading.Tasks;

    using BralaVik.Components;
    using BralaVik.Converters;
    using BralaVik.Helpers;
    using BralaVik.PageModels;
    using BralaVik.Resources;
    using Syncfusion.ListView.XForms;
    using Xamarin.Forms;
    using Xamarin.Forms.Xaml;

    public partial class SpendingAwarenessCalculatorPage : BasePage
    {
        public SpendingAwarenessCalculatorPage()
        {
            this.InitializeComponent();

            // The appliance tiles and the rows of the appliance list are built in code.
            ApplianceTiles.ItemTemplate = CreateApplianceTileTemplate();
            // Each row gets a new ApplianceItemTemplate that holds this page as both parent value
            // and root.
            ApplianceList.ItemTemplate = new DataTemplate(() => new ApplianceItemTemplate { parentValues = new object[] { this }, root = this }.LoadDataTemplate());

            // The page model is set as BindingContext after the page is built (ViewModelLocator),
            // so the subscriptions are made when it arrives.
            BindingContextChanged += (sender, args) =>
            {
            SpendingAwarenessCalculatorPageModel vm = BindingContext as SpendingAwarenessCalculatorPageModel;
            // A null or different BindingContext attaches nothing.
            if (vm == null) return;
            vm.HideListView += () => { ApplianceList.IsVisible = false; };
            vm.HideAssumptionsView += () => { AssumptionsView.IsVisible = false; };
            vm.HideApplianceDetails += () => { ApplianceDetails.IsVisible = false; };
            vm.ShowListView += () => { ApplianceList.IsVisible = true; };
            vm.DismissAllShowListView += () => { ApplianceList.IsVisible = true; AssumptionsView.IsVisible = false; };
            // Only x, the target horizontal position, is used. Task.Run starts the sequence off
            // the UI thread, so the method queues its first view changes on the main thread.
            vm.AnimateFingerHorizontal += (x, y) => { Task.Run(() => AnimateNextUpFinger(x, vm)); };
            vm.CancelAnimation += () =>
            {
                FingerHorizontal.CancelAnimations();
                FingerUp.IsVisible = false;
                FingerDown.IsVisible = false;
            };
            };
        }

        /// <summary>
        /// The first slide goes from the current X to -240, because 40 is subtracted from -200. The
        /// second slide starts at one second and takes 1000 ms.
        /// </summary>
        private void AnimateNextUpFinger(double toValueX, SpendingAwarenessCalculatorPageModel vm)
        {
            Dispatcher.BeginInvokeOnMainThread(() =>
            {
                ApplianceList.IsVisible = true;
                FingerHorizontalToLeft(FingerHorizontal.X, -200);

                FingerUp.IsVisible = true;
                FingerUp.Opacity = 1;
                // The up finger sits 65 units above the list's on-screen top, and the down finger
                // sits 50 units above it.
                FingerUp.TranslationY = ViewExtensions.GetOnScreenPosition(ApplianceList).Y - 65;
                FingerUp.TranslationX = FingerHorizontal.X + 100;

            }
            );

            Device.StartTimer(TimeSpan.FromSeconds(1), () =>
            {
                FingerDown.IsVisible = true;
                FingerDown.Opacity = 1;
                FingerDown.TranslationY = ViewExtensions.GetOnScreenPosition(ApplianceList).Y - 50;

                FingerDown.TranslationX = FingerHorizontal.X + 100;

                // With toValueX 150, the fingers jump to -200 and ease to 110.
                FingerHorizontalToLeft(-200, toValueX);
                // Returning false makes the timer fire once.
                return false;
            });

            Device.StartTimer(TimeSpan.FromSeconds(1.8), () =>
            {
                vm.AnimationRun = true;
                FingerUp.IsVisible = false;
                FingerDown.IsVisible = false;

                FadePanel();
                return false;
            });
        }

        /// <summary>
        /// Queues a 700 ms fade of the popup to transparent, then queues hiding it.
        /// </summary>
        void FadePanel(CancellationTokenSource cancellation = null)
        {
            cancellation = cancellation ?? new CancellationTokenSource();
            Dispatcher.BeginInvokeOnMainThread(() =>
            {
                TutorialPopup.FadeTo(0, 700);
            }
           );
            Dispatcher.BeginInvokeOnMainThread(() =>
            {
                TutorialPopup.IsVisible = false;
            }
           );
        }

        void FingerHorizontalToLeft(double fromValue, double toValueX)
        {
            // Stops any slide already running so that the new slide starts from fromValue.
            FingerHorizontal.CancelAnimations();
            Dispatcher.BeginInvokeOnMainThread(() =>
            {
                FingerHorizontal.TranslationX = fromValue;
                var toValX = toValueX - 40;
                // FadeTo, RotateTo and TranslateTo are not awaited, so all the finger animations
                // run at the same time over one second.
                FingerHorizontal.TranslateTo(toValX, 0, 1000, Easing.CubicOut);
                FingerDown.TranslateTo(toValX, 0, 1000, Easing.CubicOut);
                FingerDown.RotateTo(340, 1000, Easing.CubicOut);
                FingerDown.FadeTo(0.2, 1000, Easing.CubicOut);
                FingerUp.TranslateTo(toValX, 0, 1000, Easing.CubicOut);
                FingerUp.RotateTo(20, 1000, Easing.CubicOut);
                FingerUp.FadeTo(0.2, 1000, Easing.CubicOut);

            }
            );
        }
    }
}
