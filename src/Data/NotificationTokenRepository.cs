/*
 * Stores at most one notification record per device id in a SQLite table, running each access
 * inside the shared connection's lock. Reads look the record up by DeviceId and return null or
 * false when the query throws, logging the error at debug level instead of passing it on. Save
 * reads the existing record first, then either creates the table and inserts, or updates.
 */
using System;
using System.Linq;
using BralaVik.Data.Models;
using BralaVik.Helpers;
using SQLite;
using static BralaVik.Helpers.Logging;

namespace BralaVik.Data
{
	public class NotificationTokenRepository
	{
		/// <summary>
		/// Connection shared with the other repositories; every query here runs inside its Lock
		/// scope.
		/// </summary>
		readonly SQLiteConnectionWithLock _db;

		public NotificationTokenRepository(SQLiteConnectionWithLock dbConn)
		{
			_db = dbConn;
		}

		public void CreateTable()
		{
			using (_db.Lock())
			{
				_db.CreateTable<NotificationAuth>();
			}
		}

		public void DropTable()
		{
			using (_db.Lock())
			{
				_db.DropTable<NotificationAuth>();
			}
		}

		public NotificationAuth GetById(string id)
		{
			NotificationAuth response = null;
			try
			{
				using (_db.Lock())
				{
#pragma warning disable S3876 // Do not change this
					// SingleOrDefault gives null on zero rows and throws on more than one, and the
					// catch below turns that into a null result.
					response = _db.Query<NotificationAuth>("SELECT * FROM [" + typeof(NotificationAuth).Name + "] WHERE [DeviceId] = ?", id).SingleOrDefault();
					
#pragma warning restore S3876 // Do not change this
				}
			}
			catch (Exception e)
			{
				Logging.GetInstance().Log(Level.Debug, "No notification token found, table hasn't been created yet", e.Message);
			}
			return response;
		}
		public bool TokenExists(string id)
		{
			bool response = false;
			try
			{
				using (_db.Lock())
				{
#pragma warning disable S3876 // Do not change this
					var result = _db.Query<NotificationAuth>("SELECT * FROM [" + typeof(NotificationAuth).Name + "] WHERE [DeviceId] = ?", id).SingleOrDefault();
					
#pragma warning restore S3876 // Do not change this
					if (result != null)
						response = true;
				}
			}
			catch (Exception e)
			{
				Logging.GetInstance().Log(Level.Debug, "No notification token found, table hasn't been created yet", e.Message);
			}
			return response;
		}

		public async void Save(NotificationAuth notificationAuth)
		{
			var notificationAuthModel = GetById(notificationAuth.DeviceId);
			using (_db.Lock())
			{
				// A null here also covers the case where the lookup threw because the table does
				// not exist yet, which is why the table is created before inserting.
				if (notificationAuthModel == null)
				{
					try
					{ CreateTable(); }
					catch { }
					_db.Insert(notificationAuth);
				}
				else
				{
					_db.Update(notificationAuth);
				}
			}
		}
	}
}
