/*
 * Stands in for the location lookup with fixed data. Each of the three methods waits one second
 * and then returns a new hard-coded list, so callers see a network-like delay and get a fresh list
 * they may change.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using BralaVik.Services.Interfaces;

namespace BralaVik.Services.Mocks
{
    public class LocationServiceMock : ILocationService
    {
        public async Task<List<string>> GetRegions()
        {
            await Task.Delay(1000);
            return new List<string> {"Kimberly", "Pilbara", "Ascoyne / Mid West", "Goldfields / Esperance", "Derby"};
        }

        /// <summary>
        /// The region argument is not read, so every region yields the same cities.
        /// </summary>
        public async Task<List<string>> GetCities(string region)
        {
            await Task.Delay(1000);
            return new List<string>
            {
                "Broom",
                "Esperance",
                "Port Hedland",
                "Didyadanga",
                "Derby",
                "Norseman",
                "Hopetoun"
            };
        }

        /// <summary>
        /// Neither region nor city is read, so every pair yields the same streets.
        /// </summary>
        public async Task<List<string>> GetStreets(string region, string city)
        {
            await Task.Delay(1000);
            return new List<string>
            {
                "14A Mosman Street",
                "8/30 Paragooroon Crt",
                "13 Hoover Ave",
                "99a Belmont Street",
                "9/77 Karageegee Road",
                "159 Taberoomoo Street",
                "Pete's place"
            };
        }
    }
}
