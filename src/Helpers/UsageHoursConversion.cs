/*
 * Turns a 24-hour value into a short 12-hour label such as "3pm", taken either from an int or from
 * a string that is parsed first.
 */
namespace BralaVik.Helpers
{
    class UsageHoursConversion
    {
        public static string Convert24HourToAmPm(int hour)
        {
            string amPm = string.Empty;
            if (hour == 0)
            {
                amPm = $"12am";
            }
            else if (hour > 0 && hour < 12)
            {
                amPm = $"{hour}am";
            }
            else if (hour == 12)
            {
                amPm = $"12pm";
            }
            else
            {
                // Values from 13 up land here, as do negatives and anything above 23; 15 gives
                // "3pm".
                amPm = $"{hour - 12}pm";
            }

            return amPm;
        }

        public static string Gethour(string hour)
        {
            int hourToconvert = 0;
            // Text that isn't an integer gives an empty string.
            if (int.TryParse(hour, out hourToconvert))
            {
                return Convert24HourToAmPm(hourToconvert);
            }
            return string.Empty;
        }
    }
}
