/*
 * Stores contacts in SQLite, encrypting them on save and decrypting them on read, and returns the
 * list in Order column sequence. Saving replaces every stored contact.
 */
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using BralaVik.Data.Models;
using SQLite;
using System.Linq;

namespace BralaVik.Data
{
    [ExcludeFromCodeCoverage]
    public class ContactsRepository
    {
        private readonly SQLiteConnectionWithLock _db;

        public ContactsRepository(SQLiteConnectionWithLock dbConn)
        {
            _db = dbConn;
        }

        public void CreateTable()
        {
            using (_db.Lock()) _db.CreateTable<Contact>();
        }

        public void DropTable()
        {
            using (_db.Lock()) _db.DropTable<Contact>();
        }

        public IEnumerable<Contact> GetList()
        {
            using (_db.Lock())
            {
                // Each returned contact is decrypted in place before the list leaves the lock.
                var contacts = _db.Query<Contact>("SELECT * FROM [" + typeof(Contact).Name + "] Order By [Order]");
                foreach (var contact in contacts)
                {
                    contact.Decrypt();
                }
                return contacts;
            
            }
        
        }

        public void SaveList(IEnumerable<Contact> contacts) 
        {
            using (_db.Lock())
            {
                _db.DeleteAll<Contact>();
                // The input is enumerated once into an array, so Encrypt and InsertAll act on the
                // same object instances. Enumerating a lazy sequence twice could produce different
                // instances.
                var items = contacts as Contact[] ?? contacts.ToArray();
                foreach (var item in items)
                {
                    item.Encrypt();
                }
                _db.InsertAll(items, true);
            }
        }

    }
}
