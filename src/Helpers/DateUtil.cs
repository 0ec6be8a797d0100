/*
 * Formats nullable DateTime values as date-only strings in several patterns, plus a yyyy-MM-dd
 * form for SQL. Overloads with the same name use different patterns. ToString with a default gives
 * day, month name and year, while ToString without one gives dd/MM/yyyy. ToShortString with a
 * default gives day and month name, while the other gives dd/MM/yy.
 */
using System;

namespace BralaVik.Helpers
{
	public static class DateUtil
	{
		public static string ToString (DateTime? dt, string defaultValue)
		{
			return dt.HasValue ? dt.Value.ToString ("d MMMM yyyy") : defaultValue;
		}

		/// <summary>
		/// Only this overload is an extension method, so calling dt.ToShortString(x) on a DateTime?
		/// binds here.
		/// </summary>
		public static string ToShortString (this DateTime? dt, string defaultValue)
		{
			return dt.HasValue ? dt.Value.ToString ("d MMMM") : defaultValue;
		}

		public static string ToString (DateTime? dt)
		{
			string value = "";
			if (dt.HasValue) {
				value = dt.Value.ToString ("dd/MM/yyyy");
			}

			return value;
		}

		public static string ToShortString (DateTime? dt)
		{
			string value = "";
			if (dt.HasValue) {
				value = dt.Value.ToString ("dd/MM/yy");
			}

			return value;
		}

		public static string ToYear (DateTime? dt)
		{
			string value = "";
			if (dt.HasValue) {
				value = dt.Value.ToString ("yyyy");
			}

			return value;
		}

		public static string ToDay (DateTime? dt)
		{
			string value = "";
			if (dt.HasValue) {
				value = dt.Value.ToString ("dd/MM");
			}

			return value;
		}

		/// <summary>
		/// A null date falls back to formatting defaultValue, so this overload always returns a
		/// formatted date.
		/// </summary>
		public static string ToSqlDate (DateTime? dt, DateTime defaultValue)
		{
			string value;
			if (dt.HasValue) {
				value = dt.Value.ToString ("yyyy-MM-dd");
			}
			else {
				value = defaultValue.ToString ("yyyy-MM-dd");
			}

			return value;
		}

		public static string ToSqlDate (DateTime dt)
		{
			return dt.ToString ("yyyy-MM-dd");
		}
    }
}
