/*
 * Shared fixed strings; NotSetYet fills the delivery fields of accounts that have no delivery
 * channel.
 */
namespace BralaVik
{
    public class Constants
    {
        public const string NotSetYet = "not set yet";
        public const string NoLocationDefined = "No location defined";
    }
}
