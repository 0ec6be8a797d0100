/*
 * Numeric checks for currency amounts, plus a scan of a user's accounts for a property flagged as
 * MilaTro. The sign tests reject NaN and infinity, then round to cents before comparing, so tiny
 * leftover amounts count as zero.
 */
using BralaVik.Services;
using System;

namespace BralaVik.Helpers
{
    public static class AccountHelperExtensions
    {
        public static double CurrencyRound(double aValue)
        {
            return Math.Round(aValue, 2);
        }

        public static bool IsFinite(double aValue)
        {
            return !double.IsInfinity(aValue) && !double.IsNaN(aValue);
        }

        /// <summary>
        /// Example: 0.004 rounds to 0.00 and is not positive, while 0.006 rounds to 0.01 and is.
        /// </summary>
        public static bool IsPositive(this double aValue)
        {
            return IsFinite(aValue) && CurrencyRound(aValue) > 0;
        }

        public static bool IsNegative(this double aValue)
        {
            return IsFinite(aValue) && CurrencyRound(aValue) < 0;
        }

        /// <summary>
        /// True if any property of any account has IsMilaTro set; a null user or a null account
        /// list gives false. The scan runs while holding ConfigInfo.ConfigInfoLock.
        /// </summary>
        public static bool HasMilaTroPlan(this BralaVik.Models.UserInfo userInfo)
        {
            lock (ConfigInfo.ConfigInfoLock)
            {
                bool hasMilaTro = false;
                if (userInfo?.AccountInfos != null)
                {
                    foreach (BralaVik.Models.AccountInfo accountInfo in userInfo.AccountInfos)
                    {
                        foreach (RestClient.HostApiData.AccountProperty prop in accountInfo.Properties)
                        {
                            if (prop.IsMilaTro)
                            {
                                hasMilaTro = true;
                                break;
                            }
                        }
                    }
                }
                return hasMilaTro;
            }
        }
    }
}
