using System;
using System.ComponentModel;
using System.Runtime.CompilerServices;

namespace BralaVik.Models
{
    /// <summary>
    /// Represents the Outage entity.
    /// </summary>
    public class Outage : INotifyPropertyChanged
    {
        #region Fields

        /// <summary>
        /// Backing fields for the properties below. Every setter compares against its field first
        /// and raises PropertyChanged only when the value actually differs, so assigning the same
        /// data again causes no screen refresh.
        /// </summary>
        private int _outageId;
        private string _type;
        private DateTime _createdDate;
        private DateTime _startDate;
        private DateTime? _estimatedFixDate;
        private DateTime _lastUpdatedDate;
        private int _customerAffected;
        private double _centerLatitude;
        private double _centerLongitude;
        private double _radius;
        private string _status;
        private string _region;
        private string _serviceArea;
        private string _depotName;
        private string _depotContactNumber;
        private bool _hasSubscribed;

        #endregion

        #region Properties

        /// <summary>
        /// Gets or sets the unique id of the outage.
        /// </summary>
        public int OutageId
        {
            get => _outageId;
            set
            {
                if (_outageId == value)
                    return;
                _outageId = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Gets or sets the type of the outage planned or unplanned.
        /// </summary>
        public string Type
        {
            get => _type;
            set
            {
                // Ordinal comparison is case-sensitive, so "planned" replacing "Planned" counts as
                // a change. Two nulls compare equal and raise nothing.
                if (string.Equals(_type, value, StringComparison.Ordinal))
                    return;
                _type = value;
                // TypeDisplayName and IsPlanned are computed from Type and have no setters, so
                // this setter must announce them too. Otherwise bound views keep showing the old
                // text.
                OnPropertyChanged(nameof(TypeDisplayName));
                // IsPlanned matches "Planned" exactly, case included. Any other value, null
                // included, reads as false.
                OnPropertyChanged(nameof(IsPlanned));
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Recomputed on each read; the mapping is in ConvertOutageTypeToDisplayName.
        /// </summary>
        public string TypeDisplayName => ConvertOutageTypeToDisplayName();

        /// <summary>
        /// Gets or sets the date and time the sub-outage is created.
        /// </summary>
        public DateTime CreatedDate
        {
            get => _createdDate;
            set
            {
                // DateTime.Equals compares ticks only and ignores Kind, so replacing a Local value
                // with a Utc value of the same ticks raises no notification.
                if (DateTime.Equals(_createdDate, value))
                    return;
                _createdDate = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Gets or sets the estimated start date of sub-outage.
        /// </summary>
        public DateTime StartDate
        {
            get => _startDate;
            set
            {
                if (DateTime.Equals(_startDate, value))
                    return;
                _startDate = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Gets or sets the estimated fix date of sub-outage.
        /// </summary>
        public DateTime? EstimatedFixDate
        {
            get => _estimatedFixDate;
            set
            {
                // Nullable.Equals treats two nulls as equal and a null against a date as a change,
                // so clearing the fix date notifies.
                if (Nullable.Equals(EstimatedFixDate, value))
                    return;
                _estimatedFixDate = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Gets or sets the last updated date and time of sub-outage.
        /// </summary>
        public DateTime LastUpdatedDate
        {
            get => _lastUpdatedDate;
            set
            {
                if (DateTime.Equals(_lastUpdatedDate, value))
                    return;
                _lastUpdatedDate = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Gets or sets the number of customer affected.
        /// </summary>
        public int CustomerAffected
        {
            get => _customerAffected;
            set
            {
                if (_customerAffected == value)
                    return;
                _customerAffected = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Gets or sets the latitude bounds of outage area
        /// </summary>
        public double CenterLatitude
        {
            get => _centerLatitude;
            set
            {
                // Plain double equality: NaN never equals itself, so assigning NaN again raises
                // the event each time.
                if (_centerLatitude == value)
                    return;
                _centerLatitude = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Gets or sets the longitude bounds of outage area
        /// </summary>
        public double CenterLongitude
        {
            get => _centerLongitude;
            set
            {
                if (_centerLongitude == value)
                    return;
                _centerLongitude = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Gets or sets the radius bounds of outage area
        /// </summary>
        public double Radius
        {
            get => _radius;
            set
            {
                if (_radius == value)
                    return;
                _radius = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Gets or sets the status of sub-outage.
        /// </summary>
        public string Status
        {
            get => _status;
            set
            {
                if (string.Equals(_status, value, StringComparison.Ordinal))
                    return;
                _status = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Gets or sets the region of sub-outage.
        /// </summary>
        public string Region
        {
            get => _region;
            set
            {
                if (string.Equals(_region, value, StringComparison.Ordinal))
                    return;
                _region = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Gets or sets the service area where this outage areas.
        /// </summary>
        public string ServiceArea
        {
            get => _serviceArea;
            set
            {
                if (string.Equals(_serviceArea, value, StringComparison.Ordinal))
                    return;
                _serviceArea = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Gets or sets the name of admin/depot.
        /// </summary>
        public string DepotName
        {
            get => _depotName;
            set
            {
                if (string.Equals(_depotName, value, StringComparison.Ordinal))
                    return;
                _depotName = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Gets or sets the contact number of admin/depot.
        /// </summary>
        public string DepotContactNumber
        {
            get => _depotContactNumber;
            set
            {
                if (string.Equals(_depotContactNumber, value, StringComparison.Ordinal))
                    return;
                _depotContactNumber = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Gets or sets whether the current user has subscribed for power outage notification updates.
        /// </summary>
        public bool HasSubscribed
        {
            get => _hasSubscribed;
            set
            {
                if (_hasSubscribed == value)
                    return;
                _hasSubscribed = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Gets whether the current outage is planned or not
        /// </summary>
        public bool IsPlanned => Type == "Planned";

        #endregion

        #region Events

        /// <summary>
        /// Occurs when a property value changes.
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged;

        #endregion

        #region Methods

        /// <summary>
        /// Case-sensitive mapping. Null or any text other than the two known types yields the
        /// fallback label instead of throwing.
        /// </summary>
        private string ConvertOutageTypeToDisplayName()
        {
            switch (Type)
            {
                case "Planned":
                    return "Planned outage";
                case "Unplanned":
                    return "Unplanned outage";
                default:
                    return "Unknown outage type";
            }
        }

        /// <summary>
        /// CallerMemberName fills in the calling property's name when none is given. Setters for
        /// computed properties pass their names explicitly.
        /// </summary>
        protected void OnPropertyChanged([CallerMemberName] string propertyName = null)
        {
            // With no subscribers the event is null and nothing is raised. Handlers run
            // synchronously on the setter's thread.
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        #endregion
    }
}
