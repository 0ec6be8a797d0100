/*
 * Backs the outages map page. LoadData reads every outage from the repository off the UI thread
 * and rebuilds MapOutages as one pin per outage; it runs from Init and again when an outage sync
 * arrives. Pin selection arrives through the MessagingCenter messages "OutagePinClickedMessage"
 * and "OutagePinUnClickedMessage", subscribed only while the view is visible, and sets
 * CurrentOutage and IsOutageSelected. After each reload, a selected outage is looked up again by
 * its centre position. If it is gone, the selection is cleared, the map is sent "ResetMapMessage"
 * and the user is alerted.
 */
using System;
using System.ComponentModel;
using System.Collections.ObjectModel;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Input;

using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Maps;

using BralaVik.Models;
using BralaVik.Services;
using BralaVik.RestClient.HostApiData;

using BralaVik.Components;

namespace BralaVik.PageModels
{
    public class OutagesMapPageModel : BasePageModel
    {
        // Data
        private Outage _currentOutage;
        private bool _isOutageSelected;
        private Location _currentLocation;
        private ObservableCollection<OutagePin> _mapOutages;
        private ImageSource _mapImage;
        private ICommand _shareCommand;
        /// <summary>
        /// Set while a load is in progress. A LoadData call that arrives meanwhile returns at once
        /// without work and is not queued to run afterwards.
        /// </summary>
        private bool IsLoading;
        public Outage CurrentOutage
        {
            get => _currentOutage;
            set
            {
                if (Equals(_currentOutage, value))
                {
                    return;
                }

                _currentOutage = value;
                OnPropertyChanged(Props.CurrentOutage);
            }
        }

        /// <summary>
        /// True while the user has a pin selected. LoadData checks it to decide whether to refresh
        /// CurrentOutage or report that the selected outage has closed.
        /// </summary>
        public bool IsOutageSelected
        {
            get => _isOutageSelected;
            set
            {
                if (_isOutageSelected == value)
                {
                    return;
                }

                _isOutageSelected = value;
                OnPropertyChanged(Props.IsOutageSelected);
            }
        }

        public Location CurrentLocation
        {
            get => _currentLocation;
            set
            {
                if (Equals(_currentLocation, value))
                {
                    return;
                }

                _currentLocation = value;
                OnPropertyChanged(Props.CurrentLocation);
            }
        }

        public ObservableCollection<Components.OutagePin> MapOutages
        {
            get => _mapOutages;
            set
            {
                if (Equals(MapOutages, value))
                {
                    return;
                }

                _mapOutages = value;
                OnPropertyChanged(Props.MapOutages);
            }
        }

        public ImageSource MapImage
        {
            get => _mapImage;
            set
            {
                if (Equals(_mapImage, value))
                {
                    return;
                }
                _mapImage = value;
                // IsMapImageVisible depends on MapImage, so its change is raised here as well.
                OnPropertyChanged(Props.IsMapImageVisible);
                OnPropertyChanged(Props.MapImage);
            }
        }

        public bool IsMapImageVisible => MapImage != null;

        public ICommand ShareCommand
        {
            get => _shareCommand;
            set
            {
                if (Equals(_shareCommand, value))
                {
                    return;
                }

                _shareCommand = value;
                OnPropertyChanged(Props.ShareCommand);
            }
        }

        public OutagesMapPageModel() : base(NavPageNames.OutagesMap)
        {
            Title = "Outages map";

            // On Android, sharing sends a message for a subscriber to handle. Elsewhere it shares
            // the screen directly.
            ShareCommand = new Command(async () =>
            {
                await ShareMap();
            });
        }

        protected override async void GotNewData(ServerDataSyncService sender,
            ServerDataSyncService.ServerMessageParameter messageParameter)
        {
            // Only outage syncs trigger a reload, and the reload runs on the main thread because
            // it replaces bound collections and may show an alert.
            if (sender is OutageDataSyncService)
            {
                await Device.InvokeOnMainThreadAsync(async () =>
                {
                    await LoadData();
                });
            }
        }

        public override async void Init(object parameter)
        {
            // The parameter is unboxed straight to PermissionStatus, so it must be a boxed
            // PermissionStatus and not null. The location is awaited before the first LoadData, so
            // pins load after it.
            base.Init(parameter);

            // Get current location
            if ((PermissionStatus)parameter == PermissionStatus.Granted)
            {
                CurrentLocation = await Geolocation.GetLastKnownLocationAsync();
            }

            await LoadData();
        }

