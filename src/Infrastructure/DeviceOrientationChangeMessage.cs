/*
 * Message carrying a new device orientation, identified by the fixed id string that the static
 * MessageId property returns.
 */
namespace BralaVik.Infrastructure
{
    using DeviceOrientation = BralaVik.Infrastructure.DeviceOrientations;

    public class DeviceOrientationChangeMessage
    {
        public static string MessageId
        {
            get { return "DeviceOrientation.Forms.OrientationChangeMessage"; }
        }
        public DeviceOrientation Orientation { get; set; }
    }
}
