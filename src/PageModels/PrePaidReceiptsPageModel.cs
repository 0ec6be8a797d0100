/*
 * Shows the signed-in account's receipts. LoadData reads them from the receipt repository on a
 * background task, then MapToModel wraps each data record in a display model and replaces
 * Receipts. NoReceipts is set when that list is empty. GotNewData repeats this load whenever a
 * sync message comes from a PrePaidReceiptsDataSyncService, so the page refreshes after that sync.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using BralaVik.Data.Models;
using BralaVik.Services;
using Xamarin.Forms;
using PaymentReceipt = BralaVik.Models.PaymentReceipt;

namespace BralaVik.PageModels
{
    public class PrePaidReceiptsPageModel : BasePageModel
    {
        private List<PaymentReceipt> _receipts;
        private bool _noReceipts;

        public List<PaymentReceipt> Receipts
        {
            get => _receipts;
            set 
            {
                // List equality here is reference equality, so only assigning a different list
                // instance raises a change notification.
                if(Equals(Receipts, value)) return;
                _receipts = value;
                OnPropertyChanged(nameof(Receipts));
            }
        }

        public bool NoReceipts
        {
            get => _noReceipts;
            set 
            {
                if (_noReceipts == value) return;
                _noReceipts = value;
                OnPropertyChanged(nameof(NoReceipts));
            }
        }
        
        public PrePaidReceiptsPageModel() : base(RestClient.HostApiData.NavPageNames.PrePaidReceipts)
        {
            Title = "My receipts";
        }
        
        protected override void GotNewData(ServerDataSyncService sender, ServerDataSyncService.ServerMessageParameter messageParameter)
        {
            if (sender is PrePaidReceiptsDataSyncService)
            {
                // The reload runs on the UI thread because it sets bound properties.
                Device.BeginInvokeOnMainThread(async () => { await LoadData(); });
            }
        }
        
        void MapToModel(List<BralaVik.Data.Models.PaymentReceipt> paymentReceiptsData)
        {
            var list = new List<PaymentReceipt>();
            
            foreach (var p in paymentReceiptsData)
            {
                var receipt = new PaymentReceipt
                {
                    Model = p
                };
                list.Add(receipt);
            }

            Receipts = list;
        }

        public override async Task LoadData()
        {
            List<BralaVik.Data.Models.PaymentReceipt> receipts = null;
            
            // Only the repository query runs off the UI thread; mapping and property updates
            // happen after the await.
            await Task.Run(() => { receipts = DataRepositoryService.ReceiptRepository.GetList(SessionInfo.PrimaryAccountNumber).ToList(); });
            MapToModel(receipts);
            
            // Receipts is not null here because MapToModel always assigns a new list, possibly
            // empty.
            NoReceipts = Receipts.Count == 0;
        }
    }
}
