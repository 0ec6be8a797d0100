/*
 * Screen orientations; Undefined, the first member, is the enum's default value.
 */
namespace BralaVik.Infrastructure
{
    public enum DeviceOrientations
    {
        Undefined,
        Landscape,
        Portrait
    }
}
