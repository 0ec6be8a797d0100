/*
 * Stores payment receipts in SQLite on the shared locked connection, looked up by Id or listed per
 * account with the highest receipt number first. Unlike the other repositories, SaveList merges
 * instead of replacing. Stored rows matching on AccountNumber and ReceiptNumber are updated, other
 * receipts are inserted, and stored receipts absent from the list are kept.
 */
using System.Collections.Generic;
using System.Linq;
using BralaVik.Data.Models;

namespace BralaVik.Data
{
    public class ReceiptRepository
    {
        readonly SQLite.SQLiteConnectionWithLock _db;

        public ReceiptRepository(SQLite.SQLiteConnectionWithLock dbConn)
        {
            _db = dbConn;
        }

        public void CreateTable()
        {
            using (_db.Lock())
            {
                _db.CreateTable<PaymentReceipt>();
            }
        }

        public void DropTable()
        {
            using (_db.Lock())
            {
                _db.DropTable<PaymentReceipt>();
            }
        }

        public IEnumerable<PaymentReceipt> GetList(string accountNumber)
        {
            IEnumerable<PaymentReceipt> response;
            using (_db.Lock())
            {
#pragma warning disable S3876 // Do not change this
				response = _db.Query<PaymentReceipt>("SELECT * FROM [" + typeof(PaymentReceipt).Name + "] WHERE [AccountNumber] = ? ORDER BY [ReceiptNumber] DESC", accountNumber);
				
#pragma warning restore S3876 // Do not change this
			}
			return response;
        }

        public PaymentReceipt GetById(long receiptId)
        {
            using (_db.Lock())
            {
				// The id is written into the SQL as a quoted literal, for example 42 as '42';
				// returns null when no row matches.
				return _db.Query<PaymentReceipt>($"SELECT * FROM [{typeof(PaymentReceipt).Name}] WHERE [Id] = '{receiptId}'").SingleOrDefault();
			}
		}

		public void AddReceipt(PaymentReceipt receipt)
		{
			using (_db.Lock())
			{
				_db.Insert(receipt);
			}
		}

        public void SaveList(IEnumerable<PaymentReceipt> receipts)
        {
            using (_db.Lock())
            {
#pragma warning disable S3876 // Do not change this
				// Loads every stored receipt once, so each incoming receipt is matched in memory
				// instead of with its own query.
				var existingReceipts = _db.Query<PaymentReceipt>("SELECT * FROM [" + typeof(PaymentReceipt).Name + "] ").ToList();
#pragma warning restore S3876 // Do not change this

                foreach (var receipt in receipts)
                {
                    var exists = existingReceipts.FirstOrDefault(r => r.AccountNumber == receipt.AccountNumber && r.ReceiptNumber == receipt.ReceiptNumber);
                    if (exists != null)
                    {
                        // Copying the stored Id onto the incoming receipt carries the existing
                        // row's identity into the Update.
                        receipt.Id = exists.Id;
                        _db.Update(receipt);
                    }
                    else
                    {
                        // Inserted receipts are not added to existingReceipts, so two entries in
                        // the same list with equal account and receipt number are both inserted.
                        _db.Insert(receipt);
                    }
                }
            }
        }
    }
}
