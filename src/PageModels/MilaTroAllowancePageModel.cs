/*
 * Loads the stored allowance record for the session's primary property and turns it into bindable
 * values for a screen: a help message, three incentive icons with colors, and a ledger list. The
 * record is reloaded whenever the ledger sync service reports new data. Loading runs on the main
 * thread, while the database read and JSON parsing run in a background task. Failures are logged
 * and shown as an alert, and they leave the previously bound values as they were. Each property
 * setter raises a change notification only when the value differs.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using Newtonsoft.Json;
using BralaVik.Helpers;
using BralaVik.Models;
using BralaVik.Pages;
using BralaVik.RestClient.HostApiData;
using BralaVik.Services;
using Xamarin.Forms;
using Microsoft.AppCenter.Analytics;

namespace BralaVik.PageModels
{
    public class MilaTroAllowancePageModel : BasePageModel
    {
        private string _exceededText;
        private Color _firstIncentiveFontIconColor;
        private Color _secondIncentiveFontIconColor;
        private Color _thirdIncentiveFontIconColor;
        private string _firstIncentiveFontIcon;
        private string _secondIncentiveFontIcon;
        private string _thirdIncentiveFontIcon;
        private ObservableCollection<MilaTroLedger> _ledgers;

        public MilaTroAllowancePageModel() : base(NavPageNames.MilaTroAllowance)
        {
            Title = "Allowance";
        }

        public string ExceededText
        {
            get => _exceededText;
            set
            {
                // Ordinal comparison means a change in letter case alone still counts as a new
                // value, while assigning null over null raises no notification.
                if (string.Equals(_exceededText, value, StringComparison.Ordinal))
                {
                    return;
                }

                _exceededText = value;
                OnPropertyChanged();
            }
        }
        
        public Color FirstIncentiveFontIconColor
        {
            get => _firstIncentiveFontIconColor;
            set
            {
                // Nothing is raised when the same color is assigned again, so reloading unchanged
                // data does not cause a redraw.
                if (_firstIncentiveFontIconColor == value)
                {
                    return;
                }

                _firstIncentiveFontIconColor = value;
                OnPropertyChanged();
            }
        }
        
        public Color SecondIncentiveFontIconColor
        {
            get => _secondIncentiveFontIconColor;
            set
            {
                if (_secondIncentiveFontIconColor == value)
                {
                    return;
                }

                _secondIncentiveFontIconColor = value;
                OnPropertyChanged();
            }
        }

        public Color ThirdIncentiveFontIconColor
        {
            get => _thirdIncentiveFontIconColor;
            set
            {
                if (_thirdIncentiveFontIconColor == value)
                {
                    return;
                }

                _thirdIncentiveFontIconColor = value;
                OnPropertyChanged();
            }
        }

        public string FirstIncentiveFontIcon
        {
            get => _firstIncentiveFontIcon;
            set
            {
                if (string.Equals(_firstIncentiveFontIcon, value, StringComparison.Ordinal))
                {
                    return;
                }

                _firstIncentiveFontIcon = value;
                OnPropertyChanged();
            }
        }

        public string SecondIncentiveFontIcon
        {
            get => _secondIncentiveFontIcon;
            set
            {
                if (string.Equals(_secondIncentiveFontIcon, value, StringComparison.Ordinal))
                {
                    return;
                }

                _secondIncentiveFontIcon = value;
                OnPropertyChanged();
            }
        }

        public string ThirdIncentiveFontIcon
        {
            get => _thirdIncentiveFontIcon;
            set
            {
                if (string.Equals(_thirdIncentiveFontIcon, value, StringComparison.Ordinal))
                {
                    return;
                }

                _thirdIncentiveFontIcon = value;
                OnPropertyChanged();
            }
        }

        public ObservableCollection<MilaTroLedger> Ledgers
        {
            get => _ledgers;
            // The setter is protected, so only this class or a subclass can replace the list.
            // Equals here compares collection references, so any newly built collection raises a
            // notification even if its items match.
            protected set
            {
                if (Equals(Ledgers, value))
                {
                    return;
                }

                _ledgers = value;
                OnPropertyChanged();
            }
        }

        protected override void GotNewData(ServerDataSyncService sender,
            ServerDataSyncService.ServerMessageParameter messageParameter)
        {
            // Messages from any other sync service are ignored. The task returned by LoadData is
            // not awaited, so this method returns before loading finishes.
            if (sender is MilaTroLedgersDataSyncService)
            {
                LoadData();
            }
        }
        public override async Task LoadData()
        {
            // The whole load runs on the main thread so that every property assignment below
            // raises its change notification on the UI thread.
            await Device.InvokeOnMainThreadAsync(async () =>
            {
                // Get the details from sqllite storage
                List<MilaTroLedger> ledgers = null;
                // These locals are filled inside the background task and read after it completes.
                // The key starts empty and is set only after every check has passed.
                List<MilaTroLedgerDiscount> discounts = null;
                string key = string.Empty;
                // Awaiting the background task keeps the property updates below from running until
                // the database read and parsing have finished.
                await Task.Run(async () =>
                {
                    try
                    {
                        // Load db for ledgers
                        var milaTroLedgers =
                            DataRepositoryService.MilaTroLedgerRepository.GetByPropertyID(
                                SessionInfo.PrimaryPropertyInfo.AccountNumber,
                                SessionInfo.PrimaryPropertyInfo.ConsumerNumber);
                        // A missing record is handled by the catch below, the same way as
                        // malformed data.
                        if (milaTroLedgers == null)
                        {
                            throw new Exception("No data available");
                        }

                        // If the discount JSON is empty, discounts stays null, and the
                        // completeness check below rejects the record.
                        if (!string.IsNullOrEmpty(milaTroLedgers.DiscountJson))
                        {
                            // Sorting by Order ascending makes indexes 0, 1 and 2 line up with the
                            // first, second and third incentive icons.
                            discounts = JsonConvert
                                .DeserializeObject<List<MilaTroLedgerDiscount>>(milaTroLedgers.DiscountJson)
                                .OrderBy(d => d.Order).ToList();
                        }

                        if (!string.IsNullOrEmpty(milaTroLedgers.LedgerJson))
                        {
                            // Sorting by DateTime descending puts the newest ledger entry first in
                            // the bound list.
                            ledgers = JsonConvert.DeserializeObject<List<MilaTroLedger>>(milaTroLedgers.LedgerJson)
                                .OrderByDescending(l => l.DateTime).ToList();
                        }

                        if (discounts == null || ledgers == null)
                        {
                            throw new DataMisalignedException("Data of discounts or ledger incomplete");
                        }

                        // The screen has exactly three incentive slots. For example, a record with
                        // two discounts is rejected here rather than failing later when
                        // discounts[2] is read.
                        if (discounts.Count != 3)
                        {
                            throw new DataMisalignedException("amount of discounts are not matching 3");
                        }
                        
                        // Names the help message shown for this breach state.
                        key = "AllowanceState_" + milaTroLedgers.BreachState;
                    }
                    catch (Exception e)
                    {
                        // The catch swallows the exception after logging its message and stack
                        // trace, and the alert is awaited from inside the background task.
                        Logging.GetInstance().Log(Logging.Level.Fatal, "Couldn't load MilaTro allowance data: " + e.Message, 
                            e.StackTrace);
                        await PopUpService.Alert("Problem with allowance data. Please check with Northwind Energy",
                            "Ok");
                    }
                });

                // The caught exception never reaches this point, so success has to be checked
                // again here. The count check is needed too, because a record rejected for having
                // two discounts still leaves discounts non-null.
                if (discounts == null || ledgers == null || discounts.Count != 3)
                {
                    return;
                }
                
                // For example, a breach state of 2 produces the key "AllowanceState_2".
                ExceededText = ConfigInfo.LookupHelpMessage(key);
                // Each incentive takes two values from its discount's Active flag: green with a
                // happy face when active, red with a sad face when not.
                FirstIncentiveFontIconColor = discounts[0].Active
                    ? StyleSheetValues.BaseColors.LightPastelGreen
                    : StyleSheetValues.BaseColors.LightPastelRed;
                FirstIncentiveFontIcon = discounts[0].Active
                    ? StyleSheetValues.FontIcons.HappyFace
                    : StyleSheetValues.FontIcons.SadFace;
                SecondIncentiveFontIconColor = discounts[1].Active
                    ? StyleSheetValues.BaseColors.LightPastelGreen
                    : StyleSheetValues.BaseColors.LightPastelRed;
                SecondIncentiveFontIcon = discounts[1].Active
                    ? StyleSheetValues.FontIcons.HappyFace
                    : StyleSheetValues.FontIcons.SadFace;
                ThirdIncentiveFontIconColor = discounts[2].Active
                    ? StyleSheetValues.BaseColors.LightPastelGreen
                    : StyleSheetValues.BaseColors.LightPastelRed;
                ThirdIncentiveFontIcon = discounts[2].Active
                    ? StyleSheetValues.FontIcons.HappyFace
                    : StyleSheetValues.FontIcons.SadFace;

                // A new collection is built on every successful load, which replaces the whole
                // list and always notifies the binding.
                Ledgers = new ObservableCollection<MilaTroLedger>(ledgers);
            });
        }
    }
}
