using System;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using BralaVik.Helpers;
using BralaVik.Models;
using BralaVik.PageModels;
using BralaVik.RestClient.HostApiData;
using BralaVik.Services;
using Xamarin.Essentials;
using Xamarin.Forms;

namespace BralaVik.Components
{
    /// <summary>
    /// The tutorial overlay of a page: the views of ContentList are shown one at a time over the
    /// page while the page model's ShowTutorial is set. The last step's button (TutorialButtonText)
    /// closes the tutorial and remembers that the page's tutorial was shown.
    /// </summary>
    public class TutorialView : ContentView
    {
        /// <summary>
        /// When the tutorial applies: Always, or only while logged in or logged out.
        /// </summary>
        public static readonly BindableProperty FeatureSetProperty = BindableProperty.Create(nameof(FeatureSet), typeof(NavigationItem.VisibleTypEnum), typeof(TutorialView), NavigationItem.VisibleTypEnum.Always, propertyChanged: (bindable, oldValue, newValue) => ((TutorialView)bindable).UpdateVisibility());

        public NavigationItem.VisibleTypEnum FeatureSet
        {
            get { return (NavigationItem.VisibleTypEnum)GetValue(FeatureSetProperty); }
            set { SetValue(FeatureSetProperty, value); }
        }

        /// <summary>
        /// The steps of the tutorial, in order.
        /// </summary>
        public ObservableCollection<View> ContentList { get; } = new ObservableCollection<View>();

        private readonly ContentView _stepHost;
        private readonly Button _nextButton;
        private BasePageModel _pageModel;
        private int _stepIndex;

        public TutorialView()
        {
            IsVisible = false;

            _stepHost = new ContentView { VerticalOptions = LayoutOptions.FillAndExpand };
            _nextButton = new Button { Margin = new Thickness(20), VerticalOptions = LayoutOptions.End };
            _nextButton.Clicked += (sender, e) => NextStep();

            var layout = new StackLayout();
            layout.Children.Add(_stepHost);
            layout.Children.Add(_nextButton);

            var grid = new Grid();
            grid.Children.Add(new BoxView { Color = StyleSheetValues.FunctionColors.FrameShade, Opacity = 0.7 });
            grid.Children.Add(layout);
            Content = grid;

            ContentList.CollectionChanged += (sender, e) => ShowStep(_stepIndex);
        }

        /// <summary>
        /// True when the tutorial may be shown for the current page model: the tutorial feature is
        /// on and FeatureSet allows the login state.
        /// </summary>
        public bool IsAvailable
        {
            get
            {
                if (_pageModel == null || !FeatureActivationMap.IsFeatureActive(FeatureActivationMap.Tutorial))
                {
                    return false;
                }

                switch (FeatureSet)
                {
                    case NavigationItem.VisibleTypEnum.LoginOnly:
                        return _pageModel.IsLoggedIn;
                    case NavigationItem.VisibleTypEnum.LogoutOnly:
                        return !_pageModel.IsLoggedIn;
                    default:
                        return true;
                }
            }
        }

        /// <summary>
        /// Starts the tutorial again from its first step.
        /// </summary>
        public void Restart()
        {
            ShowStep(0);
            UpdateVisibility();
        }

        protected override void OnBindingContextChanged()
        {
            base.OnBindingContextChanged();

            if (_pageModel != null)
            {
                _pageModel.PropertyChanged -= PageModelPropertyChanged;
            }

            _pageModel = BindingContext as BasePageModel;
            if (_pageModel != null)
            {
                _pageModel.PropertyChanged += PageModelPropertyChanged;
            }

            ShowStep(0);
            UpdateVisibility();
        }

        private void PageModelPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            switch (e.PropertyName)
            {
                case nameof(BasePageModel.ShowTutorial):
                    if (_pageModel.ShowTutorial)
                    {
                        ShowStep(0);
                    }
                    UpdateVisibility();
                    break;
                case nameof(BasePageModel.IsLoggedIn):
                    UpdateVisibility();
                    break;
                case nameof(BasePageModel.TutorialButtonText):
                    ShowStep(_stepIndex);
                    break;
            }
        }

        private void UpdateVisibility()
        {
            var visible = IsAvailable && _pageModel.ShowTutorial && ContentList.Count > 0;
            if (visible)
            {
                Opacity = 1;
            }
            IsVisible = visible;
        }

        private void ShowStep(int index)
        {
            _stepIndex = Math.Max(0, Math.Min(index, ContentList.Count - 1));
            _stepHost.Content = ContentList.Count > 0 ? ContentList[_stepIndex] : null;
            var isLastStep = _stepIndex >= ContentList.Count - 1;
            _nextButton.Text = isLastStep ? (_pageModel?.TutorialButtonText ?? "Got it") : "Next";
        }

        private void NextStep()
        {
            if (_stepIndex < ContentList.Count - 1)
            {
                ShowStep(_stepIndex + 1);
                return;
            }

            if (_pageModel != null)
            {
                // Shown once per page: the page model reads this key when it is created.
                Preferences.Set(AppDataPersistenceKeys.TutorialShownAlready.ToString() + _pageModel.Name.ToString(), true);
                _pageModel.ShowTutorial = false;
            }
            UpdateVisibility();
        }
    }
}
