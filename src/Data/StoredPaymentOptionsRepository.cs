/*
 * Stores a customer's saved credit cards, bank accounts and direct-debit options in three SQLite
 * tables over one shared connection. Every method holds the connection's lock for its whole body,
 * so calls from different threads do not interleave on the connection. CreateTable must run before
 * the other methods can find their tables. Rows are read by AccountNumber; cards and bank accounts
 * are removed one at a time by Token or all together by AccountNumber. Direct-debit options are
 * kept as one row per OptionType and AccountNumber.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using BralaVik.Data.Models;
using BralaVik.Helpers;
using SQLite;

namespace BralaVik.Data
{
    public class StoredPaymentOptionsRepository
    {
        /// <summary>
        /// Connection shared with the other repositories; its Lock() is what serialises their
        /// access.
        /// </summary>
        private readonly SQLiteConnectionWithLock _db;

        public StoredPaymentOptionsRepository(SQLiteConnectionWithLock dbConn)
        {
            _db = dbConn;
        }

        /// <summary>
        /// Creates a table in the sqlite3 repository if it doesn't already exist.
        /// </summary>
        public void CreateTable()
        {
            // All three tables are created under one lock, so no other call on this connection
            // runs between them.
            using (_db.Lock())
            {
                _db.CreateTable<StoredBankAccount>();
                _db.CreateTable<StoredCreditCard>();
                _db.CreateTable<DirectDebitOption>();
            }
        }

        /// <summary>
        /// Drops a table in the sqlite3 repository if it exists.
        /// </summary>
        public void DropTable()
        {
            using (_db.Lock())
            {
                _db.DropTable<StoredBankAccount>();
                _db.DropTable<StoredCreditCard>();
                _db.DropTable<DirectDebitOption>();
            }
        }

        public IEnumerable<StoredCreditCard> GetCards(string accountNumber)
        {
            using (_db.Lock())
            {
                // The table name comes from the model type's name in brackets, and the account
                // number is bound as a parameter. Query builds the full result list before the
                // lock is released.
                return _db.Query<StoredCreditCard>("SELECT * FROM [" + typeof(StoredCreditCard).Name + "] WHERE AccountNumber = ?", accountNumber);
            }
        }

        public void AddCard(StoredCreditCard storedCard)
        {
            using (_db.Lock())
            {
                // An insert failure is logged and swallowed, so the caller gets no exception and
                // cannot tell the card was not stored.
                try
                {
                    _db.Insert(storedCard);
                }
                catch (Exception e)
                {
                    Logging.GetInstance().Log(Logging.Level.Error, e.Message, e.StackTrace);
                }
            }
        }

        public void RemoveCard(string token)
        {
            using (_db.Lock())
            {
                // Deletes every card row with this token; an unknown token leaves the table
                // unchanged.
                _db.Execute("DELETE FROM [" + typeof(StoredCreditCard).Name + "] WHERE Token = ?", token);
            }
        }

        public void RemoveCards(string accountNumber)
        {
            using (_db.Lock())
            {
                // Clears all of one account's cards, while RemoveCard removes a single card by
                // token.
                _db.Execute("DELETE FROM [" + typeof(StoredCreditCard).Name + "] WHERE AccountNumber = ?", accountNumber);
            }
        }

        public IEnumerable<StoredBankAccount> GetBankAccounts(string accountNumber)
        {
            using (_db.Lock())
            {
                return _db.Query<StoredBankAccount>("SELECT * FROM [" + typeof(StoredBankAccount).Name + "] WHERE AccountNumber = ?", accountNumber);
            }
        }

        public void AddBankAccount(StoredBankAccount bankAccount)
        {
            using (_db.Lock())
            {
                // Same log-and-swallow handling as AddCard.
                try
                {
                    _db.Insert(bankAccount);
                }
                catch (Exception e)
                {
                    Logging.GetInstance().Log(Logging.Level.Error, e.Message, e.StackTrace);
                }
            }
        }

        public void RemoveBankAccount(string token)
        {
            using (_db.Lock())
            {
                _db.Execute("DELETE FROM [" + typeof(StoredBankAccount).Name + "] WHERE Token = ?", token);
            }
        }

        public void RemoveBankAccounts(string accountNumber)
        {
            using (_db.Lock())
            {
                _db.Execute("DELETE FROM [" + typeof(StoredBankAccount).Name + "] WHERE AccountNumber = ?", accountNumber);
            }
        }

        public void SaveDirectDebitOption(DirectDebitOption paymentOption)
        {
            using (_db.Lock())
            {
                // A null option is ignored without error.
                if (paymentOption != null)
                {
                    // The delete before the insert keeps at most one row per OptionType and
                    // AccountNumber: saving a new option of the same type for the same account
                    // replaces the old row.
                    _db.Execute("DELETE FROM [" + typeof(DirectDebitOption).Name + "] WHERE OptionType = ? AND AccountNumber = ?", paymentOption.OptionType, paymentOption.AccountNumber);
                    _db.Insert(paymentOption);
                }
            }
        }

        public void RemoveDirectDebitOption(DirectDebitOption paymentOption)
        {
            using (_db.Lock())
            {
                if (paymentOption != null)
                {
                    // Matches on the same type-and-account key as SaveDirectDebitOption, so the
                    // object's other fields play no part.
                    _db.Execute("DELETE FROM [" + typeof(DirectDebitOption).Name + "] WHERE OptionType = ? AND AccountNumber = ?", paymentOption.OptionType, paymentOption.AccountNumber);
                }
            }
        }

        public List<DirectDebitOption> GetDirectDebitOptions(string accountNumber)
        {
            using (_db.Lock())
            {
                return _db.Query<DirectDebitOption>("SELECT * FROM [" + typeof(DirectDebitOption).Name + "] WHERE AccountNumber = ?", accountNumber);
            }
        }
    }
}
