/*
 * Backs the plan details page. LoadData reads the primary property's contacts and plan from local
 * repositories on a background thread, maps the plan and its embedded JSON, and builds the peak
 * season lines through GetPeakPeriodList. It then sets the bindable text properties on the main
 * thread. GotNewData reruns LoadData when the plan sync service reports new data, and ForceRefresh
 * asks that service to refresh. CallUsCommand dials CallUsPhoneNumber, which only LoadData fills
 * in, so the command has a number only after a load has found a matching contact.
 */
using AutoMapper;
using BralaVik.Models;
using BralaVik.RestClient.HostApiData;
using BralaVik.Services;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Input;
using Xamarin.Essentials;
using Xamarin.Forms;
using BralaVik.Data.Models;
using Newtonsoft.Json;
using BralaVik.Helpers;

namespace BralaVik.PageModels
{
    public class BralaVikMyPlanPageModel : BasePageModel
    {
        /// <summary>
        /// Backing fields for the bindable properties below; the shown code assigns them only
        /// through the property setters, so every change raises its notification.
        /// </summary>
        private string _planNameText;
        private string _peakAllowanceText;
        private string _annualPaymentText;
        private string _monthlyPaymentText;
        private string _fixedChargeText;
        private string _variableChargeText;
        private string _peakBonusText;
        private string _peakBonusHeaderText;
        private string _peakSeasonText;
        private string _peakFreeText;
        private string _callUsPhoneNumber;
        private ICommand _callUsCommand;

        /// <summary>
        /// Registers the page under its navigation name with the base class, then creates the
        /// command so bindings find it on first read.
        /// </summary>
        public BralaVikMyPlanPageModel() : base(NavPageNames.MilaTroPlanDetails)
        {
            this.Title = "Plan details";

            InitialiseCommands();
        }

        /// <summary>
        /// Initialise view model commands.
        /// </summary>
        private void InitialiseCommands()
        {
            // The lambda awaits CallUs so its alerts run inside the command, but Command still
            // treats it as a fire-and-forget async delegate, so Execute returns at the first
            // await.
            this.CallUsCommand = new Xamarin.Forms.Command(async () => await this.CallUs());
        }

        #region properties

        public string PlanNameText
        {
            get => _planNameText;
            set
            {
                // The ordinal comparison skips the notification when the text is unchanged; every
                // text property here follows the same pattern.
                if (string.Equals(_planNameText, value, System.StringComparison.Ordinal))
                    return;
                _planNameText = value;
                OnPropertyChanged(nameof(PlanNameText));
            }
        }

        public string PeakAllowanceText
        {
            get => _peakAllowanceText;
            set
            {
                if (string.Equals(_peakAllowanceText, value, System.StringComparison.Ordinal))
                    return;
                _peakAllowanceText = value;
                OnPropertyChanged(nameof(PeakAllowanceText));
            }
        }

        public string AnnualPaymentText
        {
            get => _annualPaymentText;
            set
            {
                if (string.Equals(_annualPaymentText, value, System.StringComparison.Ordinal))
                    return;
                _annualPaymentText = value;
                OnPropertyChanged(nameof(AnnualPaymentText));
            }
        }

        public string MonthlyPaymentText
        {
            get => _monthlyPaymentText;
            set
            {
                if (string.Equals(_monthlyPaymentText, value, System.StringComparison.Ordinal))
                    return;
                _monthlyPaymentText = value;
                OnPropertyChanged(nameof(MonthlyPaymentText));
            }
        }

        public string FixedChargeText
        {
            get => _fixedChargeText;
            set
            {
                if (string.Equals(_fixedChargeText, value, System.StringComparison.Ordinal))
                    return;
                _fixedChargeText = value;
                OnPropertyChanged(nameof(FixedChargeText));
            }
        }

        public string VariableChargeText
        {
            get => _variableChargeText;
            set
            {
                if (string.Equals(_variableChargeText, value, System.StringComparison.Ordinal))
                    return;
                _variableChargeText = value;
                OnPropertyChanged(nameof(VariableChargeText));
            }
        }
        public string PeakBonusText
        {
            get => _peakBonusText;
            set
            {
                if (string.Equals(_peakBonusText, value, System.StringComparison.Ordinal))
                    return;
                _peakBonusText = value;
                OnPropertyChanged(nameof(PeakBonusText));
            }
        }

        public string PeakBonusHeaderText
        {
            get => _peakBonusHeaderText;
            set
            {
                if (string.Equals(_peakBonusHeaderText, value, System.StringComparison.Ordinal))
                    return;
                _peakBonusHeaderText = value;
                OnPropertyChanged(nameof(PeakBonusHeaderText));
            }
        }

