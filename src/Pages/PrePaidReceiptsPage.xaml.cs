/*
 * Opens a tapped receipt's PDF through a resolved PdfHelper, passing a title, email subject, email
 * body and filename, or shows an alert when the tapped item is not a PaymentReceipt or has no
 * receipt URL.
 */
using BralaVik.PageModels;
using BralaVik.Helpers;
using BralaVik.Models;
using Xamarin.Forms;
using BralaVik.Services;
using BralaVik.Services.Interfaces;

namespace BralaVik.Pages
{
    public partial class PrePaidReceiptsPage : BasePage
    {
        public PrePaidReceiptsPage()
        {
            InitializeComponent();
        }

        async void OnReceiptClicked(object sender, ItemTappedEventArgs e)
        {
            // The cast gives null for any other item type, and that case goes to the alert.
            var item = e.Item as PaymentReceipt;
            var pdfHelper = DependencyInjectionManager.Resolve<PdfHelper>();

            if (item != null && item.Model.ReceiptURL != null)
            {
                // The filename embeds the receipt number, so receipt 1042 gives a name ending
                // "_Receipt_1042.pdf".
                await pdfHelper.OpenPdf(item.Model.ReceiptURL, new System.Collections.Generic.Dictionary<string, object>
                {
                    { "Title", "Receipt" },
                    { "Email_Subject", ConfigInfo.LookupHelpMessage("Payments_Receipt_Email_Subject") },
                    { "Email_Body", ConfigInfo.LookupHelpMessage("Payments_Receipt_Email_Body") },
                    { "Email_Filename", $"Northwind_Energy_Receipt_{item.Model.ReceiptNumber}.pdf" }
                });
            }
            else
                await DependencyInjectionManager.Resolve<IPopUpService>().Alert("No pdf available for this receipt", "Ok");
        }
    }
}
