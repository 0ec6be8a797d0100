/*
 * Formats typed text as a dollar amount and parses such text back into a number. FormatToDollar
 * keeps only digits and dots, prefixes "$", trims at most one surplus character and inserts
 * thousands commas. StripStringToDouble removes everything but digits and dots and converts the
 * rest with invariant culture, returning 0 for empty or unparsable input.
 */
using System;
using System.Globalization;
using System.Text;

namespace BralaVik.Helpers
{
    public class InputFormatting
    {
        public static string FormatToDollar(string inputToFormat)
        {
            StringBuilder sb = new StringBuilder();
            int count = 0;
            foreach (var character in inputToFormat)
            {
                // Keeps digits, and dots except at index 0; "$", commas and minus signs are
                // dropped, so "$1,2a3" becomes "123".
                if ((character == '.' && count != 0) || (character >= '0' && character <= '9'))
                {
                    sb.Append(character);
                }
                count++;
            }
            inputToFormat = sb.ToString();
            if (inputToFormat.Length > 0 && !inputToFormat.StartsWith("$", StringComparison.InvariantCulture))
            {
                inputToFormat = "$" + inputToFormat;
            }
            else if (inputToFormat.Length == 1)
            {
                inputToFormat = "";
            }
            // A second dot splits the text into three parts, so the last character is dropped:
            // "1.2." becomes "$1.2".
            if (inputToFormat.Split('.').Length > 2)
            {
                inputToFormat = inputToFormat.Substring(0, inputToFormat.Length - 1);
            }
            var array = inputToFormat.Split('.');
            if (array.Length > 1)
            {
                // Trims one character when the cents run past two digits: "12.345" becomes
                // "$12.34".
                if (array[1].Length > 2)
                {
                    inputToFormat = inputToFormat.Substring(0, inputToFormat.Length - 1);
                }
            }
            array = inputToFormat.Split('.');
            sb = new StringBuilder(array[0]);
            count = 3;
            // Inserts a comma every three digits from the right; count grows by 4 to step over the
            // comma just added. For "$1234567" a comma goes in at index 5, giving "$1234,567",
            // then at index 2, giving "$1,234,567". The "- 2" keeps a comma from landing right
            // after the "$".
            while (sb.Length - 2 - count >= 0)
            {
                sb.Insert(sb.Length - count, ',');
                count = count + 4;
            }
            if (array.Length > 1)
                inputToFormat = sb.ToString() + "." + array[1];
            else
                inputToFormat = sb.ToString();
            return inputToFormat;
        }
        public static double StripStringToDouble(string stringToStrip)
        {
            if (string.IsNullOrEmpty(stringToStrip))
            {
                return 0;
            }
            double returnVal = 0;
            StringBuilder sb = new StringBuilder();
            foreach (char charac in stringToStrip)
            {
                if ((charac >= '0' && charac <= '9') || charac == '.')
                {
                    sb.Append(charac);
                }
            }
            if (sb.Length == 0)
            {
                returnVal = 0;
            }
            else
            {
                try
                {
                    returnVal = Convert.ToDouble(sb.ToString(), CultureInfo.InvariantCulture);
                }
                catch
                {
                    Logging.GetInstance().Log(Logging.Level.Error, $"Can't convert {stringToStrip} to double");
                    returnVal = 0;
                }
            }
            return returnVal;
        }
    }
}
