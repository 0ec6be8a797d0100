/*
 * Map pin that carries an Outage record and derives its image name, embedded image path and circle
 * colours from the outage's Type string. Setting Outage raises change notifications for those
 * derived properties as well as Outage itself. Bindings on them then refresh together.
 */
using System.ComponentModel;
using BralaVik.Helpers;
using BralaVik.Models;
using Xamarin.Forms;
using Xamarin.Forms.Maps;

namespace BralaVik.Components
{
    public class OutagePin : Pin, INotifyPropertyChanged
    {
        private Outage _outage;

        public Outage Outage
        {
            get => _outage;
            set
            {
                // Skips notification when the new outage equals the current one.
                if (Equals(_outage, value))
                    return;
                _outage = value;
                OnPropertyChanged(nameof(PinImageName));
                OnPropertyChanged(nameof(PinImagePath));
                OnPropertyChanged(nameof(StrokeColor));
                OnPropertyChanged(nameof(FillColor));
                OnPropertyChanged(nameof(Outage));
            }
        }

        /// <summary>
        /// Each derived property reads Outage.Type, so Outage must be set before any of them is
        /// read.
        /// </summary>
        public string PinImageName => GetPinImageName(Outage.Type);
        public string PinImagePath => GetPinImage(Outage.Type);
        public Color StrokeColor => GetColor(Outage.Type);
        public int StrokeWith => 6;
        /// <summary>
        /// Multiplies the stroke colour's alpha by 0.2, so an opaque stroke (alpha 1.0) gives a
        /// fill with alpha 0.2.
        /// </summary>
        public Color FillColor => StrokeColor.MultiplyAlpha(0.2);

        private static string GetPinImageName(string outageType)
        {
            // Match is exact and case-sensitive; any other Type, including null, gets the
            // unplanned name.
            if (outageType == "Planned") return "PlannedOutagePin";
            return "UnplannedOutagePin";
        }

        private static string GetPinImage(string outageType)
        {
            if (outageType == "Planned") return "BralaVik.Images.Outages.PlannedOutagePin.png";
            if (outageType == "Unplanned")
                return "BralaVik.Images.Outages.UnplannedOutagePin.png";
            // Types other than "Planned" and "Unplanned", including null, fall through to this
            // resource.
            return "BralaVik.Images.Outages.CurrentPosition.png";
        }

        private static Color GetColor(string outageType)
        {
            // Only "Planned" is blue; every other type, including null, is red.
            return outageType == "Planned"
                ? StyleSheetValues.BaseColors.LightPastelBlue
                : StyleSheetValues.BaseColors.LightPastelRed;
        }
    }
}
