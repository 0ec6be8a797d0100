/*
 * Stores concession settings, card types and the cards recorded against each consumer number in
 * three SQLite tables. Settings and card types are each replaced as a whole from given data, while
 * cards are added and removed one at a time or per account. Every call runs under the connection
 * lock.
 */
using BralaVik.Data.Models;
using SQLite;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Linq;

namespace BralaVik.Data
{
    [ExcludeFromCodeCoverage]
    public class ConcessionRepository
    {
        private readonly SQLiteConnectionWithLock _db;

        public ConcessionRepository(SQLiteConnectionWithLock dbConn)
        {
            _db = dbConn;
        }

        public void CreateTable()
        {
            using (_db.Lock()) 
            {
                _db.CreateTable<ConcessionSettings>();
                _db.CreateTable<ConcessionCardType>();
                _db.CreateTable<ConcessionNMI>();
            }
        }

        public void DropTable()
        {
            using (_db.Lock()) 
            {
                _db.DropTable<ConcessionSettings>(); 
                _db.DropTable<ConcessionCardType>(); 
                _db.DropTable<ConcessionNMI>(); 
            }
        }

        /// <summary>
        /// Returns the first settings row, or null when the table is empty.
        /// </summary>
        public ConcessionSettings GetSettings()
        {
            using (_db.Lock()) return _db.Query<ConcessionSettings>("SELECT * FROM [" + typeof(ConcessionSettings).Name + "]").FirstOrDefault();
        }

        public IEnumerable<ConcessionCardType> GetCardTypes()
        {
            using (_db.Lock()) return _db.Query<ConcessionCardType>("SELECT * FROM [" + typeof(ConcessionCardType).Name + "]");
        }

        /// <summary>
        /// A null or empty key yields a new empty ConcessionCardType rather than null. A key with
        /// no matching row yields null.
        /// </summary>
        public ConcessionCardType GetCardType(string cardType)
        {
            if (!string.IsNullOrEmpty(cardType))
            {
                using (_db.Lock()) return _db.Query<ConcessionCardType>("SELECT * FROM [" + typeof(ConcessionCardType).Name + "] WHERE Key = ?", cardType).FirstOrDefault();
            }
            else
            {
                return new ConcessionCardType() ;
            }
        }

        public void SaveSettings(ConcessionSettings settings)
        {
            using (_db.Lock())
            {
                // Deleting first keeps at most one settings row, which GetSettings reads back.
                _db.DeleteAll<ConcessionSettings>();
                _db.Insert(settings);
            }
        }

        public void SaveCardTypes(IEnumerable<ConcessionCardType> cardTypes)
        {
            using (_db.Lock())
            {
                _db.DeleteAll<ConcessionCardType>();
                // Replaces all card types, and the inserts run in one transaction.
                _db.InsertAll(cardTypes, true);

            }
        }

        /// <summary>
        /// Cards are matched by consumer number only, not by account.
        /// </summary>
        public IEnumerable<ConcessionNMI> GetCards(string ConsumerNumber)
        {
            using (_db.Lock()) return _db.Query<ConcessionNMI>("SELECT * FROM [" + typeof(ConcessionNMI).Name + "] WHERE ConsumerNumber = ?", ConsumerNumber);
        }

        public void AddCard(string cardNumber, string cardName, string cardType, string accountNumber, string ConsumerNumber)
        {
            using (_db.Lock())
            {
                // Removing any card with the same number first, inside the same lock, keeps card
                // numbers unique. Adding card 123 twice leaves one row holding the second call's
                // details.
                RemoveCard(cardNumber);
                var concession = new ConcessionNMI() { 
                    ConcessionCardNumber = cardNumber, 
                    ConcessionCardName = cardName, 
                    CardType = cardType, 
                    AccountNumber = accountNumber,
                    ConsumerNumber = ConsumerNumber
                };
                _db.Insert(concession);
            }
        }

        public void RemoveCard(string cardNumber)
        {
            using (_db.Lock()) _db.Execute("DELETE FROM [" + typeof(ConcessionNMI).Name + "] WHERE ConcessionCardNumber = ?", cardNumber);
        }

        /// <summary>
        /// Deletes every card whose AccountNumber matches, across all consumer numbers of that
        /// account.
        /// </summary>
        public void RemoveCards(string accountNumber)
        {
            using (_db.Lock()) _db.Execute("DELETE FROM [" + typeof(ConcessionNMI).Name + "] WHERE AccountNumber = ?", accountNumber);
        }
    }
}
