/*
 * Holds a single payment configuration record in SQLite on the shared locked connection.
 * SaveConfig deletes every row before inserting, so the table keeps at most one row, and GetConfig
 * returns that row or null when the table is empty.
 */
using System.Linq;
using BralaVik.Data.Models;

namespace BralaVik.Data
{
    public class PaymentRepository
    {
        readonly SQLite.SQLiteConnectionWithLock _db;

        public PaymentRepository(SQLite.SQLiteConnectionWithLock dbConn)
        {
            _db = dbConn;
        }

        public void CreateTable()
        {
            using (_db.Lock())
            {
                _db.CreateTable<PaymentConfigResponse>();
            }
        }

        public void DropTable()
        {
            using (_db.Lock())
            {
                _db.DropTable<PaymentConfigResponse>();
            }
        }

        public PaymentConfigResponse GetConfig()
        {
            using (_db.Lock())
            {
				// SingleOrDefault would throw if more than one row were present; SaveConfig keeps
				// it to one.
				return _db.Query<PaymentConfigResponse>("SELECT * FROM PaymentConfigResponse").SingleOrDefault();
            }
        }

		public void SaveConfig(PaymentConfigResponse paymentConfigResponse)
		{
			using (_db.Lock())
			{
				_db.DeleteAll<PaymentConfigResponse>();
				_db.Insert(paymentConfigResponse);
			}
		}
	}
}