        /// <summary>
        /// Holds one line per peak period from GetPeakPeriodList, which LoadData joins with
        /// newlines.
        /// </summary>
        public string PeakSeasonText
        {
            get => _peakSeasonText;
            set
            {
                if (string.Equals(_peakSeasonText, value, System.StringComparison.Ordinal))
                    return;
                _peakSeasonText = value;
                OnPropertyChanged(nameof(PeakSeasonText));
            }
        }

        /// <summary>
        /// Set only when the plan has a property type; an empty type leaves the previous text in
        /// place.
        /// </summary>
        public string PeakFreeText
        {
            get => _peakFreeText;
            set
            {
                if (string.Equals(_peakFreeText, value, System.StringComparison.Ordinal))
                    return;
                _peakFreeText = value;
                OnPropertyChanged(nameof(PeakFreeText));
            }
        }

        /// <summary>
        /// phone number of the contact centre for CallUsCommand to dial.
        /// </summary>
        public string CallUsPhoneNumber
        {
            get => _callUsPhoneNumber;
            set
            {
                if (string.Equals(_callUsPhoneNumber, value, StringComparison.Ordinal))
                    return;
                _callUsPhoneNumber = value;
                OnPropertyChanged(nameof(CallUsPhoneNumber));
            }
        }

        /// <summary>
        /// Command for user to press if they want to call the contact centre relevant for this page.
        /// </summary>
        public ICommand CallUsCommand
        {
            get => _callUsCommand;
            set
            {
                // Compares commands by reference, so assigning a new Command instance always
                // notifies.
                if (object.Equals(_callUsCommand, value))
                    return;
                _callUsCommand = value;
                OnPropertyChanged(nameof(CallUsCommand));
            }
        }

        #endregion properties

        /// <summary>
        /// Opens the phone dialer with the contact centre number.
        /// </summary>
        /// <returns>Task</returns>
        private async Task CallUs()
        {
            try
            {
                // A missing or whitespace-only number, for example before LoadData has found a
                // matching contact, gives an alert instead of opening the dialer.
                if (string.IsNullOrWhiteSpace(CallUsPhoneNumber))
                {
                    await PopUpService.Alert("No phone number available for this service", "Ok");
                    return;
                }
                PhoneDialer.Open(CallUsPhoneNumber);
            }
            catch (Exception)
            {
                // Any exception from the dialer, not only an unsupported-feature one, is reported
                // with this message.
                await PopUpService.Alert("Calling a number is not supported on this phone", "Ok");
            }
        }

