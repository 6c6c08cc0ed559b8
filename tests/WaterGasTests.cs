/*
 * Checks the water, gas and weather jobs: water use is the rise between seeded readings, while gas
 * and weather are compared with fixed values.
 */
using System.Linq;
using Xunit;

namespace MelbeVel.Tests
{
    public class WaterGasTests : Site
    {
        [Fact]
        public void WaterConsumptionGivesHourlyUse()
        {
            // The reading rises from 100 to 112 over the last hour, so the first of the six hourly
            // entries is 12.
            Water(Hour.AddHours(-1), 100);
            Water(Hour, 112);
            var data = Data("/api/GetWaterConsumption?date=日");
            Assert.Equal(6, data.Count());
            Assert.Equal(12m, (decimal)data[0]["WaterValue"]);
        }

        [Fact]
        public void GasConsumptionIsFixedPerPeriod()
        {
            // No gas rows are seeded after the constructor empties gas_data.
            Assert.All(Data("/api/GetGasConsumption?date=日"), x => Assert.Equal(0.493m, (decimal)x["GasValue"]));
            Assert.Equal(11m, (decimal)Data("/api/GetGasConsumption?date=月")[0]["GasValue"]);
            Assert.Equal(366m, (decimal)Data("/api/GetGasConsumption?date=年")[0]["GasValue"]);
        }

        [Fact]
        public void MeteorologicalStationIsFixed()
        {
            var data = Data("/api/GetMeteorologicalStation");
            Assert.Equal(6, data.Count());
            Assert.Equal("室外噪音", (string)data[0]["WeatherName"]);
            Assert.Equal("风力2级", (string)data[2]["WeatherValue"]);
        }
    }
}
