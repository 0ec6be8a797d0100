/*
 * Stores delivery channel records in SQLite, encrypting each one before insert and decrypting on
 * read, and deletes them in bulk by account. Each method holds the shared connection's lock only
 * for its own statements, and the lock is released when the using block ends.
 */
using System.Diagnostics.CodeAnalysis;
using BralaVik.Data.Models;
using SQLite;
using System.Linq;

namespace BralaVik.Data
{
    [ExcludeFromCodeCoverage]
    public class AccountDeliveryChannelRepository
    {
        private readonly SQLiteConnectionWithLock _db;

        public AccountDeliveryChannelRepository(SQLiteConnectionWithLock dbConn)
        {
            _db = dbConn;
        }

        public void CreateTable()
        {
            using (_db.Lock()) _db.CreateTable<AccountDeliveryChannel>();
        }

        public void DropTable()
        {
            using (_db.Lock()) _db.DropTable<AccountDeliveryChannel>();
        }

        /// <summary>
        /// Returns null when no row matches, and SingleOrDefault throws if more than one row has
        /// the id. Decrypt runs only on a record that was found.
        /// </summary>
        public AccountDeliveryChannel GetDeliveryChannel(int deliveryChannelId)
        {
            using (_db.Lock())
            {
                var deliveryChannel = _db.Query<AccountDeliveryChannel>($"SELECT * FROM [{typeof(AccountDeliveryChannel).Name}] WHERE [Id] = '{deliveryChannelId}'").SingleOrDefault();
                deliveryChannel?.Decrypt();
                return deliveryChannel;
            }
        }

        public int Save(AccountDeliveryChannel deliveryChannel) 
        {
            using (_db.Lock())
            {
                deliveryChannel.Encrypt();
                _db.Insert(deliveryChannel);
            }
            // The Id is read after Insert, so it reflects any key the insert assigned.
            return deliveryChannel.Id;
        }

        public void DeleteChannels(string accountNumber)
        {
            using (_db.Lock()) 
            {
                _db.Execute($"DELETE FROM [{typeof(AccountDeliveryChannel).Name}] WHERE AccountId = ?", accountNumber);
            }
        }
    }
}