        /// <summary>
        /// Builds display lines for the primary property's peak season. It sorts the months,
        /// rotates them if the season wraps past December, groups them into runs of consecutive
        /// months, and renders each run as "Mon to Mon, …". With no months it returns a single
        /// placeholder line, so the list is never empty; LoadData relies on this when trimming the
        /// trailing newline.
        /// </summary>
        private List<string> GetPeakPeriodList()
        {
            List<string> PeakSeasonList = new List<string>();

            // Get the accpunt info relavant to this page
            AccountProperty accountProp = (from a in SessionInfo.UserInfo.AccountInfos
                                           where a.AccountNumber == SessionInfo.PrimaryPropertyInfo.AccountNumber
                                           select a.Properties.FirstOrDefault(p => p.ConsumerNumber == SessionInfo.PrimaryPropertyInfo.ConsumerNumber)).FirstOrDefault();

            // prev holds the last month seen. The value -1 makes the first month always start a
            // run, since month - (-1) is at least 2, without emitting an empty run.
            int prev = -1;  // just a dummy start month when we don't have a real value
            // First month of the run currently being collected.
            int? startMonth = 0;
            // ToList makes a new list, so sorting and rotating below leave accountProp's data
            // untouched; a null month list falls through to the placeholder branch.
            List<int> peakMonths = accountProp.PeakSeasonMonth?.ToList();
            if (peakMonths != null && peakMonths.Count > 0)
            {
                // If the server sends back a peak season of Dec, Jan and Feb, we need to do something special
                // otherwise we will report the peak season as Jan to Dec
                peakMonths.Sort();
                // A sorted list that starts with January and ends with December may describe a
                // season that wraps over the year end.
                if (peakMonths[0] == 1 && peakMonths.Last() == 12)
                {
                    // Moves leading months to the end until the gap that marks the season's start
                    // is reached. Example: [1, 2, 12] has 2 - 1 = 1, so 1 moves, giving [2, 12,
                    // 1]; then 12 - 2 = 10 > 1, so 2 moves and the loop stops at [12, 1, 2]. With
                    // all twelve months every step rotates, and after twelve steps the list is
                    // back to January to December.
                    for (int i = 0; i < peakMonths.Count; i++)
                    {
                        // peakMonths[1] exists here because the list holds at least both 1 and 12.
                        if (peakMonths[1] - peakMonths[0] > 1)
                        {
                            peakMonths.Add(peakMonths[0]);
                            peakMonths.RemoveAt(0);
                            break;
                        }
                        else
                        {
                            peakMonths.Add(peakMonths[0]);
                            peakMonths.RemoveAt(0);
                        }
                    }
                }

                    // A jump of more than one from prev closes the current run and starts a new
                    // one. Example: [3, 4, 8] emits "Mar to Apr" when 8 arrives and leaves Aug to
                    // Aug as the last run. For the wrapped 12, 1, 2 the steps 1 - 12 and 2 - 1 are
                    // not above one, so the list stays one run; duplicate months give a step of
                    // zero and merge the same way.
                    foreach (int month in peakMonths)
                {
                    if (month - prev > 1)
                    {
                        if (prev != -1)
                        {
                            // Runs closed inside the loop are suffixed with the property's
                            // PeakStatusTime; only the final run below gets the peak hour range.
                            PeakSeasonList.Add(GetMonthName((int)startMonth) + " to " +
                                               GetMonthName(prev) + ", " +
                                               SessionInfo.PrimaryPropertyInfo.PeakStatusTime);
                        }
                        startMonth = month;
                    }
                    prev = month;
                }

                // The date part is arbitrary and only the hour is formatted; the hour must be 0 to
                // 23 or DateTime throws, and LoadData's catch handles that.
                var time = new DateTime(2000, 1, 1, accountProp.PeakHourStart, 0, 0);
                // "htt" with the invariant culture gives the 12-hour hour and an AM/PM designator,
                // so 17 becomes "5PM" and then "5pm", and 0 becomes "12am".
                string startTime = time.ToString("htt", CultureInfo.InvariantCulture).ToLower();

                time = new DateTime(2000, 1, 1, accountProp.PeakHourEnd, 0, 0);
                string endTime = time.ToString("htt", CultureInfo.InvariantCulture).ToLower();

                // Emits the run still open after the loop, e.g. "Dec to Feb, 5pm-9pm" for the
                // wrapped example in an English culture.
                PeakSeasonList.Add(GetMonthName((int)startMonth) + " to " +
                               GetMonthName(prev) + ", " +
                               startTime + "-" + endTime);
            }
            else
            {
                PeakSeasonList.Add("No period available");
            }

            return PeakSeasonList;
        }

        /// <summary>
        /// Uses the device's current culture and keeps the first three characters, so 1 gives "Jan"
        /// in English; GetMonthName accepts 1 to 13.
        /// </summary>
        private string GetMonthName(int month) => CultureInfo.CurrentCulture.DateTimeFormat.GetMonthName(month).Substring(0, 3);

        /// <summary>
        /// Reloads only for plan sync messages; the task LoadData returns is not awaited, so this
        /// method returns before the reload finishes.
        /// </summary>
        protected override void GotNewData(ServerDataSyncService sender, ServerDataSyncService.ServerMessageParameter messageParameter)
        {
            if (sender is PlanDataSyncService)
            {
                LoadData();
            }
        }

