/*
 * Backs the detail page for a single outage, opened with a ModelParameter that carries the outage
 * and the location permission status. Init reads the last known device location when permission is
 * granted, then sets the outage, page title and depot contact text. When an outage sync arrives,
 * GotNewData reruns LoadData on the main thread. LoadData rereads the outage by id from the
 * repository and either alerts and leaves the page, if the outage is gone, or replaces
 * CurrentOutage and rebuilds MapOutages as a single pin at its centre. Two commands open the claim
 * web page and share the map by a platform-specific route.
 */
using System;
using System.ComponentModel;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Input;

using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Maps;

using BralaVik.Models;
using BralaVik.Pages;
using BralaVik.RestClient.HostApiData;
using BralaVik.Services;
using BralaVik.Services.Interfaces;

namespace BralaVik.PageModels
{

    public class OutagesDetailsPageModel : BasePageModel
    {
        /// <summary>
        /// Init parameter: the outage to show plus the location permission status, which decides
        /// whether Init reads the device location.
        /// </summary>
        public class ModelParameter
        {
            public Outage CurrentOutage;
            public PermissionStatus PermissionStatus;
        }

        // Data
        private Outage _currentOutage;
        private string _depotInfoText;
        private Location _currentLocation;
        private System.Collections.ObjectModel.ObservableCollection<Components.OutagePin> _mapOutages;
        private ImageSource _mapImage;
        private ICommand _makeAClaimCommand;
        private ICommand _shareCommand;

        /// <summary>
        /// Holds the outage shown on the page. Init sets it from the parameter, and LoadData later
        /// replaces it with a copy rebuilt from repository data.
        /// </summary>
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

