/*
 * Answers date-based questions about the primary property's MilaTro plan: whether a day falls in
 * the peak season, and which peak allowance applies on a day. It holds no state of its own and
 * reads the session's primary property on every call. Plan codes are resolved through the plan
 * repository, and each plan's MilaTro JSON is parsed to get the allowance.
 */
using System;
using BralaVik.Data.Models;
using BralaVik.RestClient.HostApiData;
using Newtonsoft.Json;
using BralaVik.Models;

namespace BralaVik.Services
{
    public class MilaTroPlanService
    {
        public MilaTroPlanService()
        {
        }

        /// <summary>
        /// Only the month is compared, so with peak months 6, 7 and 8 any day in July returns true;
        /// an empty month list gives false.
        /// </summary>
        public bool IsDayInSeason(DateTime day)
        {
            bool isDaySeason = false;
            foreach(var month in SessionInfo.PrimaryPropertyInfo.PeakSeasonMonth)
            {
                if (day.Month == month)
                {
                    isDaySeason = true;
                    break;
                }
            }

            return isDaySeason;
        }

        public double GetAllowanceOnDay(DateTime day)
        {
            double allowance = 0f;

            foreach (PlanHistory planHistory in SessionInfo.PrimaryPropertyInfo.PlanHistory)
            {
                // Both plan bounds are inclusive, and a null PlanEnd means the plan is still
                // running; the comparison uses full DateTime values, time of day included.
                if (day >= planHistory.PlanStart &&
                    (planHistory.PlanEnd == null || day <= planHistory.PlanEnd))
                {

                    // An entry is skipped if it has no plan code, if its plan has no MilaTro JSON,
                    // or if the JSON parses to null; the search then moves to the next matching
                    // entry, and if none yields a value the result is 0.
                    if (!string.IsNullOrEmpty(planHistory.PlanCode))
                    {
                        Plan plan = DataRepositoryService.PlanRepository.GetByPlanCode(planHistory.PlanCode);

                        if (!string.IsNullOrEmpty(plan.MilaTroJson))
                        {
                            MilaTro milaTro = JsonConvert.DeserializeObject<MilaTro>(plan.MilaTroJson);
                            if (milaTro != null)
                            {
                                allowance = milaTro.PeakAllowance;
                                break;
                            }
                        }
                    }
                }
            }

            return allowance;
        }

        public double GetAllowanceBelowOnDay(DateTime day)
        {
            double allowance = 0f;

            foreach (PlanHistory planHistory in SessionInfo.PrimaryPropertyInfo.PlanHistory)
            {
                if (day >= planHistory.PlanStart &&
                    (planHistory.PlanEnd == null || day <= planHistory.PlanEnd))
                {

                    // Same lookup as GetAllowanceOnDay, but driven by the entry's LowerPlanCode.
                    if (!string.IsNullOrEmpty(planHistory.LowerPlanCode))
                    {
                        Plan plan = DataRepositoryService.PlanRepository.GetByPlanCode(planHistory.LowerPlanCode);

                        if (!string.IsNullOrEmpty(plan.MilaTroJson))
                        {
                            MilaTro milaTro = JsonConvert.DeserializeObject<MilaTro>(plan.MilaTroJson);
                            if(milaTro != null)
                            {
                                allowance = milaTro.PeakAllowance;
                                break;
                            }
                        }
                    }
                }
            }

            return allowance;
        }
    }
}
