/*
 * Shortens an address by cutting it at its last comma, so "A, B, C" becomes "A, B". Null or empty
 * input, no comma, or a comma at index 0 all give an empty string.
 */
using System;

namespace BralaVik.Helpers
{
    public static class NameConverter
    {
        //Converts the long format address to short format.
        public static string ShortAddress(string longAddress)
        {
            string shortAddress = "";
            if (!string.IsNullOrEmpty(longAddress))
            {
                int commaLocation = longAddress.LastIndexOf(',');
                if (commaLocation > 0)
                {
                    shortAddress = longAddress.Substring(0, commaLocation);
                }
            }
            return shortAddress;
        }
    }
}