        public String DepotInfoText
        {
            get => _depotInfoText;
            set
            {
                if (string.Equals(_depotInfoText, value, StringComparison.Ordinal))
                {
                    return;
                }

                _depotInfoText = value;
                OnPropertyChanged(Props.DepotInfoText);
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

        public System.Collections.ObjectModel.ObservableCollection<Components.OutagePin> MapOutages
        {
            get => _mapOutages;
            set
            {
                // Comparing through the getter is the same as comparing the field, so assigning
                // the same collection instance raises no change.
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
                // IsMapImageVisible is derived from MapImage, so its change is raised here as
                // well, or a binding to it would keep its old value.
                _mapImage = value;
                OnPropertyChanged(Props.IsMapImageVisible);
                OnPropertyChanged(Props.MapImage);
            }
        }

        public bool IsMapImageVisible => MapImage != null;

        public ICommand MakeAClaimCommand
        {
            get => _makeAClaimCommand;
            set
            {
                if (Equals(_makeAClaimCommand, value))
                {
                    return;
                }
                _makeAClaimCommand = value;
                OnPropertyChanged(Props.MakeAClaimCommand);
            }
        }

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

        public OutagesDetailsPageModel() : base(NavPageNames.OutagesDetail)
        {
            // This title is only a placeholder until Init builds one from the outage type.
            Title = "Outage detail";
            InitCommands();
        }

        private void InitCommands()
        {
            MakeAClaimCommand = new Command(async () =>
            {
                // The string "MakeAClaim" is passed as the navigation parameter for
                // InternalWebsitePage.
                await NavigationService.PushAsync<InternalWebsitePage>("MakeAClaim");
            });

            ShareCommand = new Command(async () =>
            {
                await ShareMap();
            });
        }

        public override async void Init(object parameter)
        {
            // The base Init runs first, before the parameter is read.
            base.Init(parameter);

            // The as cast gives null unless the caller passes a ModelParameter, so one must always
            // be supplied.
            var modelParameter = parameter as ModelParameter;

            // Get current location
            if (modelParameter.PermissionStatus == PermissionStatus.Granted)
            {
                // The location is read only when permission was granted. It is awaited before the
                // outage is assigned, so the title and depot text appear after this call returns.
                CurrentLocation = await Geolocation.GetLastKnownLocationAsync();
            }

            CurrentOutage = modelParameter.CurrentOutage;
            // For example, a TypeDisplayName of "Planned outage" gives the title "Planned outage
            // details".
            Title = CurrentOutage.TypeDisplayName + " details";
           
            // With DepotName "North depot" and DepotContactNumber "1234", this reads "Contact our
            // North depot on 1234 if you have any questions". Null parts join as empty text.
            DepotInfoText = "Contact our " + CurrentOutage.DepotName + " on " + CurrentOutage.DepotContactNumber + " if you have any questions";
        }

        /// <summary>
        /// Only syncs from an OutageDataSyncService trigger a reload. The reload is moved to the
        /// main thread because it sets bound properties, shows an alert and may navigate.
        /// </summary>
        protected override async void GotNewData(ServerDataSyncService sender,
            ServerDataSyncService.ServerMessageParameter messageParameter)
        {
            if (sender is OutageDataSyncService)
            {
                await Device.InvokeOnMainThreadAsync(async () =>
                {
                    await LoadData();
                });
            }
        }

        public override async Task LoadData()
        {
            Data.Models.Outage currentDataOutage = null;
            // The repository query runs on a pool thread. The match is by OutageId against the
            // outage currently shown, and the result is read only after the await.
            await Task.Run(() =>
            {
                currentDataOutage = DataRepositoryService.OutagesRepository.GetOutageList()
                   .Where(outage => outage.OutageId == CurrentOutage.OutageId).FirstOrDefault();
            });

            // No matching id means the outage no longer exists in the repository, so the user is
            // told it has closed and the page is popped.
            if (currentDataOutage == null)
            {
                await PopUpService.Alert("The current outage has been closed", "Ok");
                await NavigationService.PopAsync();
            }
            else
            {
                // A new collection instance is assigned each time, so the view rebinds to it
                // before the single pin is added.
                MapOutages = new System.Collections.ObjectModel.ObservableCollection<Components.OutagePin>();

                // Only the listed fields are carried over to the new object. The title and
                // DepotInfoText keep the values Init built from the earlier outage.
                CurrentOutage = new Outage
                {
                    Type = currentDataOutage.Type,
                    OutageId = currentDataOutage.OutageId,
                    ServiceArea = currentDataOutage.ServiceArea,
                    LastUpdatedDate = currentDataOutage.LastUpdatedDate,
                    StartDate = currentDataOutage.StartDate,
                    EstimatedFixDate = currentDataOutage.EstimatedFixDate,
                    CustomerAffected = currentDataOutage.CustomerAffected,
                    CenterLatitude = currentDataOutage.CenterLatitude,
                    CenterLongitude = currentDataOutage.CenterLongitude,
                    Radius = currentDataOutage.Radius
                };
                // Position takes latitude and longitude as doubles, hence the explicit casts from
                // the outage's centre values.
                var pin = new Components.OutagePin
                {
                    Position = new Position((double)CurrentOutage.CenterLatitude, (double)CurrentOutage.CenterLongitude),
                    Outage = CurrentOutage
                };
                MapOutages.Add(pin);
            }
        }

        private async Task ShareMap()
        {
            // On Android a MessagingCenter message named "OutageShareMessage" is sent for a
            // subscriber to act on. Other platforms share the screen directly, with a file name
            // and a title.
            if (Device.RuntimePlatform == Device.Android)
            {
                MessagingCenter.Send<object>(this, "OutageShareMessage");
            }
            else
            {
                await Services.Share.ShareScreen("BrightgridOutageMap.png", "Outages");
            }
        }

        /// <summary>
        /// The names must match the property names exactly, including IsMapImageVisible, which
        /// MapImage's setter raises.
        /// </summary>
        public static class Props
        {
            public static readonly PropertyChangedEventArgs CurrentOutage = new PropertyChangedEventArgs( "CurrentOutage" );
            public static readonly PropertyChangedEventArgs DepotInfoText = new PropertyChangedEventArgs( "DepotInfoText" );
            public static readonly PropertyChangedEventArgs CurrentLocation = new PropertyChangedEventArgs( "CurrentLocation" );
            public static readonly PropertyChangedEventArgs MapOutages = new PropertyChangedEventArgs( "MapOutages" );
            public static readonly PropertyChangedEventArgs IsMapImageVisible = new PropertyChangedEventArgs( "IsMapImageVisible" );
            public static readonly PropertyChangedEventArgs MapImage = new PropertyChangedEventArgs( "MapImage" );
            public static readonly PropertyChangedEventArgs MakeAClaimCommand = new PropertyChangedEventArgs( "MakeAClaimCommand" );
            public static readonly PropertyChangedEventArgs ShareCommand = new PropertyChangedEventArgs( "ShareCommand" );
        }
    }
}
