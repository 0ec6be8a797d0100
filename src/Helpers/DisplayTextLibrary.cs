/*
 * Returns user-facing texts as FormattedString values, using the implicit conversion from string.
 * GetToolTip indexes the ToolTips array by the enum's integer value, so enum members and array
 * entries must stay in the same order.
 */
using System;
using BralaVik.Resources;
using Xamarin.Essentials;
using Xamarin.Forms;

namespace BralaVik.Helpers
{
	public static class DisplayTextLibrary
	{
		public enum ToolTip : int
		{
			Disconnected = 0,
		}

		public enum ErrorMessage : int
		{
			NoInternet = 0,
		}

		private static readonly FormattedString[] ToolTips =
		{
			//Disconnected
			"When \"dCon 2\" is displayed on the meter it is armed and ready for you to press button 2 until you hear a click. The property will then be energised",
		};

		public static FormattedString GetToolTip(DisplayTextLibrary.ToolTip toolTip)
		{
			var displayText = (FormattedString) string.Empty;
			try
			{
				// An enum value without an array entry throws. The exception is logged, and the
				// initial empty text is returned instead.
				displayText = ToolTips[(int) toolTip];
			}
			catch (Exception e)
			{
				Logging.GetInstance().Log(Logging.Level.Error, e.Message, e.StackTrace);
			}

			return displayText;
		}

		public static FormattedString GetErrorMessage()
		{
			// The same lost-internet resource text is returned every time, whatever the cause.
			FormattedString displayText = AppResources.LostInternetMessage;
			return displayText;
		}

	}
}
