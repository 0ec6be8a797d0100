/*
 * Persists notification settings through the bound page model when a switch's state changes.
 */
using BralaVik.PageModels;
using Syncfusion.XForms.Buttons;

namespace BralaVik.Pages
{		
	public partial class SettingsPage : BasePage
	{
		public SettingsPage()
		{
			InitializeComponent();
		}
		
		/// <summary>
		/// Requires BindingContext to be a SettingsPageModel, or the cast fails at runtime.
		/// </summary>
		private void SwitchStateChanged(object sender, SwitchStateChangedEventArgs e)
		{
			((SettingsPageModel)BindingContext).PersistNotificationSettings();
		}
	}
}
