/*
 * Returns the JavaScript stored in configuration under the key given at construction, looking it
 * up again on every call.
 */
using BralaVik.Helpers;

namespace BralaVik.Models
{
    public class ConfigJavascriptProvider : IJavascriptProvider
    {
        private string _jsName;
        public ConfigJavascriptProvider(string jsName)
        {
            _jsName = jsName;           
        }

        public string GetJavascript()
        {
            return ConfigInfo.LookupHelpMessage(_jsName);
        }
    }
}
