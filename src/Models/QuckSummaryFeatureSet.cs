/*
 * String identifiers for quick summary feature sets; as constants, their values are compiled into
 * every place that uses them.
 */
namespace BralaVik.Models
{
    public class QuckSummaryFeatureSet
    {
        public const string PPM = "PPM";
        public const string MA_GEN = "MA_GEN";
        public const string MA_NB = "MA_NB";
        public const string MP_GEN = "MP_GEN";
        public const string MP_NB = "MP_NB";
        public const string LOGIN_ONLY = "LOGIN_ONLY";
        public const string LOGOUT_ONLY = "LOGOUT_ONLY";
    }
}
