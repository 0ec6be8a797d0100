/*
 * Works on the session's primary property and writes its results into SessionInfo instead of
 * returning them. Repository reads run on the thread pool through Task.Run and are awaited before
 * the results are interpreted. A MilaTro property takes its status from the cached dashboard row
 * and its peak hours from the user's account info. A prepaid contract takes a meter status from
 * the cached meters and balance, and any other property is left unchanged.
 */
using Newtonsoft.Json;
using BralaVik.Data.Models;
using BralaVik.Models;
using BralaVik.RestClient.HostApiData;
using static BralaVik.Services.DataRepositoryService;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Threading.Tasks;
using Meter = BralaVik.Data.Models.Meter;

namespace BralaVik.Helpers
{
    /// <summary>
    /// Refreshes the primary property's header state: peak status text and time for MilaTro
    /// properties, or the meter status for prepaid contracts. Any exception is logged and
    /// swallowed, so callers never see a failure.
    /// </summary>
    public class MilaTroAddressBarHelper
    {
        public async Task UpdateData()
        {
            // Declared outside the lambda so the value assigned on the background thread is
            // visible after the await.
            MilaTroDashboard dashboardData = null;
            try
            {
                if(SessionInfo.PrimaryPropertyInfo.IsMilaTro==true)
                {
                    string PeakStatusTime = string.Empty;
                    string PeakStatusText = string.Empty;
                   await Task.Run(() => dashboardData = MilaTroDashboardRepository.GetByPropertyID(SessionInfo.PrimaryPropertyInfo.AccountNumber, SessionInfo.PrimaryPropertyInfo.ConsumerNumber));

                    // This return comes before IsInWarningMode is reset, so the warning flag keeps
                    // its previous value and PeakStatusTime is not changed.
                    if (dashboardData == null)
                    {
                        SessionInfo.PrimaryPropertyInfo.PeakStatusText = $"No MilaTro dashboard data";
                        return;
                    }

                    // If no account matches, the .Properties access throws and the outer catch
                    // logs it, leaving the session status as it was.
                    var milatroProperty = SessionInfo.UserInfo.AccountInfos.FirstOrDefault(a => a.AccountNumber == SessionInfo.PrimaryPropertyInfo.AccountNumber)
                                                  .Properties.FirstOrDefault(p => p.ConsumerNumber == SessionInfo.PrimaryPropertyInfo.ConsumerNumber);

                    // The fixed date only carries the hour. "htt" gives the 12-hour value without
                    // padding plus AM/PM, lowered: PeakHourStart 17 gives "5pm" and 0 gives
                    // "12am". Hours outside 0 to 23 make the constructor throw.
                    var peakStart = new DateTime(2000, 1, 1, milatroProperty.PeakHourStart, 0, 0);
                    var peakHourStart = peakStart.ToString("htt", CultureInfo.InvariantCulture).ToLower();

                    var peakEnd = new DateTime(2000, 1, 1, milatroProperty.PeakHourEnd, 0, 0);
                    var peakHourEnd = peakEnd.ToString("htt", CultureInfo.InvariantCulture).ToLower();

                    // Cleared on every dashboard update; only a Message with usable JSON sets it
                    // again.
                    SessionInfo.IsInWarningMode = false;

                    switch (dashboardData.Type)
                    {
                        case "OnPeak":
                            PeakStatusTime = $"{peakHourStart}-{peakHourEnd}";
                            PeakStatusText = "On-peak";
                            break;
                        case "OffPeak":
                            // Off-peak runs from peak end to the next peak start, so the hours are
                            // reversed: "9pm-5pm" for a 5pm to 9pm peak.
                            PeakStatusTime = $"{peakHourEnd}-{peakHourStart}";
                            PeakStatusText = "Off-peak";
                            break;
                        case "PeakFree":
                            PeakStatusTime = "";
                            PeakStatusText = "Peak free";
                            break;
                        case "Message":
                            // JSON that is empty, or the literal text null in any case, is
                            // skipped. Both values then stay as empty strings, and these are still
                            // written below.
                            if (!string.IsNullOrEmpty(dashboardData.MessageJson) && dashboardData.MessageJson.ToLower() != "null")
                            {
                                var message = JsonConvert.DeserializeObject<MilaTroDashboardMessage>(dashboardData.MessageJson);
                                SessionInfo.IsInWarningMode = true;
                                PeakStatusTime = "";
                                PeakStatusText = message.Type;
                            }
                            break;
                        default:
                            PeakStatusText = dashboardData.Type;
                            PeakStatusTime = "";
                            break;
                    }

                    // The default location is filled only for MilaTro properties.
                    if (string.IsNullOrEmpty(SessionInfo.PrimaryPropertyInfo.Location))
                    {
                        SessionInfo.PrimaryPropertyInfo.Location = "No address known";
                    }

                    SessionInfo.PrimaryPropertyInfo.PeakStatusText = PeakStatusText;
                    SessionInfo.PrimaryPropertyInfo.PeakStatusTime = PeakStatusTime;
                }
                else if (SessionInfo.PrimaryPropertyInfo.ContractType == "Prepaid")
                {
                    List<Meter> meters = null;
                    PrepaidBalance balance = null;

                    // Meters and balance are read in one background task, so both are available
                    // together after the await.
                    await Task.Run(() =>
                    {
                        meters = MeterRepository.GetList(SessionInfo.PrimaryAccountNumber).ToList();
                        balance = PrepaidBalanceRepository.GetBalance(SessionInfo.PrimaryAccountNumber);
                    });

                    // Checks run in this order: no balance, no meters, negative balance, then
                    // connection state. Example: a balance of -3.20 gives "Emergency credit" even
                    // when the meter reports connected.
                    if (balance == null)
                    {
                        Logging.GetInstance().Log(Logging.Level.Error, "Prepaid meter and balance data not available");
                        SessionInfo.CurrentMeterStatus = "no meter data";
                        return;
                    }
                    if (meters == null || meters.Count == 0)
                    {
                        Logging.GetInstance().Log(Logging.Level.Error, "Prepaid meter and balance data not available");
                        SessionInfo.CurrentMeterStatus = "status not available";
                        return;
                    }

                    if (balance.AccountBalance < 0)
                    {
                        SessionInfo.CurrentMeterStatus = "Emergency credit";
                        return;
                    }
                    /*RMT_PROV_RES_STAT_ARMED - connected
                      RMT_PROV_RES_STAT_CONNECTED - connected
                      RMT_PROV_RES_STAT_DISCONNECTED - disconnected*/

                    if (string.IsNullOrEmpty(meters[0].MeterConnectionState))
                    {
                        SessionInfo.CurrentMeterStatus = "Unknown";
                        return;
                    }
                    // Only the first meter's state is consulted, and any code other than the two
                    // listed reports Disconnected.
                    switch (meters[0].MeterConnectionState)
                    {
                        case "RMT_PROV_RES_STAT_ARMED":
                        case "RMT_PROV_RES_STAT_CONNECTED":
                            SessionInfo.CurrentMeterStatus = "Connected";
                            break;
                        default:
                            SessionInfo.CurrentMeterStatus = "Disconnected";
                            break;
                    }
                }
            }
            catch (Exception ex)
            {
                // Values already written to SessionInfo before the failure stay in place.
                Logging.GetInstance().Log(Logging.Level.Fatal, ex.Message, ex.StackTrace);
            }
        }

    }
}
