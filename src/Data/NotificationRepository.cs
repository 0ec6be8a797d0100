/*
 * Persists notifications and per-consumer notification settings in SQLite, holding the connection
 * lock for each operation. Settings are upserted by consumer number and type id. Notifications are
 * upserted by their NotificatioId, marked read or acknowledged, queried by acknowledgement state,
 * and purged by age after every SaveList. Methods that change notifications post
 * NotificationsChangedMessage through MessagingCenter on the main thread. The read queries that
 * catch exceptions log them as fatal and return null instead of rethrowing.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using BralaVik.Data.Models;
using BralaVik.Helpers;
using SQLite;
using Xamarin.Forms;

namespace BralaVik.Data
{
    public class NotificationRepository
    {
        /// <summary>
        /// This key is sent through MessagingCenter, with this repository as sender, when
        /// notification rows change or the tables are created.
        /// </summary>
        public const string NotificationsChangedMessage = "NotificationsChangedMessage";

        private readonly SQLiteConnectionWithLock _db;

        public NotificationRepository(SQLiteConnectionWithLock dbConn)
        {
            _db = dbConn;
        }

        public void CreateTable()
        {
            using (_db.Lock())
            {
                _db.CreateTable<Notification>();
                _db.CreateTable<NotificationSetting>();
                // BeginInvokeOnMainThread queues the send, so subscriber handlers run on the UI
                // thread and not on the thread that holds the database lock.
                Device.BeginInvokeOnMainThread(() => MessagingCenter.Send(this, NotificationsChangedMessage));
            }
        }

        public void DropTable()
        {
            using (_db.Lock())
            {
                _db.DropTable<Notification>();
                _db.DropTable<NotificationSetting>();
            }
        }

        public void SaveSettings(NotificationSetting notificationSetting)
        {
            using (_db.Lock())
            {
                // A setting is identified by its ConsumerNumber and TypeId pair; SingleOrDefault
                // throws if that pair is stored twice.
                var setting = _db.Query<NotificationSetting>("SELECT * FROM [" + typeof(NotificationSetting).Name + "] WHERE [ConsumerNumber] = ? " + "AND [TypeId] = ? ", notificationSetting.ConsumerNumber, notificationSetting.TypeId).SingleOrDefault();

                if (setting != null)
                {
                    // Only Active and Value are copied onto the stored row, so its Id and every
                    // other stored column keep their saved values.
                    setting.Active = notificationSetting.Active;
                    setting.Value = notificationSetting.Value;
                    _db.Update(setting);
                }
                else
                {
                    _db.Insert(notificationSetting);
                }
            }
        }

        public void SaveSettingsList(IEnumerable<NotificationSetting> settingsList)
        {
            using (_db.Lock())
            {
                foreach (var notificationSetting in settingsList)
                {
                    var setting = _db.Query<NotificationSetting>("SELECT * FROM [" + typeof(NotificationSetting).Name +
                        "] WHERE [ConsumerNumber] = ? " + "AND [TypeId] = ? ", notificationSetting.ConsumerNumber,
                        notificationSetting.TypeId).SingleOrDefault();

                    if (setting != null)
                    {
                        // Unlike SaveSettings, the incoming object takes the stored Id and is
                        // written as a whole, so every column is overwritten with the incoming
                        // values.
                        notificationSetting.Id = setting.Id;
                        _db.Update(notificationSetting);
                    }
                    else
                    {
                        _db.Insert(notificationSetting);
                    }
                }
            }
        }

        public IEnumerable<NotificationSetting> GetSettingsList()
        {
            using (_db.Lock())
            {
                return _db.Query<NotificationSetting>("SELECT * FROM [" + typeof(NotificationSetting).Name + "]");
            }
        }

        public NotificationSetting GetSetting(string ConsumerNumber, string typeId)
        {
            using (_db.Lock())
            {
                return _db.Query<NotificationSetting>("SELECT * FROM [" + typeof(NotificationSetting).Name + "] WHERE [ConsumerNumber] = ? " + "AND [TypeId] = ?", ConsumerNumber, typeId).SingleOrDefault();
            }
        }

        public void UpdateAcknowledgementFromBackend(string notificationId, bool backendResponse)
        {
            using (_db.Lock())
            {
                // An unknown notificationId leaves the table untouched. This method sends no
                // change message in either case.
                var notification = _db.Query<Notification>("SELECT * FROM [" + typeof(Notification).Name + "] WHERE [NotificatioId] = ?", notificationId).SingleOrDefault();
                if (notification != null)
                {
                    notification.AcknowledgementBackendConfirmed = backendResponse;
                    _db.Update(notification);
                }
            }
        }

        public void UpdateNotificationAcknowledgementTime(string notificationId)
        {
            using (_db.Lock())
            {
                var notification = _db.Query<Notification>("SELECT * FROM [" + typeof(Notification).Name + "] WHERE [NotificatioId] = ?", notificationId).SingleOrDefault();
                if (notification != null)
                {
                    // The stored time is local time. Acknowledging also counts as reading, which
                    // lowers the unread count.
                    notification.AcknowledgementDateTime = DateTime.Now;
                    notification.HasNotBeenReadYet = false;
                    _db.Update(notification);
                    Device.BeginInvokeOnMainThread(() => MessagingCenter.Send(this, NotificationsChangedMessage));
                }
            }
        }

        public IEnumerable<Notification> GetUnAcknowledgedList(string notificationType = "AllType")
        {
            using (_db.Lock())
            {
                try
                {
                    // "AllType" is a sentinel meaning no type filter; any other value must equal
                    // the Type column exactly.
                    if (notificationType != "AllType")
                    {
                        // Only notifications that need acknowledgement and have none yet are
                        // returned, newest ReceivedDT first.
                        return _db.Query<Notification>("SELECT * FROM [" + typeof(Notification).Name + "] WHERE [Type] = ? " + "AND AcknowledgementDateTime IS NULL " + "AND [AcknowledgementRequired] = 1 Order By [ReceivedDT] Desc", notificationType);
                    }

                    return _db.Query<Notification>("SELECT * FROM [" + typeof(Notification).Name + "] " + " WHERE AcknowledgementDateTime IS NULL " + "AND [AcknowledgementRequired] = 1 Order By [ReceivedDT] Desc");
                }
                catch (Exception e)
                {
                    Logging.GetInstance().Log(Logging.Level.Fatal, e.Message, e.StackTrace);
                    // When the query fails, callers get null, not an empty list.
                    return null;
                }
            }
        }

        public void MarkAsRead(string notificationId)
        {
            using (_db.Lock())
            {
                var notification = _db.Query<Notification>("SELECT * FROM [" + typeof(Notification).Name + "] WHERE [NotificatioId] = ?", notificationId).SingleOrDefault();

                // Notifications already marked read are skipped, so no redundant write or change
                // message happens.
                if (notification != null && notification.HasNotBeenReadYet)
                {
                    notification.HasNotBeenReadYet = false;
                    _db.Update(notification);
                    Device.BeginInvokeOnMainThread(() => MessagingCenter.Send(this, NotificationsChangedMessage));
                }
            }
        }

        public void MarkAllAsRead()
        {
            using (_db.Lock())
            {
                // Every row is cleared whatever its current state, and the change message is sent
                // even when the table is empty.
                _db.Execute("Update [" + typeof(Notification).Name + "] SET HasNotBeenReadYet = ?", false);
                Device.BeginInvokeOnMainThread(() => MessagingCenter.Send(this, NotificationsChangedMessage));
            }
        }

        public int AmountOfUnreadNotifications()
        {
            var count = 0;
            using (_db.Lock())
            {
                // This counts rows whose HasNotBeenReadYet flag is true; with no such rows,
                // count(*) yields 0.
                count = _db.ExecuteScalar<int>("SELECT count(*) FROM [" + typeof(Notification).Name + "] WHERE [HasNotBeenReadYet] = ?", true);
            }
            return count;
        }

        public IEnumerable<Notification> GetBackendAcknowledgeFailedList()
        {
            using (_db.Lock())
            {
                try
                {
                    // AND binds tighter than OR, so the query returns two groups: rows
                    // acknowledged locally but not confirmed by the backend, and rows not
                    // acknowledged at all. Both groups require acknowledgement, so a row with
                    // AcknowledgementRequired = 0 never appears.
                    return _db.Query<Notification>("SELECT * FROM [" + typeof(Notification).Name + "] " + " WHERE ([AcknowledgementDateTime] IS NOT NULL " + "AND [AcknowledgementBackendConfirmed] = 0 " + "AND [AcknowledgementRequired] = 1) " + "OR [AcknowledgementDateTime] IS NULL " + "AND[AcknowledgementRequired] = 1");
                }
                catch (Exception e)
                {
                    Logging.GetInstance().Log(Logging.Level.Fatal, e.Message, e.StackTrace);
                    return null;
                }
            }
        }

        public IEnumerable<Notification> GetList(string notificationType = "AllType")
        {
            using (_db.Lock())
            {
                try
                {
                    if (notificationType != "AllType")
                    {
                        // This uses the same "AllType" sentinel as GetUnAcknowledgedList. Results
                        // here are unordered and include read and acknowledged rows.
                        return _db.Query<Notification>("SELECT * FROM [" + typeof(Notification).Name + "] WHERE [Type] = ?", notificationType);
                    }
                    return _db.Query<Notification>("SELECT * FROM [" + typeof(Notification).Name + "] ");
                }
                catch (Exception e)
                {
                    Logging.GetInstance().Log(Logging.Level.Fatal, e.Message, e.StackTrace);
                    return null;
                }
            }
        }

        public void SaveList(List<Notification> notifications)
        {
            using (_db.Lock())
            {
                foreach (var notification in notifications)
                {
                    // Matching by NotificatioId lets a notification that arrives again update its
                    // stored row instead of adding a duplicate.
                    var noti = _db.Query<Notification>("SELECT * FROM [" + typeof(Notification).Name + "] WHERE [NotificatioId] = ?", notification.NotificatioId).SingleOrDefault();

                    if (noti == null)
                    {
                        _db.Insert(notification);
                    }
                    else
                    {
                        // Copying the stored Id onto the incoming object lets Update hit the
                        // existing row. Every column is replaced by the incoming values, including
                        // the read and acknowledgement state.
                        notification.Id = noti.Id;
                        _db.Update(notification);
                    }
                }

                // Each save also prunes history older than 30 days. DeleteOlderThan takes the lock
                // again and sends its own change message, so one save produces two messages.
                DeleteOlderThan(30);

                Device.BeginInvokeOnMainThread(() => MessagingCenter.Send(this, NotificationsChangedMessage));
            }
        }

        /// <summary>
        ///     Query the database and delete notifications older than specified days
        /// </summary>
        /// <param name="days">Number of days in past</param>
        public void DeleteOlderThan(int days)
        {
            // Example with days = 30: a notification with AcknowledgementRequired = 0 that was
            // received 31 days ago is deleted. One that requires acknowledgement is deleted only
            // once it was acknowledged more than 30 days ago, so unacknowledged rows with a NULL
            // AcknowledgementDateTime are never removed.
            using (_db.Lock())
            {
                // The cutoff is formatted with the round-trip "O" pattern and embedded as a quoted
                // literal, then compared against the stored ReceivedDT and AcknowledgementDateTime
                // values.
                var deleteQueryString = "DELETE FROM [" +
                                        typeof(Notification).Name +
                                        "] WHERE (ReceivedDT < '" +
                                        DateTime.Now.AddDays(0 - days).ToString("O") + "' " +
                                        "AND AcknowledgementRequired = 0)" +
                                        " OR (AcknowledgementDateTime < '" +
                                        DateTime.Now.AddDays(0 - days).ToString("O") + "' " +
                                        "AND AcknowledgementRequired = 1)";

                var itemsDeleted = _db.CreateCommand(deleteQueryString).ExecuteNonQuery();
                Logging.GetInstance().Log(Logging.Level.Info, $"Cleanup notification history: {itemsDeleted} items deleted " +
                                                              $"after ({days} days)", "");
                // The change message is sent even when nothing was deleted.
                Device.BeginInvokeOnMainThread(() => MessagingCenter.Send(this, NotificationsChangedMessage));
            }
        }
    }
}