        public async Task ForceRefresh()
        {
            // Issues the refresh request from a thread-pool thread so the caller's thread is not
            // held up.
            await Task.Run(() => DataSyncServiceManager.GetInstance().ForceRefresh<PlanDataSyncService>());
        }
        public override async Task LoadData()
        {
            // Repository reads, mapping and JSON parsing run off the UI thread; only property
            // updates and alerts go back to the main thread through Device.
            await Task.Run(async () =>
            {
                try
                {
                    // Plan data is shown only for these properties; any other property gets an
                    // alert and an error log instead.
                    if (SessionInfo.PrimaryPropertyInfo.IsMilaTro)
                    {
                        var contactList = DataRepositoryService.ContactsRepository.GetList();
                        // If no contact name contains "Residential enquiries", the number is left
                        // null and CallUs shows an alert instead of dialing.
                        this.CallUsPhoneNumber = contactList.Where(contact => contact.Name.Contains("Residential enquiries")).FirstOrDefault()?.Value;

                        Data.Models.Plan plan = DataRepositoryService.PlanRepository.GetByPlanCode(SessionInfo.PrimaryPropertyInfo.PlanCode);

                        // AutoMapper copies the plan's columns into the model; MilaTro is then
                        // replaced from the JSON text when that text is present.
                        Models.BralaVik bralaVik = AutoMapperConfig.Mapper.Map<Models.BralaVik>(plan);

                        // Both an empty string and the literal text "null" in any letter case
                        // count as no data, leaving MilaTro as the mapping set it.
                        if (!string.IsNullOrEmpty(plan.MilaTroJson) && plan.MilaTroJson.ToLower() != "null")
                        {
                            bralaVik.MilaTro = JsonConvert.DeserializeObject<MilaTro>(plan.MilaTroJson);
                        }

                        // Built on the background thread; any exception it throws is caught by the
                        // handler at the end of this method.
                        List<string> peakPeriodList = GetPeakPeriodList();

                        // Awaited so that exceptions raised while setting properties on the main
                        // thread also reach the catch below.
                        await Device.InvokeOnMainThreadAsync(async () =>
                        {
                            PeakSeasonText = "";

                            foreach (string peakPeriod in peakPeriodList)
                            {
                                PeakSeasonText += peakPeriod + "\n";
                            }

                            // Drops the final "\n"; the text always has at least one character
                            // because GetPeakPeriodList returns at least one line.
                            PeakSeasonText = PeakSeasonText.Substring(0, PeakSeasonText.Length - 1);

                            // Set the text that says whether the plan offers free power during peak time.
                            // Residential properties have free power at weekends and on public holidays,
                            // type B properties on public holidays only.
                            if (!string.IsNullOrEmpty(plan.PropertyType))
                            {
                                switch (plan.PropertyType)
                                {
                                    case "R":
                                        PeakFreeText = "Weekends, Public holidays";
                                        break;

                                    case "B":
                                        PeakFreeText = "Public holidays";
                                        break;

                                    default:
                                        PeakFreeText = "";
                                        break;
                                }
                            }

                            if (bralaVik.MilaTro != null)
                            {
                                // Rounding only picks the word: 1.2 rounds to 1 and reads "1.2
                                // unit per hour", while 1.6 reads "1.6 units per hour".
                                string unit_plural = Math.Round(bralaVik.MilaTro.PeakAllowance, 0) == 1 ? "unit" : "units";
                                PlanNameText = bralaVik.MilaTro.DisplayName;
                                PeakAllowanceText = string.Format("{0} {1} per hour", bralaVik.MilaTro.PeakAllowance, unit_plural);
                                // "{0:0.00}" always shows two decimals, so 120 becomes "$120.00
                                // per year"; MonthlyPayment on the next line uses its default
                                // format.
                                AnnualPaymentText = string.Format("${0:0.00} per year", bralaVik.MilaTro.AnnualPayment);
                                MonthlyPaymentText = string.Format("${0} per month", bralaVik.MilaTro.MonthlyPayment);
                                // The charge is multiplied by 100 for display, so 0.25 shows as
                                // "25 cents per unit".
                                VariableChargeText = string.Format("{0} cents per unit", plan.VariableCharge * 100);
                                FixedChargeText = string.Format("${0:0.00} per day", plan.FixedCharge);
                            }
                            else
                            {
                                // With no usable plan JSON the user gets an alert and an error
                                // log, and the other text properties keep their earlier values.
                                await PopUpService.Alert("No plan data available", "Ok");
                                Logging.GetInstance().Log(Logging.Level.Error, "No plan data available");
                            }
                        });
                    }
                    else
                    {
                        // This call is not awaited, so the log below can be written before the
                        // alert appears.
                        Device.BeginInvokeOnMainThread(async () =>
                        {
                            await PopUpService.Alert("No data available for this page. This is a MyAccount property", "Ok");
                        });

                        Logging.GetInstance().Log(Logging.Level.Error, "No plan data available");
                    }
                }
                catch (Exception ex)
                {
                    // Logs at Fatal with the stack trace and then shows a generic alert; the
                    // exception is not rethrown, so LoadData's task completes normally.
                    Logging.GetInstance().Log(Logging.Level.Fatal, "Couldn't load MilaTro Plan data: " + ex.Message, ex.StackTrace);
                    Device.BeginInvokeOnMainThread(async () =>
                    {
                        await PopUpService.Alert("Problem with plan data. Please check with Northwind Energy", "Ok");
                    });
                }

            });
        }
    }
}
