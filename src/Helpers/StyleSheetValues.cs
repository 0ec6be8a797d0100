/*
 * Holds the app's shared style values: sizes, a margin, icon glyph strings, a brand palette, and
 * role-named colors that point into that palette. The role classes FunctionFontIcons and
 * FunctionColors copy values from FontIcons and BaseColors, so changing a base entry changes every
 * role built on it. FontFamily reads the icon font from the application resources each time it is
 * accessed. The FontIcons strings only draw as icons when shown in that font.
 */
using System.Linq;
using Xamarin.Forms;

namespace BralaVik.Helpers
{
    /// <summary>
    /// FontFamily casts the "IconFontAwesome" application resource to OnPlatform&lt;string&gt;. It
    /// returns the value of the first entry whose first listed platform equals
    /// Device.RuntimePlatform, or null when none matches. It is evaluated on each read, so
    /// Application.Current and that resource must exist before it is used.
    /// </summary>
    public static class StyleSheetValues
    {
        /// <summary>
        /// Default font size for icons
        /// </summary>
        public const double IconFontSize = 16;

        /// <summary>
        /// Default font size for icons
        /// </summary>
        public const double IconFontSizeLarge = 35;

        /// <summary>
        /// The width request of a button
        /// </summary>
        public const double ButtonWidthRequest = 174;

        /// <summary>
        /// Expression-bodied, so each read builds a new Thickness with 50 on all four sides.
        /// </summary>
        public static Thickness ButtonMargin => new Thickness(50, 50, 50, 50);

        /// <summary>
        /// Const values like this one are copied into the code that uses them at compile time, so a
        /// change reaches only code that is rebuilt.
        /// </summary>
        public const double EntryFieldHeight = 40;

        public const double MasterCardIconHeight = 30;

        /// <summary>
        /// The font name is currently set to use font awesome, this can be set specifically for
        /// each platform in the Xaml should this change
        /// </summary>
        public static string FontFamily => (string)((OnPlatform<string>)Application.Current.Resources["IconFontAwesome"]).Platforms
            .FirstOrDefault(p => p.Platform[0] == Device.RuntimePlatform)?.Value;

        /// <summary>
        /// Each entry is one escaped character whose glyph comes from the icon font, so the value
        /// means something only in that font; another font would need another set of escapes. All
        /// fields are static readonly and can't be reassigned.
        /// </summary>
        public static class FontIcons
        {
            //https://fontawesome.com/icons?d=gallery&s=solid
            /// <summary>
            /// Icon for left arrow
            /// </summary>
            public static readonly string ArrowCircleLeft = "\uF0A8";

            /// <summary>
            /// Icon for right arrow
            /// </summary>
            public static readonly string ArrowCircleRight = "\uF0A9";

            /// <summary>
            /// Icon for trash, Value specific for font awesome
            /// </summary>
            public static readonly string Bin = "\uF2ED";

            /// <summary>
            /// Icon for solid dot
            /// </summary>
            public static readonly string Bullet = "\uF111";

            /// <summary>
            /// Icon for a simple check mark
            /// </summary>
            public static readonly string Check = "\uF00C";

            /// <summary>
            /// Icon for left arrow
            /// </summary>
            public static readonly string ChevronLeft = "\uF053";

            /// <summary>
            /// Icon for right arrow
            /// </summary>
            public static readonly string ChevronRight = "\uF054";

            /// <summary>
            /// Icon for a circle with chevron Up
            /// </summary>
            public static readonly string ChevronCircleUp = "\uF139";

            public static readonly string ChevronCircleDown = "\uF13A";

            /// <summary>
            /// Icon for line graph 
            /// </summary>
            public static readonly string Chart = "\uF1FE";

            /// <summary>
            /// Icon for charging station 
            /// </summary>
            public static readonly string ChargingStation = "\uF5E7";

            /// <summary>
            /// Icon for invoice
            /// </summary>
            public static readonly string Claims = "\uF571";

            /// <summary>
            /// Icon for clock
            /// </summary>
            public static readonly string Clock = "\uF017";

            /// <summary>
            /// Also used as CriticalLoad in FunctionFontIcons.
            /// </summary>
            public static readonly string File = "\uF15C";

            /// <summary>
            /// Icon for pencil
            /// </summary>
            public static readonly string Edit = "\uF044";

            public static readonly string Envelope = "\uF0E0";

            /// <summary>
            /// Also used as ReportingFault in FunctionFontIcons.
            /// </summary>
            public static readonly string Exclamation = "\uF12A";

            public static readonly string Filter = "\uF0B0";

            /// <summary>
            /// Also used as Storms in FunctionFontIcons.
            /// </summary>
            public static readonly string Flash = "\uF0E7";

            public static readonly string HandPointDown = "\uF0A7";

            public static readonly string HandPointUp = "\uF0A6";

            public static readonly string HandPointLeft = "\uF0A5";

            public static readonly string HandPointRight = "\uF0A4";

            public static readonly string HappyFace = "\uF118";

            public static readonly string Help = "\uF059";