        public override async Task LoadData()
        {
            // The flag is checked and set on the calling thread before the first await, so a
            // second call from the main thread during a load sees it already set.
            if (!IsLoading)
            {
                IsLoading = true;
                List<Data.Models.Outage> outages = null;
                await Task.Run(() =>
                {
                    // ToList materialises the query inside the pool-thread task, so the loop below
                    // does no repository work on the UI thread.
                    outages = DataRepositoryService.OutagesRepository.GetOutageList().ToList();
                });

                // A fresh collection replaces the old one on every load, dropping pins for outages
                // that are no longer in the repository.
                MapOutages = new ObservableCollection<OutagePin>();

                foreach (var outage in outages)
                {
                    // Each pin's Outage is a new model object built from the repository record.
                    // The map reads it back when a pin is clicked.
                    var pin = new Components.OutagePin
                    {
                        Position = new Position((double)outage.CenterLatitude, (double)outage.CenterLongitude),
                        Outage = new Outage
                        {
                            Type = outage.Type,
                            Radius = outage.Radius,
                            ServiceArea = outage.ServiceArea,
                            StartDate = outage.StartDate,
                            LastUpdatedDate = outage.LastUpdatedDate,
                            EstimatedFixDate = outage.EstimatedFixDate,
                            CustomerAffected = outage.CustomerAffected,
                            CenterLatitude = outage.CenterLatitude,
                            CenterLongitude = outage.CenterLongitude
                        }
                    };
                    MapOutages.Add(pin);
                }

                // The selected outage is matched by its centre position, via
                // OutageMap.GetOutagePin, against the new pins.
                if (CurrentOutage != null)
                {
                    var currentOutagePin = Components.OutageMap.GetOutagePin(
                            new Position((double)CurrentOutage.CenterLatitude,
                                         (double)CurrentOutage.CenterLongitude),
                            MapOutages);
                    // When the outage is still present and selected, CurrentOutage is replaced
                    // with the fresh copy, so updated dates and customer counts reach the view.
                    if (currentOutagePin != null && IsOutageSelected)
                    {
                        CurrentOutage = new Outage
                        {
                            Type = currentOutagePin.Outage.Type,
                            Radius = currentOutagePin.Outage.Radius,
                            ServiceArea = currentOutagePin.Outage.ServiceArea,
                            LastUpdatedDate = currentOutagePin.Outage.LastUpdatedDate,
                            StartDate = currentOutagePin.Outage.StartDate,
                            EstimatedFixDate = currentOutagePin.Outage.EstimatedFixDate,
                            CustomerAffected = currentOutagePin.Outage.CustomerAffected,
                            CenterLatitude = currentOutagePin.Outage.CenterLatitude,
                            CenterLongitude = currentOutagePin.Outage.CenterLongitude
                        };
                    }
                    else if (IsOutageSelected)
                    {
                        IsOutageSelected = false;
                        MessagingCenter.Send<object>(this, "ResetMapMessage");
                        await PopUpService.Alert("The current outage has been closed", "Ok");
                    }
                }
                // This is reached only after any alert is dismissed, so reloads requested while
                // the alert is open are skipped.
                IsLoading = false;
            }
        }

        /// <summary>
        /// CurrentOutage takes the pin's own Outage object, and the selection flag is raised after
        /// it, so listeners see the new outage once the flag turns true.
        /// </summary>
        private void OnOutagePinClicked(OutagePin outagePin)
        {
            CurrentOutage = outagePin.Outage;
            IsOutageSelected = true;
        }

        private void OnOutagePinUnClicked()
        {
            IsOutageSelected = false;
        }

        /// <summary>
        /// The pin messages are subscribed here and removed in ViewIsDisappearing, so selection
        /// changes only while the page is visible.
        /// </summary>
        public override void ViewIsAppearing(object sender, EventArgs e)
        {
            base.ViewIsAppearing(sender, e);

            MessagingCenter.Subscribe<object, Components.OutagePin>(this, "OutagePinClickedMessage", (outageMap, outagePin) =>
            {
                OnOutagePinClicked(outagePin);
            });

            MessagingCenter.Subscribe<object>(this, "OutagePinUnClickedMessage", (outageMap) =>
            {
                OnOutagePinUnClicked();
            });
        }

        public override void ViewIsDisappearing(object sender, EventArgs e)
        {
            base.ViewIsDisappearing(sender, e);

            // Both removals must use the same generic arguments as the subscriptions, or the
            // subscriptions stay in place.
            MessagingCenter.Unsubscribe<object, Components.OutagePin>(this, "OutagePinClickedMessage");
            MessagingCenter.Unsubscribe<object>(this, "OutagePinUnClickedMessage");
        }

        private async Task ShareMap()
        {
            if (Device.RuntimePlatform == Device.Android)
            {
                MessagingCenter.Send<object>(this, "OutageShareMessage");
            }
            else
            {
                // Only the share title differs from the detail page, which uses "Outages".
                await Services.Share.ShareScreen("BrightgridOutageMap.png", "Outage map");
            }
        }

        public static class Props
        {
            public static readonly PropertyChangedEventArgs CurrentOutage = new PropertyChangedEventArgs( "CurrentOutage" );
            public static readonly PropertyChangedEventArgs IsOutageSelected = new PropertyChangedEventArgs( "IsOutageSelected" );
            public static readonly PropertyChangedEventArgs CurrentLocation = new PropertyChangedEventArgs( "CurrentLocation" );
            public static readonly PropertyChangedEventArgs MapOutages = new PropertyChangedEventArgs( "MapOutages" );
            public static readonly PropertyChangedEventArgs IsMapImageVisible = new PropertyChangedEventArgs( "IsMapImageVisible" );
            public static readonly PropertyChangedEventArgs MapImage = new PropertyChangedEventArgs( "MapImage" );
            public static readonly PropertyChangedEventArgs ShareCommand = new PropertyChangedEventArgs( "ShareCommand" );
        }
    }
}
