using BralaVik.Data.Models;
using BralaVik.Helpers;
using static BralaVik.Services.DataRepositoryService;
using System;
using System.Linq;

namespace BralaVik.Data
{
    /// <summary>
    /// When requesting bill data from repositories, first use properties in this class.
    /// This enables a central point for filtering the data as required for announcements and promotions.
    /// </summary>
    public class BillDataCenter
    {
        public static string CurrentPeriodDateDisplay()
        {
            // Falls back to today's date for both ends when there is no forecast for the primary
            // property, so the range shows the same day twice. The "???" passed as the second
            // argument of ToShortString is used for both dates.
            var period = Services.DataRepositoryService.UsageForecastSummaryRepository.GetList(SessionInfo.PrimaryAccountNumber).ToList()?.FirstOrDefault(f =>  f.ConsumerNumber == SessionInfo.PrimaryPropertyInfo.ConsumerNumber);
            var from = DateUtil.ToShortString(period?.CycleStartDate ?? DateTime.Now, "???");
            var to = DateUtil.ToShortString(period?.CycleEndDate ?? DateTime.Now, "???");
            return $"{from} - {to}";
        }

    }
}