            public static readonly string Home = "\uF015";

            public static readonly string Idea = "\uF0EB";

            public static readonly string Info = "\uF05A";

            /// <summary>
            /// Also used as LifeSupport in FunctionFontIcons.
            /// </summary>
            public static readonly string HearLine = "\uF478";

            public static readonly string More = "\uF141";

            public static readonly string Money = "\uF155";

            public static readonly string NavigationBackArrow = "\uF060";

            public static readonly string Notification = "\uF0F3";
            public static readonly string MuteNotification = "\uF1F6";

            /// <summary>
            /// Also used as Outages in FunctionFontIcons.
            /// </summary>
            public static readonly string TriangleFilledExclamation = "\uF071";

            public static readonly string Pay = "\uF09D";

            public static readonly string Person = "\uF007";

            public static readonly string Plus = "\uF067";

            /// <summary>
            /// Also used as PlannedOutages in FunctionFontIcons.
            /// </summary>
            public static readonly string RoundFilledExclamation = "\uF06A";

            public static readonly string Save = "\uF0C7";

            public static readonly string Settings = "\uF013";

            public static readonly string Share = "\uF14D";

            public static readonly string Swap = "\uF362";

            public static readonly string SadFace = "\uF119";

            public static readonly string TriangleUp = "\uF0D8";

            public static readonly string TriangleDown = "\uF0D7";

            public static readonly string TriangleLeft = "\uF0D9";

            public static readonly string TriangleRight = "\uF0DA";
        }

        /// <summary>
        /// Maps app features to icons by copying a FontIcons string when this class is initialized.
        /// Both sides are static readonly, so each alias always equals its source. A feature can be
        /// given another icon here without touching FontIcons.
        /// </summary>
        public static class FunctionFontIcons
        {
            public static readonly string PlannedOutages = StyleSheetValues.FontIcons.RoundFilledExclamation;
            public static readonly string ReportingFault = StyleSheetValues.FontIcons.Exclamation;
            public static readonly string Storms = StyleSheetValues.FontIcons.Flash;
            public static readonly string Outages = StyleSheetValues.FontIcons.TriangleFilledExclamation;
            public static readonly string Generator = StyleSheetValues.FontIcons.ChargingStation;
            public static readonly string CriticalLoad = StyleSheetValues.FontIcons.File;
            public static readonly string LifeSupport = StyleSheetValues.FontIcons.HearLine;
        }

        /// <summary>
        /// These fields are public static and not readonly, so any code can reassign them. Each is
        /// parsed once from a "#RRGGBB" hex string when the class is first used.
        /// </summary>
        public static class BaseColors
        {
            public static Color BrandColorBlue = Color.FromHex("#053057");
            public static Color BrandColorOrange = Color.FromHex("#DF771C");
            public static Color BrandColorDarkCyan = Color.FromHex("#199CA7");
            public static Color BrandColorLightOrange = Color.FromHex("#EAD8C8");
            public static Color BrandColorLightCyan = Color.FromHex("#B8DBE0");
            public static Color BrandColorGrey80 = Color.FromHex("#DAE0E6");
            public static Color BrandColorGrey50 = Color.FromHex("#EDF0F3");
            public static Color BrandColorGrey100 = Color.FromHex("#BFCAD4");
            public static Color BrandColorRed = Color.FromHex("#F81717");
            public static Color BrandColorWhite = Color.FromHex("#FFFFFF");
            public static Color BrandColorBlack = Color.FromHex("#000000");

            public static Color LightPastelGreen = Color.FromHex("#4EB08E");
            public static Color DarkPastelGreen = Color.FromHex("#265246");
            public static Color LightPastelBlue = Color.FromHex("#4168BB");
            public static Color DarkPastelBlue = Color.FromHex("#283755");
            public static Color LightPastelRed = Color.FromHex("#DB4E58");
            public static Color DarkPastelRed = Color.FromHex("#612C31");
            public static Color Maroon = Color.FromHex("#A51140");
            public static Color Mustard = Color.FromHex("#AC9600");
            public static Color Lila = Color.FromHex("#6E267B");

        }

        /// <summary>
        /// Color is a struct, so each field copies its BaseColors value when FunctionColors is
        /// initialized; reassigning a BaseColors field after that leaves these copies unchanged.
        /// </summary>
        public static class FunctionColors
        {
            /// <summary>
            /// LightPastelRed backs Alert, AlertFrame, OutageColorCyclonesAndStorms,
            /// TrafficExceededColor and Exceeded, while Error uses BrandColorRed.
            /// </summary>
            public static Color Alert = BaseColors.LightPastelRed;

            public static Color Error = BaseColors.BrandColorRed;

            public static Color Hyperlink = BaseColors.BrandColorDarkCyan;

            public static Color Text = BaseColors.BrandColorBlue;

            public static Color ClickColor = BaseColors.BrandColorDarkCyan;

            /// <summary>
            /// The color of a selected frame
            /// </summary>
            public static Color SelectedFrame = BaseColors.LightPastelGreen;
            public static Color NotificationUnread = BaseColors.BrandColorGrey100;

