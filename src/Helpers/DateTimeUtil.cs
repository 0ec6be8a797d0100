/*
 * Formats nullable DateTime values as display strings in the current culture, adding a lower-cased
 * 12-hour time after the date. Overloads that take defaultValue return it when the value is null,
 * and the others return an empty string.
 */
using System;


namespace BralaVik.Helpers
{
	public static class DateTimeUtil
	{
		public static string ToString (DateTime? dt, string defaultValue)
		{
			// The time pattern gives, for example, 14:07 as "2.07 pm" in an English culture.
			// ToLower affects only the AM/PM marker.
			var value = dt.HasValue ?
					dt.Value.ToString ("d MMMM yyyy ") +
					dt.Value.ToString ("h.mm tt").ToLower ()
				: defaultValue;

			return value;
		}

		public static string ToShortString (DateTime? dt, string defaultValue)
		{
			var value = dt.HasValue ?
				dt.Value.ToString ("dd/MM/yy ") +
				dt.Value.ToString ("h.mm tt").ToLower () :
				defaultValue;

			return value;
		}

		public static DateTime ConvertTime(string dateTime)
		{
			// Parsing follows the current culture and throws a FormatException on text it cannot
			// read.
			return DateTime.Parse (dateTime);
		}

		public static string ToString (DateTime? dt)
		{
			string value = "";
			if (dt.HasValue) {
				value = dt.Value.ToString ("d MMMM yyyy ") +
					dt.Value.ToString ("h.mm tt").ToLower ();
			}

			return value;
		}

		public static string ToShortString (DateTime? dt)
		{
			string value = "";
			if (dt.HasValue) {
				value = dt.Value.ToString ("dd/MM/yy ") +
					dt.Value.ToString ("h.mm tt").ToLower ();
			}

			return value;
		}

		public static string ToTimeString (DateTime? dt)
		{
			string value = "";
			if (dt.HasValue) {
				value = dt.Value.ToString ("h.mm tt").ToLower ();
			}

			return value;
		}
	}
}
