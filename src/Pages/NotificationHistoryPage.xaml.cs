/*
 * Builds the XAML view and passes each tapped list item, as a Notification, to the bound page
 * model's SelectNotification.
 */
using System;
using BralaVik.PageModels;
using BralaVik.Models;
using Xamarin.Essentials;
using Xamarin.Forms;

namespace BralaVik.Pages
{
    public partial class NotificationHistoryPage : BasePage
    {
        public NotificationHistoryPage()
        {
            InitializeComponent();
        }

        async void OnItemTapped(object sender, ItemTappedEventArgs itemTapped)
        {
            // Both casts throw InvalidCastException unless BindingContext is a
            // NotificationHistoryPageModel and the tapped item is a Notification.
            await ((NotificationHistoryPageModel)BindingContext).SelectNotification((Notification)itemTapped.Item);
        }
    }
}