            /// <summary>
            /// The six usage category colors, from heating and cooling down to lighting, each take
            /// a different base color.
            /// </summary>
            public static Color HeatingAndCoolingColor = BaseColors.BrandColorOrange;

            public static Color HotWaterColor = BaseColors.Maroon;

            public static Color AppliancesColor = BaseColors.BrandColorBlue;

            /// <summary>
            /// LightPastelGreen backs seven roles here: SelectedFrame, RefrigerationColor,
            /// TickColor, RegularFrame, TrafficOnTrackColor, LowerPlanLine and RebsGraph. Editing
            /// it in BaseColors changes all of them.
            /// </summary>
            public static Color RefrigerationColor = BaseColors.LightPastelGreen;

            public static Color CookingColor = BaseColors.Mustard;

            public static Color LightingColor = BaseColors.Lila;

            public static Color TickColor = BaseColors.LightPastelGreen;

            /// <summary>
            /// The eight outage colors each take a different base color, from DarkPastelGreen
            /// through Lila.
            /// </summary>
            public static Color OutageColorPowerOutages = BaseColors.DarkPastelGreen;

            public static Color OutageColorPlannedOutages = BaseColors.LightPastelBlue;

            public static Color OutageColorReportingAFault = BaseColors.DarkPastelBlue;

            public static Color OutageColorCyclonesAndStorms = BaseColors.LightPastelRed;

            public static Color OutageColorGenerators = BaseColors.DarkPastelRed;

            public static Color OutageColorLifeSupport = BaseColors.Maroon;

            public static Color OutageColorCriticalLoad = BaseColors.Mustard;

            public static Color OutageColorClaims = BaseColors.Lila;

            /// <summary>
            /// The color of a frame with no items selected
            /// </summary>
            public static Color RegularFrame = BaseColors.LightPastelGreen;

            /// <summary>
            /// The color of a selected frame that is of the alerted type (E.g a usage below the target plan) 
            /// </summary>
            public static Color AlertFrame = BaseColors.LightPastelRed;

            /// <summary>
            /// The color of code that darkens all others. (E.g loading spinner) 
            /// </summary>
            public static Color FrameShade = BaseColors.BrandColorBlack;

            /// <summary>
            /// Each traffic state has a light and a dark shade from the same pastel pair: green for
            /// on track, blue for no limit and red for exceeded.
            /// </summary>
            public static Color TrafficOnTrackColor = BaseColors.LightPastelGreen;
            public static Color TrafficOnTrackDarkColor = BaseColors.DarkPastelGreen;
            public static Color TrafficNoLimitColor = BaseColors.LightPastelBlue;
            public static Color TrafficNoLimitDarkColor = BaseColors.DarkPastelBlue;
            public static Color TrafficExceededColor = BaseColors.LightPastelRed;
            public static Color TrafficExceededDarkColor = BaseColors.DarkPastelRed;

            public static Color CurrentPlanLine = BaseColors.BrandColorBlue;
            public static Color LowerPlanLine = BaseColors.LightPastelGreen;

            /// <summary>
            /// Primary and secondary tabs share the same background colors and differ only in font
            /// colors.
            /// </summary>
            public static Color PrimaryTabBackground = BaseColors.BrandColorBlue;
            public static Color PrimarySelectedTabBackground = BaseColors.BrandColorLightCyan;
            public static Color PrimaryTabFontColor = BaseColors.BrandColorWhite;
            public static Color PrimarySelectedTabFontColor = BaseColors.BrandColorBlue;

            public static Color SecondaryTabBackground = BaseColors.BrandColorBlue;
            public static Color SecondarySelectedTabBackground = BaseColors.BrandColorLightCyan;
            public static Color SecondaryTabFontColor = BaseColors.BrandColorGrey100;
            public static Color SecondarySelectedTabFontColor = BaseColors.BrandColorWhite;

            /// <summary>
            /// LastYearUsageGraph shares Maroon with HotWaterColor and OutageColorLifeSupport.
            /// </summary>
            public static Color UsageGraph = BaseColors.BrandColorOrange;
            public static Color LastYearUsageGraph = BaseColors.Maroon;
            public static Color DebsGraph = BaseColors.DarkPastelGreen;
            public static Color RebsGraph = BaseColors.LightPastelGreen;
            public static Color ChartGridLines = BaseColors.BrandColorGrey100;
            public static Color Shading = BaseColors.BrandColorGrey80;

            public static Color Exceeded = BaseColors.LightPastelRed;
        }

        /// <summary>
        /// Sizes run from FontSize1, the largest at 45, down to FontSize6 at 10; FontSize3 has the
        /// same value as IconFontSize, 16.
        /// </summary>
        public static class FontSizes
        {
            public const double FontSize1 = 45;
            public const double FontSize2 = 25;
            public const double FontSize3 = 16;
            public const double FontSize4 = 14;
            public const double FontSize5 = 12;
            public const double FontSize6 = 10;
        }
    }
}
