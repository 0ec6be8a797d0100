/*
 * Formats a phone number for display: it keeps only digits, drops a leading "61" from numbers
 * longer than 8 digits, then groups the digits as a mobile, a longer landline or a short local
 * number.
 */
using System;
using System.Text.RegularExpressions;

namespace BralaVik.Helpers
{
    public static class PhoneNumber
    {
        public static string FormatPhoneNumber(string phoneNumber)
        {
            string formattedPhoneNumber = string.Empty;
            if (phoneNumber != null)
            {
                Regex digitsOnlyRegex = new Regex(@"[^\d]");
                formattedPhoneNumber = digitsOnlyRegex.Replace(phoneNumber, "");
            }

            // Two digits or fewer are returned unformatted, and null gives an empty string.
            if (formattedPhoneNumber.Length > 2)
            {
                // Example: "+61 412 345 678" gives "61412345678", which becomes "412345678" here
                // and "0412 345 678" in the next branch.
                if (formattedPhoneNumber.StartsWith("61") && formattedPhoneNumber.Length > 8)
                {
                    formattedPhoneNumber = formattedPhoneNumber.Substring(2, formattedPhoneNumber.Length - 2);
                }
                if (formattedPhoneNumber.StartsWith("4") && formattedPhoneNumber.Length == 9)
                {
                    // ToInt64 drops leading zeros and the leading 0 placeholder puts one back;
                    // digit strings beyond the Int64 range throw OverflowException.
                    formattedPhoneNumber = Convert.ToInt64(formattedPhoneNumber).ToString("0### ### ###");
                }
                else if (formattedPhoneNumber.StartsWith("04") && formattedPhoneNumber.Length == 10)
                {
                    formattedPhoneNumber = formattedPhoneNumber.Substring(1, formattedPhoneNumber.Length - 1);
                    formattedPhoneNumber = Convert.ToInt64(formattedPhoneNumber).ToString("0### ### ###");
                }
                else if (formattedPhoneNumber.Length > 8) 
                {
                    // Example: "0298765432" gives 298765432, which is formatted as "02 9876 5432".
                    formattedPhoneNumber = Convert.ToInt64(formattedPhoneNumber).ToString("0# #### ####");
                }
                else  
                {
                    formattedPhoneNumber = Convert.ToInt64(formattedPhoneNumber).ToString("#### ####");
                }
            }

            return formattedPhoneNumber;
        }
    }
}
