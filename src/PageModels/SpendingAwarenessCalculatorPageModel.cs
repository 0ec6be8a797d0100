/*
 * Works out and shows a household's estimated daily electricity use per appliance category as a
 * doughnut chart, with panels for adding and removing individual appliance items. The constructor
 * loads the saved appliance group, builds the commands and text, subscribes to the
 * daily-wattage-changed message and queues a first recalculation. RecalculateData turns item Wh
 * into per-list and per-category kWh and percentages. It then trims the chart to the categories in
 * use, or resets everything to defaults when nothing is used. SelectedIndex points into the
 * trimmed category list, and every change to it refreshes the centre label and the IsSelected
 * flags on the lists. Opening a list's details sets CurrentApplianceList, which the add and delete
 * commands act on, and closing it saves the group and reloads it from storage.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Input;
using BralaVik.Data.Models;
using BralaVik.Helpers;
using BralaVik.RestClient.HostApiData;
using BralaVik.Services;
using Syncfusion.SfChart.XForms;
using Xamarin.Forms;
using ApplianceCategory = BralaVik.Helpers.ApplianceCategory;

namespace BralaVik.PageModels
{
    public class SpendingAwarenessCalculatorPageModel : BasePageModel
    {
        #region Fields
        /// <summary>
        /// Holds every appliance list and the full category list. DoneApplianceDetails replaces it
        /// with a freshly loaded instance, so code must not keep an older reference to it.
        /// </summary>
        private ApplianceGroup _applianceGroup;
        /// <summary>
        /// The subset of categories the chart shows, as returned by RemoveUnused. The palette order
        /// and _selectedIndex both follow this list, not the full one.
        /// </summary>
        private ApplianceCategories _applianceCategoriesDisplay;
        private string _selectedItemName;
        private bool _isAverageHousehold;
        /// <summary>
        /// Index into ApplianceCategoriesDisplay.CategoryList, where -1 means no category is
        /// selected and the centre shows household totals.
        /// </summary>
        private int _selectedIndex;
        private bool _showApplianceDetails;
        private bool _animationOn;
        private ChartColorCollection _colorPalette;
        private Color _selectedColor;
        private ApplianceList _currentApplianceList;
        private Thickness _legendMargin;
        private string _electricityConsumptionWebsite;
        private object _timeOfUse;
        private string _displayApplianceListTitle;
        private ICommand _showTipsCommand;
        private ICommand _resetCommand;
        private ICommand _closeApplianceDetailsCommand;
        private ICommand _openApplianceDetailsCommand;
        private ICommand _addApplianceItemCommand;
        private ICommand _deleteApplianceItemCommand;
        private ICommand _showApplianceAvarageLinkCommand;
        private ICommand _showInfoCommand;
        /// <summary>
        /// Text for the info popup, taken from the config message list or from the built-in
        /// fallback set in InitaliseData.
        /// </summary>
        private string _applianceTipText;
        private FormattedString _disclaimerContent;
        private ICommand _showDisclaimerCommand;
        private ICommand _shareCommand;
        #endregion Fields

        #region Events
        // The page shows and hides its panels and runs the tutorial finger animation on these.
        public event Action HideListView;
        public event Action HideAssumptionsView;
        public event Action HideApplianceDetails;
        public event Action ShowListView;
        public event Action DismissAllShowListView;
        public event Action CancelAnimation;
        public event Action<double, double> AnimateFingerHorizontal;
        #endregion Events

        #region Properties
        /// <summary>
        /// Set once the page has shown the finger animation, so it runs only once.
        /// </summary>
        public bool AnimationRun { get; set; }

        /// <summary>
        /// Replacing the group raises a change only when the new instance differs, so reloading the
        /// same object would not notify bindings.
        /// </summary>
        public ApplianceGroup ApplianceGroup
        {
            get { return _applianceGroup; }
            set
            {
                if (Equals(_applianceGroup, value)) return;
                _applianceGroup = value;
                OnPropertyChanged();
            }
        }

        public ApplianceCategories ApplianceCategoriesDisplay
        {
            get { return _applianceCategoriesDisplay; }
            set
            {
                if (Equals(_applianceCategoriesDisplay, value)) return;
                _applianceCategoriesDisplay = value;
                OnPropertyChanged();
            }
        }

        public string SelectedItemName
        {
            get { return _selectedItemName; }
            set
            {
                if (string.Equals(_selectedItemName, value, StringComparison.Ordinal)) return;
                _selectedItemName = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// True while the chart shows default average data. RecalculateData clears it once any
        /// category has kWh, and ResetDisplay sets it again. ShowTips uses it to decide whether to
        /// pass the current data on.
        /// </summary>
        public bool IsAverageHousehold
        {
            get { return _isAverageHousehold; }
            set
            {
                if (_isAverageHousehold == value) return;
                _isAverageHousehold = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Changing the index always refreshes the label and the list selection flags, while
        /// setting the same value does nothing. Code that must refresh anyway calls RefreshDisplay
        /// directly.
        /// </summary>
        public int SelectedIndex
        {
            get
            {
                return _selectedIndex;
            }
            set
            {
                if (_selectedIndex != value)
                {
                    _selectedIndex = value;
                    OnPropertyChanged();
                    RefreshDisplay();
                }
            }
        }

        public bool ShowApplianceDetails
        {
            get { return _showApplianceDetails; }
            set
            {
                if (_showApplianceDetails == value) return;
                _showApplianceDetails = value;
                OnPropertyChanged();
            }
        }


        /// <summary>
        /// True only when the primary property's type is exactly "R". The value is read on each get
        /// and raises no change notification.
        /// </summary>
        public bool ShowShowTips => SessionInfo.PrimaryPropertyInfo.PropertyType == "R";

        public bool AnimationOn
        {
            get { return _animationOn; }
            set
            {
                if (_animationOn == value) return;
                _animationOn = value;
                OnPropertyChanged();
            }
        }

        public ChartColorCollection ColorPalette
        {
            get { return _colorPalette; }
            set
            {
                if (Equals(_colorPalette, value)) return;
                _colorPalette = value;
                OnPropertyChanged();
            }
        }

        public Color SelectedColor
        {
            get { return _selectedColor; }
            set
            {
                if (_selectedColor == value) return;
                _selectedColor = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// The list open in the details panel. AddApplianceItem and DeleteApplianceItem dereference
        /// it without a null check, so they need OpenApplianceDetails to have run first.
        /// </summary>
        public ApplianceList CurrentApplianceList
        {
            get { return _currentApplianceList; }
            set
            {
                if (Equals(_currentApplianceList, value)) return;
                _currentApplianceList = value;
                OnPropertyChanged();
            }
        }

        public Thickness LegendMargin
        {
            get { return _legendMargin; }
            set
            {
                if (_legendMargin == value) return;
                _legendMargin = value;
                OnPropertyChanged();
            }
        }

        public string ElectricityConsumptionWebsite
        {
            get { return _electricityConsumptionWebsite; }
            set
            {
                if (string.Equals(_electricityConsumptionWebsite, value, StringComparison.Ordinal)) return;
                _electricityConsumptionWebsite = value;
                OnPropertyChanged();
            }
        }

        public object TimeOfUse
        {
            get { return _timeOfUse; }
            set
            {
                if (Equals(_timeOfUse, value)) return;
                _timeOfUse = value;
                OnPropertyChanged();
            }
        }

        public string DisplayApplianceListTitle
        {
            get { return _displayApplianceListTitle; }
            set
            {
                if (string.Equals(_displayApplianceListTitle, value, StringComparison.Ordinal)) return;
                _displayApplianceListTitle = value;
                OnPropertyChanged();
            }
        }

        public ICommand ShowTipsCommand
        {
            get { return _showTipsCommand; }
            set
            {
                if (Equals(_showTipsCommand, value)) return;
                _showTipsCommand = value;
                OnPropertyChanged();
            }
        }

        public ICommand ResetCommand
        {
            get { return _resetCommand; }
            set
            {
                if (Equals(_resetCommand, value)) return;
                _resetCommand = value;
                OnPropertyChanged();
            }
        }

        public ICommand CloseApplianceDetailsCommand
        {
            get { return _closeApplianceDetailsCommand; }
            set
            {
                if (Equals(_closeApplianceDetailsCommand, value)) return;
                _closeApplianceDetailsCommand = value;
                OnPropertyChanged();
            }
        }

        public ICommand OpenApplianceDetailsCommand
        {
            get { return _openApplianceDetailsCommand; }
            set
            {
                if (Equals(_openApplianceDetailsCommand, value)) return;
                _openApplianceDetailsCommand = value;
                OnPropertyChanged();
            }
        }

        public ICommand AddApplianceItemCommand
        {
            get { return _addApplianceItemCommand; }
            set
            {
                if (Equals(_addApplianceItemCommand, value)) return;
                _addApplianceItemCommand = value;
                OnPropertyChanged();
            }
        }

        public ICommand DeleteApplianceItemCommand
        {
            get { return _deleteApplianceItemCommand; }
            set
            {
                if (Equals(_deleteApplianceItemCommand, value)) return;
                _deleteApplianceItemCommand = value;
                OnPropertyChanged();
            }
        }

        public ICommand ShowApplianceAvarageLinkCommand
        {
            get { return _showApplianceAvarageLinkCommand; }
            set
            {
                if (Equals(_showApplianceAvarageLinkCommand, value)) return;
                _showApplianceAvarageLinkCommand = value;
                OnPropertyChanged();
            }
        }

        public ICommand ShowInfoCommand
        {
            get { return _showInfoCommand; }
            set
            {
                if (Equals(_showInfoCommand, value)) return;
                _showInfoCommand = value;
                OnPropertyChanged();
            }
        }

        public ICommand ShowDisclaimerCommand
        {
            get { return _showDisclaimerCommand; }
            set
            {
                if (Equals(_showDisclaimerCommand, value)) return;
                _showDisclaimerCommand = value;
                OnPropertyChanged();
            }
        }

        public ICommand ShareCommand
        {
            get { return _shareCommand; }
            set
            {
                if (Equals(_shareCommand, value)) return;
                _shareCommand = value;
                OnPropertyChanged();
            }
        }

        #endregion Properties

        #region Create and Initialise
        public SpendingAwarenessCalculatorPageModel() :
            base(NavPageNames.ApplianceCalculator)
        {
            Title = "Appliance calculator";
            IsBusy = false;

            // The subscriber key is the message string rather than this instance, so a handler
            // left by an earlier page model under the same key is removed here. Without this, that
            // handler would stay registered next to the new one.
            MessagingCenter.Unsubscribe<object>(ApplianceGroup.DailyWattageChangedMessage, ApplianceGroup.DailyWattageChangedMessage);

            ApplianceGroup = new ApplianceGroup();
            // The saved data must be loaded before InitaliseData and RecalculateData read the
            // group.
            ApplianceGroup.LoadPersistentData();

            // Commands are created before the data because the disclaimer's link span captures
            // ShowApplianceAvarageLinkCommand. Reversing these calls would leave that tap with no
            // command.
            InitialiseCommands();
            InitaliseData();

            // Each wattage-changed message triggers a full recalculation, which itself runs later
            // on the main thread.
            MessagingCenter.Subscribe<object>(ApplianceGroup.DailyWattageChangedMessage, ApplianceGroup.DailyWattageChangedMessage, (obj) =>
            {
                RecalculateData();
            });
            // Only queues the first calculation, so the chart and labels fill in after the
            // constructor returns.
            RecalculateData();

            AnimationOn = true;
        }

        private void InitialiseCommands()
        {
            ShowTipsCommand =
             new Command(async () => await ShowTips());
            ResetCommand =
                new Command(ResetDisplay);
            CloseApplianceDetailsCommand =
                new Command(DoneApplianceDetails);
            OpenApplianceDetailsCommand =
             new Command<ApplianceList>(
                (ApplianceList applianceList) =>
                {
                    OpenApplianceDetails(applianceList);
                });

            AddApplianceItemCommand =
                new Command(AddApplianceItem);

            DeleteApplianceItemCommand =
                new Command<ApplianceItem>(
                (ApplianceItem applianceItem) =>
        {
            DeleteApplianceItem(applianceItem);
        });

            ShowApplianceAvarageLinkCommand =
                new Command(CallGovernmentExternalLinkHouseholdData);
            // Unlike the other commands, this one is a TrackerCommand and receives an action name
            // and this page model along with the popup action.
            ShowInfoCommand =
                new TrackerCommand(async () =>
                    {
                        await PopUpService.Alert(_applianceTipText, "Ok");
                    }, ActionNames.ApplianceCalculatorInfo, this);
            ShowDisclaimerCommand =
                new Command(async () =>
                {
                    await PopUpService.Alert(_disclaimerContent, "Ok");
                });

            ShareCommand = new Command(async () =>
           {
               await ShareScreen();
           });
        }

        private void InitaliseData()
        {
            // Writing the field skips the setter, so no RefreshDisplay runs before the display
            // categories exist.
            _selectedIndex = -1;
            IsAverageHousehold = true;
            ElectricityConsumptionWebsite = ConfigInfo.GetUrl("EnergyAustralianGovernment");
            // Looks up the tooltip by exact name. A missing message or an empty Content both fall
            // through to the fallback text below.
            HelpMessage message = ConfigInfo.MessageList.FirstOrDefault(mess => mess.Name.Equals("ApplianceCalculatorToolTip"));

            _applianceTipText = message?.Content;
            if (string.IsNullOrEmpty(_applianceTipText))
            {
                _applianceTipText = "How do your household appliances contribute to your energy usage?\n\nTo estimate your household appliance usage, tap on one of the electrical appliance pictures used in your home and add the quantity, wattage and how many hours per day you use them\n\nThe chart will change as you add appliances. Tap on the category in the chart and more information will display\n\nYou can send or save a copy of your chart by selecting the share icon\n\nTap the Reset button to clear your appliance information and return the chart to the average Australian household default setting";
            }
            // Three spans: the guidance text, the configured website set apart by blank lines and
            // coloured as a link whose tap opens it, and a closing note.
            _disclaimerContent = new FormattedString()
            {
                Spans =
                {
                    new Span
                    {
                        Text = "The appliance calculator should be used as a guide only. Your actual electricity consumption is dependent on: the " +
                               "type of appliances, type of housing and the number of people in the home. Figures are calculated using"
                    },
                    new Span
                    {
                        Text = "\n\n" + ElectricityConsumptionWebsite + "\n\n",
                        TextColor = StyleSheetValues.FunctionColors.Hyperlink,
                        GestureRecognizers = { new TapGestureRecognizer(){Command=ShowApplianceAvarageLinkCommand} }
                    },
                    new Span
                    {
                        Text = "Always consider the energy star rating when purchasing new appliances"
                    }
                }
            };
        }

        /// <summary>
        /// load all colors from all appliances having some values
        /// and it only displays colors for used appliances (based on when the user has entered some values
        /// </summary>
        private void LoadColorCollectionForChart()
        {
            // Colours are added in the same order as the displayed categories, so chart segment i
            // and palette entry i match. The list must be rebuilt whenever
            // ApplianceCategoriesDisplay changes.
            ChartColorCollection chartColors = new ChartColorCollection();
            for (int i = 0; i < ApplianceCategoriesDisplay.CategoryList.Count; i++)
            {
                chartColors.Add(ApplianceCategoriesDisplay.CategoryList[i].BackgroundColor);
            }
            ColorPalette = chartColors;
        }
        #endregion Create and Initialise

        /// <summary>
        /// Builds the centre label and the list highlighting from _selectedIndex, and the index
        /// must be valid for ApplianceCategoriesDisplay when it is 0 or more.
        /// </summary>
        private void RefreshDisplay()
        {
            if (_selectedIndex >= 0)
            {
                SelectedColor = ApplianceCategoriesDisplay.CategoryList[_selectedIndex].BackgroundColor;
                SelectedItemName = ApplianceCategoriesDisplay.CategoryList[_selectedIndex].Title;
                var totalKwh = ApplianceCategoriesDisplay.CategoryList[_selectedIndex].TotalKwh;

                if (totalKwh > 0)
                {
                    // For example, a TotalKwh of 2.345 gives the title followed by lines "2.35
                    // kWh" and "per day". Categories with zero kWh show the title alone.
                    SelectedItemName += string.Format("\n{0:0.00} kWh\nper day", totalKwh);
                }

                foreach (ApplianceList list in ApplianceGroup.GroupList)
                {
                    // Lists are matched to the selected category by CategoryType against the
                    // category Id, so every list of that category is flagged and all others are
                    // cleared.
                    if (list.CategoryType == ApplianceCategoriesDisplay.CategoryList[_selectedIndex].Id)
                    {
                        list.IsSelected = true;
                    }
                    else
                    {
                        list.IsSelected = false;
                    }
                }
            }
            else
            {
                foreach (ApplianceList list in ApplianceGroup.GroupList)
                {
                    list.IsSelected = false;
                }

                // With no selection, the wording depends on whether the group still holds its
                // default values.
                SelectedItemName = ApplianceGroup.IsDefaultValues()
                    ? "Average\nAustralian\nhousehold\nusage"
                    : "Your average\nhousehold\nusage";
            }

            UpdateApplicationTitle();
        }

        /// <summary>
        /// All the work is posted to the main thread, so callers return before the totals change.
        /// Anything that needs the new values must run after this queued work, not on the next
        /// line.
        /// </summary>
        private void RecalculateData()
        {
            Device.BeginInvokeOnMainThread(() =>
            {
                double totalCategoryWattage = 0;
                foreach (ApplianceCategory category in ApplianceGroup.ApplianceCategories.CategoryList)
                {
                    var appliances = ApplianceGroup.GroupList.Where(
                        appliancegroup => appliancegroup.CategoryType == category.Id);

                    double totalWattagePerCategory = 0;
                    foreach (ApplianceList list in appliances)
                    {
                        if (list.Items != null)
                        {
                            // Item daily Wh are summed and divided by 1000. For example, items of
                            // 1500 Wh and 500 Wh give a TotalDailyKwh of 2. Lists whose Items is
                            // null keep their previous TotalDailyKwh and add nothing to the
                            // category.
                            list.TotalDailyKwh = list.Items.Sum(applianceItem => applianceItem.DailyWh) / 1000;
                            totalWattagePerCategory += list.TotalDailyKwh;
                        }
                    }

                    totalCategoryWattage = totalCategoryWattage + totalWattagePerCategory;
                    // The category's total is written back by looking it up by Id in the same list
                    // being iterated.
                    ApplianceGroup.ApplianceCategories.CategoryList.FirstOrDefault(
                        categories => categories.Id == category.Id)
                        .TotalKwh = totalWattagePerCategory;
                }


                foreach (ApplianceList appliance in ApplianceGroup.GroupList)
                {
                    // HasItems is true only for a non-null, non-empty collection.
                    // DeleteApplianceItem sets an emptied collection to null, so both cases read
                    // as unused.
                    appliance.HasItems = appliance.Items != null && appliance.Items.Count > 0;
                    appliance.Image = appliance.Image;
                }

                // When nothing has any kWh, for example after the last item is deleted, the else
                // branch calls ResetDisplay. That resets and saves the whole group back to
                // defaults.
                if (totalCategoryWattage > 0)
                {
                    IsAverageHousehold = false;
                    foreach (ApplianceCategory category in ApplianceGroup.ApplianceCategories.CategoryList)
                    {
                        // Each category's share of the whole. For example, 3 kWh out of a 12 kWh
                        // total gives an EnergyPercent of 25.
                        category.EnergyPercent = category.TotalKwh * 100 / totalCategoryWattage;
                    }

                    foreach (ApplianceCategory category in ApplianceGroup.ApplianceCategories.CategoryList)
                    {
                        var totalCategoryWattagePerCategory = ApplianceGroup.ApplianceCategories.CategoryList.FirstOrDefault(
                            categories => categories.Id == category.Id)
                        .TotalKwh;

                        var appliances = ApplianceGroup.GroupList.Where(
                        appliancegroup => appliancegroup.CategoryType == category.Id);
                        foreach (ApplianceList list in appliances)
                        {
                            if (list.Items != null)
                            {
                                // The guard gives 0 for a list whose category total is zero, which
                                // avoids a division by zero.
                                list.PercentOfCategory = totalCategoryWattagePerCategory > 0 ? list.Items.Sum(applianceItem => (applianceItem.DailyWh * 100 / totalCategoryWattagePerCategory)) : 0;
                            }
                        }
                    }

                    CropDoughnutForUsedOnly();
                }
                else
                {
                    ResetDisplay();
                }
            });
        }

        /// <summary>
        /// Swaps in the trimmed category list and rebuilds its palette before any index into it is
        /// used.
        /// </summary>
        private void CropDoughnutForUsedOnly()
        {
            ApplianceCategoriesDisplay = ApplianceGroup.ApplianceCategories.RemoveUnused();
            LoadColorCollectionForChart();
            // Trimming can shrink the list under the selection. For example, with index 4 selected
            // and the list shrinking from 5 to 4 entries, 4 >= 4 clears the selection to -1.
            if (_selectedIndex >= ApplianceCategoriesDisplay.CategoryList.Count)
            {
                SelectedIndex = -1;
            }
            // Runs even when the index is unchanged, because the category titles, kWh and colours
            // may have changed.
            RefreshDisplay();
        }

        #region Action

        /// <summary>
        /// Reached from the reset button and from RecalculateData whenever the total is zero.
        /// </summary>
        private void ResetDisplay()
        {
            ShowApplianceDetails = false;
            DismissAllShowListView?.Invoke();
            // The selection is cleared before the data is reset, so the setter's refresh still
            // indexes the old display list safely.
            SelectedIndex = -1;
            ApplianceGroup.ApplianceCategories.Reset();
            ApplianceGroup.Reset();

            // Rebuilds the chart from the reset categories without another recalculation pass.
            CropDoughnutForUsedOnly();

            IsAverageHousehold = true;
            // Saving makes the reset survive a reload such as the one in DoneApplianceDetails.
            ApplianceGroup.PersistData();
        }

        private void CallGovernmentExternalLinkHouseholdData()
        {
            // The launch is not awaited, so the command returns at once.
            Xamarin.Essentials.Launcher.OpenAsync(new Uri(ConfigInfo.GetUrl("EnergyAustralianGovernment")));
        }

        private async Task ShowTips()
        {
            // Passing null lets the tips page set up its own average values, while a customised
            // household passes its current group.
            if (IsAverageHousehold)
            {
                // go to tips page directly (it will pre-set the average value)
                // to make tips display average values
                await NavigationService.GoToAsync(NavPageNames.ApplianceTips, null);
            }
            else
            {
                // go to tips page with current data
                await NavigationService.GoToAsync(NavPageNames.ApplianceTips, ApplianceGroup);
            }
        }

        /// <summary>
        /// The group is saved before it is reloaded, so the fresh instance read from storage
        /// contains the edits just made. The recalculation then runs on that new instance.
        /// </summary>
        private void DoneApplianceDetails()
        {
            ShowApplianceDetails = false;
            HideListView?.Invoke();
            ApplianceGroup.PersistData();
            ApplianceGroup = new ApplianceGroup();
            ApplianceGroup.LoadPersistentData();
            RecalculateData();
        }

        private void OpenApplianceDetails(ApplianceList selectedItem)
        {
            // Sets the list before updating the title, because UpdateApplicationTitle reads
            // CurrentApplianceList.
            ShowApplianceDetails = true;
            CurrentApplianceList = selectedItem;
            UpdateApplicationTitle();
            HideAssumptionsView?.Invoke();
            ShowListView?.Invoke();
            // The first time a list opens, the finger shows where its items are.
            if (!AnimationRun)
            {
                AnimateFingerHorizontal?.Invoke(200, 0);
            }
        }

        /// <summary>
        /// The title is empty when no list is open. It gets a count only with more than one item,
        /// for example the list title followed by " (3)".
        /// </summary>
        private void UpdateApplicationTitle()
        {
            string title = string.Empty;
            if (CurrentApplianceList != null)
            {
                title = CurrentApplianceList.Title;
                if (CurrentApplianceList.Items != null)
                {
                    if (CurrentApplianceList.Items.Count > 1)
                    {
                        title += $" ({CurrentApplianceList.Items.Count})";
                    }
                }
            }
            DisplayApplianceListTitle = title;
        }

        private void AddApplianceItem()
        {
            // Lists with no items hold null rather than an empty collection, so the collection is
            // created on first add.
            if (CurrentApplianceList.Items == null)
            {
                CurrentApplianceList.Items = new System.Collections.ObjectModel.ObservableCollection<ApplianceItem>();
            }

            // Inserting at index 0 puts the new item first. The default daily minutes are split
            // into whole hours and the leftover minutes, and the new item starts with the list's
            // default amount and wattage.
            CurrentApplianceList.Items.Insert(0, new ApplianceItem()
            {
                Amount = CurrentApplianceList.DefaultAmount,
                Wattage = CurrentApplianceList.DefaultWattage,
                MinutesUsedPerDay = CurrentApplianceList.DefaultMinutesUsedPerDay % 60,
                HoursUsedPerDay = Convert.ToInt32(CurrentApplianceList.DefaultMinutesUsedPerDay / 60)
            });
            // Totals, percentages, chart trimming and HasItems all update through this queued
            // recalculation.
            RecalculateData();
        }

        private void DeleteApplianceItem(ApplianceItem selectedItem)
        {
            CurrentApplianceList.Items.Remove(selectedItem);
            // An emptied collection is set back to null to match the "no items" form that
            // RecalculateData and AddApplianceItem expect.
            if (CurrentApplianceList.Items.Count == 0)
            {
                CurrentApplianceList.Items = null;
            }
            RecalculateData();
        }
        #endregion Action
        /// <summary>
        /// Perform application updates on the view is going to appear
        /// </summary>
        /// <param name="sender">View is going to appear</param>
        /// <param name="e">Event arguments</param>
        public override void ViewIsAppearing(object sender, EventArgs e)
        {
            base.ViewIsAppearing(sender, e);
            // Refreshes the label and selection when the page shows again, for example after
            // returning from the tips page.
            RefreshDisplay();
        }

        public override void ViewIsDisappearing(object sender, EventArgs e)
        {
            base.ViewIsDisappearing(sender, e);
            // Stops any finger animation still running when the page goes away.
            CancelAnimation?.Invoke();
        }

        private async Task ShareScreen()
        {
            // Passes the file name "appliances.png" and the title "Appliances" to the share
            // helper.
            await Share.ShareScreen("appliances.png", "Appliances");
        }
    }
}
