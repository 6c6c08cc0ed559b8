/*
 * Devices on named floors are seeded with power values, and each sum is expected to hold only the
 * matching kind of device, lighting or air conditioning.
 */
using System.Linq;
using Xunit;

namespace MelbeVel.Tests
{
    /// <summary>Lighting and air conditioning.</summary>
    public class LightingTests : Site
    {
        [Fact]
        public void BuildingLightingGivesEachBuilding()
        {
            Device(1, "照明1", "科技馆一楼");
            Device(2, "照明2", "科技馆二楼");
            Device(3, "空调1", "科技馆一楼");
            Device(4, "照明3", "图书馆一楼");
            Reading(1, Hour, 1, p: 3);
            Reading(2, Hour, 1, p: 4);
            Reading(3, Hour, 1, p: 30);
            Reading(4, Hour, 1, p: 5);
            var data = Data("/api/GetBuildingLighting");
            // Floors are summed per building by name prefix, so 科技馆 lighting gives 3 + 4 = 7 while
            // its air conditioner is left out. 少年宫 is listed though it has no devices, and gets
            // null.
            Assert.Equal(new[] { "科技馆", "少年宫", "图书馆" }, data.Select(x => (string)x["BuildingName"]));
            Assert.Equal(new decimal?[] { 7m, null, 5m }, data.Select(x => (decimal?)x["BuildingValue"]));
        }

        [Fact]
        public void LightingLoadSumsLightingPower()
        {
            Device(1, "照明1");
            Device(2, "空调1");
            Reading(1, Hour, 1, p: 3);
            Reading(2, Hour, 1, p: 30);
            Reading(1, LastMonth.AddDays(3), 1, p: 6);
            var data = Data("/api/GetLightingLoad?date=日");
            // There are six hourly rows, with the current hour first.
            Assert.Equal(6, data.Count());
            Assert.Equal(3m, (decimal)data[0]["P"]);
            // Last month's row of the year view holds the 6 seeded there.
            Assert.Equal(6m, (decimal)Data("/api/GetLightingLoad?date=年")[1]["P"]);
        }

        [Fact]
        public void IlluminationLoadComparesWithTheSameHourYesterday()
        {
            Device(1, "照明1");
            Reading(1, Hour, 1, p: 9);
            Reading(1, Hour.AddDays(-1), 1, p: 4);
            Reading(1, Today.AddMonths(-1).AddHours(12), 1, p: 20);
            // By hour, today's 9 against 4 at the same hour yesterday rises. The 月 view compares
            // today's 9 with the 20 seeded a month ago, and falls.
            var data = Data("/api/GetIlluminationLoad?date=日")[0];
            Assert.Equal(9m, (decimal)data["ToDay"]);
            Assert.Equal(4m, (decimal)data["YearDay"]);
            Assert.Equal("上升", (string)data["Tendency"]);
            var day = Data("/api/GetIlluminationLoad?date=月")[0];
            Assert.Equal(9m, (decimal)day["ToDay"]);
            Assert.Equal(20m, (decimal)day["YearDay"]);
            Assert.Equal("下降", (string)day["Tendency"]);
        }

        [Fact]
        public void LightingStrategyMapsStates()
        {
            Exec("insert into lighting_strategy (StrategyName, StrategyState) values ('A', '正常'), ('B', '异常')");
            var data = Data("/api/GetLightingStrategy");
            Assert.Equal(new[] { "A", "B" }, data.Select(x => (string)x["StrategyName"]));
            // 正常 maps to 1 and 异常 to 0.
            Assert.Equal(new[] { 1, 0 }, data.Select(x => (int)x["StrategyState"]));
        }

        [Fact]
        public void LightingMonitoringIsFixed()
        {
            var data = Data("/api/GetLightingMonitoring")[0];
            Assert.Equal(22, (int)data["DeviceNumber"]);
            Assert.Equal(22, (int)data["LightNumber"]);
            Assert.Equal(0, (int)data["OffNumber"]);
        }

        [Fact]
        public void AirConditionerSumsAirConditioningPower()
        {
            Device(1, "空调1");
            Device(2, "照明1");
            Reading(1, Hour, 1, p: 12);
            Reading(2, Hour, 1, p: 30);
            Reading(1, LastMonth.AddDays(3), 1, p: 6);
            var data = Data("/api/GetAirConditioner?date=日");
            // Only the air conditioner's 12 counts; lighting's 30 is left out.
            Assert.Equal(12m, (decimal)data[0]["P"]);
            Assert.Equal(6m, (decimal)Data("/api/GetAirConditioner?date=年")[1]["P"]);
        }
    }
}
