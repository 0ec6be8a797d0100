/*
 * Extends the Xamarin.Forms map with a street view that shows the user and does not jump back to
 * its last region on layout changes. It defines shared message-name constants and a HideCircles
 * flag that raises change notification. It also looks up an outage pin in a collection by its map
 * position.
 */
using System.Collections.ObjectModel;
using Xamarin.Forms;
using Xamarin.Forms.Maps;

namespace BralaVik.Components
{
    public class OutageMap : Map
    {
        public const string ResetMapMessage = "ResetMapMessage";
        public const string OutagePinClickedMessage = "OutagePinClickedMessage";
        public const string OutagePinUnClickedMessage = "OutagePinUnClickedMessage";
        public const string OutageShareMessage = "OutageShareMessage";
        public const double MapPaddingMultiplier = 1.2;

        private bool _hideCircles;


        public OutageMap()
        {
            MapType = MapType.Street;
            // With this off, a layout change does not move the map back to its last visible
            // region.
            MoveToLastRegionOnLayoutChange = false;
            IsShowingUser = true;
        }

        public bool HideCircles
        {
            get => _hideCircles;
            set
            {
                // Returning early on an equal value means bindings only hear about real changes.
                if (_hideCircles == value)
                    return;
                _hideCircles = value;
                OnPropertyChanged(nameof(HideCircles));
            }
        }

        /// <summary>
        /// Public field, so assigning a new collection raises no change notification; it may be
        /// null.
        /// </summary>
        public ObservableCollection<OutagePin> Outages;

        /// <summary>
        /// Linear scan over Outages for the first pin whose Position equals the argument exactly;
        /// returns null when Outages is null, empty or has no match.
        /// </summary>
        public OutagePin GetOutagePin(Position position)
        {
            OutagePin outage = null;
            if (Outages != null)
                foreach (var o in Outages)
                    if (o.Position == position)
                    {
                        outage = o;
                        break;
                    }

            return outage;
        }

        /// <summary>
        /// Same first-match search as the instance overload, but over a collection the caller
        /// passes in.
        /// </summary>
        public static OutagePin GetOutagePin(Position position, ObservableCollection<OutagePin> outages)
        {
            OutagePin outage = null;
            if (outages != null)
                foreach (var o in outages)
                    if (o.Position == position)
                    {
                        outage = o;
                        break;
                    }

            return outage;
        }
    }
}
