using Xunit;

namespace BralaVik.Tests
{
    /// <summary>
    /// Outages: the list and its filter, an outage's detail and the map, fault reports, tips and
    /// the emergency page.
    /// </summary>
    public class OutagesTests : AppTests
    {
        [Fact]
        public void Outages_ListsTheServersOutages()
        {
            using var main = TestPhone.Main();
            Tab("Outages");
            var outages = Screen();
            Assert.True(outages.Contains("Greenfield"), outages);
            Assert.Contains("Planned", outages);
        }
    }
}
