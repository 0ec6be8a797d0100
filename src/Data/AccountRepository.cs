/*
 * Keeps Account rows in a SQLite table over a connection that can be shared, and every database
 * call runs under that connection's lock. Reads call Decrypt on each loaded account before
 * returning it. Saving calls Encrypt on every account first, then replaces the whole table in one
 * transaction. Property collection parses each row's PropertiesJson without calling Decrypt.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using Newtonsoft.Json;
using BralaVik.Data.Models;
using BralaVik.Helpers;
using BralaVik.RestClient.HostApiData;
using SQLite;
using System.Linq;


namespace BralaVik.Data
{
    [ExcludeFromCodeCoverage]
    public class AccountRepository
    {
        /// <summary>
        /// The lock taken from this connection keeps the queries here from overlapping with other
        /// users of the same connection.
        /// </summary>
        private readonly SQLiteConnectionWithLock _db;

        public AccountRepository(SQLiteConnectionWithLock dbConn)
        {
            _db = dbConn;
        }

        public void CreateTable()
        {
            using (_db.Lock()) _db.CreateTable<Account>();
        }

        public void DropTable()
        {
            using (_db.Lock()) _db.DropTable<Account>();
        }

        public IEnumerable<Account> GetList()
        {
            using (_db.Lock()) 
            {
                // The table name comes from the Account type name, so it matches the table that
                // CreateTable makes.
                var accounts = _db.Query<Account>("SELECT * FROM [" + typeof (Account).Name + "]");
                foreach (var account in accounts)
                {
                    account.Decrypt();
                }
                return accounts;
            }
        }

        public List<AccountProperty> GetAllAccountProperies()
        {
            List<AccountProperty> properties = new List<AccountProperty>();
            using (_db.Lock())
            {
                var accounts = _db.Query<Account>("SELECT * FROM [" + typeof(Account).Name + "]");
                foreach (var account in accounts)
                {
                    // Accounts with null or empty PropertiesJson add nothing, and the properties
                    // of all other rows are merged into one flat list in query order.
                    if (!string.IsNullOrEmpty(account.PropertiesJson))
                    {
                        var accountProps = JsonConvert.DeserializeObject<List<AccountProperty>>(account.PropertiesJson);
                        foreach (var prop in accountProps)
                        {
                            properties.Add(prop);
                        }
                    }

                }
            }
            return properties;
        }
        

        public Account GetById(string accountId)
        {
            using (_db.Lock()) 
            {
                // SingleOrDefault gives null when no row matches and throws when two or more rows
                // share the Id.
                var account = _db.Query<Account>("SELECT * FROM [" + typeof(Account).Name + "] WHERE [Id] = ?", accountId).SingleOrDefault();
                if (account != null)
                {
                    account.Decrypt();
                    return account;
                }
                else
                    return null;
            }
        }

        public Account GetByNumber(string accountNumber)
        {
            using (_db.Lock())
            {
                // Account numbers are matched exactly as stored, since nothing here encrypts the
                // argument before the query.
                var account = _db.Query<Account>("SELECT * FROM [" + typeof(Account).Name + "] WHERE [AccountNumber] = ?", accountNumber).SingleOrDefault();
                if (account != null)
                {
                    account.Decrypt();
                    return account;
                }
                else
                    return null;
            }
        }

        public void SaveList(List<Account> accounts)
        {
            try
            {
                foreach (var account in accounts)
                {
                    // Encrypt runs outside the lock and before the transaction, so an exception
                    // here stops the save before the table is touched.
                    account.Encrypt();
                }
                using (_db.Lock())
                {
                    // The delete and the inserts are one transaction, so a duplicate key rolls
                    // both back and the stored accounts stay. The failure is logged and rethrown.
                    _db.RunInTransaction(() =>
                    {
                        _db.DeleteAll<Account>();
                        _db.InsertAll(accounts, true);
                    });
                }
            }
            catch (Exception ex)
            {
                // Any exception, not only a duplicate key, gets this fixed message with just the
                // stack trace, and throw keeps the original stack for the caller.
                Logging.GetInstance().Log(BralaVik.Helpers.Logging.Level.Fatal, "Duplicated accounts in list", ex.StackTrace);
                throw;
            }
        }
    }
}
