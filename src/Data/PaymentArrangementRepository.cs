/*
 * Keeps payment arrangements and future direct debit payments in two SQLite tables on the shared
 * locked connection. Direct debits are read per account number, either sorted by DueDate or only
 * tested for existence. Each SaveList overload replaces its whole table, but only when the given
 * list holds at least one item.
 */
using System.Collections.Generic;
using BralaVik.Data.Models;
using BralaVik.Helpers;

namespace BralaVik.Data
{
	public class PaymentArrangementRepository
	{
		readonly SQLite.SQLiteConnectionWithLock _db;

		public PaymentArrangementRepository(SQLite.SQLiteConnectionWithLock dbConn)
		{
			_db = dbConn;
		}

		public void CreateTable()
		{
			using (_db.Lock())
			{
				_db.CreateTable<PaymentArrangement>();
				_db.CreateTable<DirectDebitFuturePayment>();
			}
		}

		public void DropTable()
		{
			using (_db.Lock())
			{
				_db.DropTable<PaymentArrangement>();
				_db.DropTable<DirectDebitFuturePayment>();
			}
		}

		public IEnumerable<DirectDebitFuturePayment> GetDirectDebitPayments(string accountNumber)
		{
			IEnumerable<DirectDebitFuturePayment> list;
			using (_db.Lock())
			{
				list = _db.Query<DirectDebitFuturePayment>("SELECT * FROM [" + typeof(DirectDebitFuturePayment).Name + "] WHERE AccountNumber = ? Order By DueDate", accountNumber);
			}
			return list;
		}

		public bool HasUpcomingDirectDebitPayments(string accountNumber)
		{
			bool list;
			using (_db.Lock())
			{
				// Runs the full row query and counts the materialised list; true when at least one
				// row matches the account.
				list = _db.Query<DirectDebitFuturePayment>("SELECT * FROM [" + typeof(DirectDebitFuturePayment).Name + "] WHERE AccountNumber = ?", accountNumber).Count > 0;
			}
			return list;
		}

		public IEnumerable<PaymentArrangement> GetList()
		{
			IEnumerable<PaymentArrangement> response;
			using (_db.Lock())
			{
				response = _db.Query<PaymentArrangement>("SELECT * FROM [" + typeof(PaymentArrangement).Name + "] ");
			}
			return response;
		}

		public void SaveList(List<PaymentArrangement> paymentArrangements)
		{
			// A null or empty list is ignored, so the stored arrangements stay in place rather
			// than the table being emptied.
			if (paymentArrangements != null && paymentArrangements.Count > 0)
			{
				using (_db.Lock())
				{
					_db.DeleteAll<PaymentArrangement>();
					_db.InsertAll(paymentArrangements);
				}
			}
		}

		/// <summary>
		/// Same replace-only-when-non-empty rule as the overload above, applied to the direct debit
		/// table.
		/// </summary>
		public void SaveList(List<DirectDebitFuturePayment> paymentArrangements)
		{
			if (paymentArrangements != null && paymentArrangements.Count > 0)
			{
				using (_db.Lock())
				{
					_db.DeleteAll<DirectDebitFuturePayment>();
					_db.InsertAll(paymentArrangements);
				}
			}
		}
	}
}
