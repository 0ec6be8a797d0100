/*
 * Holds the bindable state for a step-based journey screen: title texts, the labels and visibility
 * of the cancel, back and next buttons, a content layout and a list of progress views. Every
 * setter ignores an equal value and raises PropertyChanged otherwise. Strings compare ordinally,
 * booleans by value, and the layout and list by reference. The constructor takes the page name
 * from its caller, sets the title and calls UpdateJourney, which builds a 300 by 300 StackLayout
 * holding one label and assigns it to StepContent. StepName and StepProgressBar are never set
 * here, so both stay null.
 */
namespace BralaVik.PageModels
{
    using BralaVik.RestClient.HostApiData;
    using Syncfusion.XForms.ProgressBar;
    using System.Collections.Generic;
    using Xamarin.Forms;

    /// <summary>
    ///     Model for the journey page
    /// </summary>
    public class JourneyPageModel : BasePageModel
    {
        /// <summary>
        ///     String that defines the title of the step (on main stacklayout)
        /// </summary>
        private string _journeyTitle = "This is the journey title";

        private string stepName;
        /// <summary>
        /// The buttons start with the labels Cancel, Back and Next and start visible. The view
        /// reads these defaults at binding, since no notification is raised for them.
        /// </summary>
        private string cancelButton = "Cancel";
        private bool isCancelButtonVisible = true;
        private string backButton = "Back";
        private bool isBackButtonVisible = true;
        private bool isNextButtonVisible = true;
        /// <summary>
        /// Only replacing the whole layout notifies the view; adding or removing children does not
        /// raise a StepContent change.
        /// </summary>
        private StackLayout stepContent;
        private List<View> stepProgressBar;

        public string JourneyTitle { get => this._journeyTitle;
            set
            {
                // Ordinal comparison, so titles that differ only in letter case count as a change.
                if (string.Equals(this._journeyTitle, value, System.StringComparison.Ordinal))
                {
                    return;
                }

                this._journeyTitle = value;
                this.OnPropertyChanged(nameof(this.JourneyTitle));
            }
        }

        public string StepName { get => this.stepName;
            set
            {
                if (string.Equals(this.stepName, value, System.StringComparison.Ordinal))
                {
                    return;
                }

                this.stepName = value;
                this.OnPropertyChanged(nameof(this.StepName));
            }
        }

        public string CancelButtonText { get => this.cancelButton;
            set
            {
                if (string.Equals(this.cancelButton, value, System.StringComparison.Ordinal))
                {
                    return;
                }

                this.cancelButton = value;
                this.OnPropertyChanged(nameof(this.CancelButtonText));
            }
        }

        public bool IsCancelButtonVisible { get => this.isCancelButtonVisible;
            set
            {
                if (this.isCancelButtonVisible == value)
                {
                    return;
                }

                this.isCancelButtonVisible = value;
                this.OnPropertyChanged(nameof(this.IsCancelButtonVisible));
            }
        }

        public string BackButtonText { get => this.backButton;
            set
            {
                if (string.Equals(this.backButton, value, System.StringComparison.Ordinal))
                {
                    return;
                }

                this.backButton = value;
                this.OnPropertyChanged(nameof(this.BackButtonText));
            }
        }

        public bool IsBackButtonVisible { get => this.isBackButtonVisible;
            set
            {
                if (this.isBackButtonVisible == value)
                {
                    return;
                }

                this.isBackButtonVisible = value;
                this.OnPropertyChanged(nameof(this.IsBackButtonVisible));
            }
        }

        private string nextButton = "Next";

        public string NextButtonText { get => this.nextButton;
            set
            {
                if (string.Equals(this.nextButton, value, System.StringComparison.Ordinal))
                {
                    return;
                }

                this.nextButton = value;
                this.OnPropertyChanged(nameof(this.NextButtonText));
            }
        }

        public bool IsNextButtonVisible { get => this.isNextButtonVisible;
            set
            {
                if (this.isNextButtonVisible == value)
                {
                    return;
                }

                this.isNextButtonVisible = value;
                this.OnPropertyChanged(nameof(this.IsNextButtonVisible));
            }
        }

        public StackLayout StepContent { get => this.stepContent;
            set
            {
                // Reference comparison: assigning the same layout instance again is ignored, even
                // if its children have changed since the last assignment.
                if (Equals(this.stepContent, value))
                {
                    return;
                }

                this.stepContent = value;
                this.OnPropertyChanged(nameof(this.StepContent));
            }
        }

        public List<View> StepProgressBar { get => this.stepProgressBar;
            set
            {
                // Reference comparison, so a new list holding the same views still notifies, while
                // adding to the current list does not.
                if (Equals(this.StepProgressBar, value))
                {
                    return;
                }

                this.stepProgressBar = value;
                this.OnPropertyChanged(nameof(this.StepProgressBar));
            }
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="JourneyPageModel"/> class.
        /// </summary>
        public JourneyPageModel(NavPageNames modelName)
            : base(modelName)
        {
            this.Title = "Journey";
            // Runs in the constructor, so StepContent already holds a layout before any view binds
            // to this model.
            this.UpdateJourney();
        }

        private void UpdateJourney()
        {
            // The size and background are fixed here; the single label below is the layout's only
            // child.
            StackLayout stepContainer = new StackLayout()
            {
                HeightRequest = 300,
                WidthRequest = 300,
                BackgroundColor = Color.AliceBlue
            };
            stepContainer.Children.Add(new Label()
            {
                Text = "hello"            
            });

            // The previous value is null or another instance, so this assignment always raises
            // PropertyChanged.
            this.StepContent = stepContainer;
        }
    }
}
