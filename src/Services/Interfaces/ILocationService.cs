using System.Collections.Generic;
using System.Threading.Tasks;

namespace BralaVik.Services.Interfaces
{
    /// <summary>
    /// Lists of regions, their cities and the cities' streets.
    /// </summary>
    public interface ILocationService
    {
        Task<List<string>> GetRegions();
        Task<List<string>> GetCities(string region);
        Task<List<string>> GetStreets(string region, string city);
    }
}
