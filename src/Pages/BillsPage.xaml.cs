/*
 * Code-behind that passes list taps and chart selection changes to the page's BillsPageModel
 * binding context, which does the navigation or bill change.
 */
using System;
using BralaVik.Helpers;
using BralaVik.Models;
using BralaVik.PageModels;
using Syncfusion.SfChart.XForms;
using Xamarin.Forms;

namespace BralaVik.Pages
{
	public partial class BillsPage : BasePage
	{
		public BillsPage()
		{
			InitializeComponent();
		}

		async void OnBillSelected(object sender, ItemTappedEventArgs itemTapped)
		{
			var bindingContext = BindingContext as BillsPageModel;
			await bindingContext.NavigateToTransaction(itemTapped.Item as TransactionListData);
		}

		async void SfChart_BillSelectionChanged(object sender, ChartSelectionEventArgs e)
		{
			try
			{
				// A negative selected index means the bar was deselected, so the previously
				// selected index is passed instead.
				var index = e.SelectedDataPointIndex < 0 ? e.PreviousSelectedIndex : e.SelectedDataPointIndex;
				var bindingContext = BindingContext as BillsPageModel;
				await bindingContext.ChangeSelectedBill(index);
			}
			catch (Exception exp)
			{
				// Exceptions are logged here because an async void handler has no caller to catch
				// them.
				Logging.GetInstance().Log(Logging.Level.Fatal, exp.Message, exp.StackTrace);
			}
		}
	}
}
