/*
 * Checks rules shared across jobs: how missing parameters and bodies are answered, that an unknown
 * period or room gives no data, and that month tables are created on demand. It also checks how
 * month use spans two tables, how devices are sorted by name, that a null reading spreads into a
 * sum, and that month loops stop at the current month.
 */
using System;
using System.Linq;
using Newtonsoft.Json.Linq;
using Xunit;

namespace MelbeVel.Tests
{
    /// <summary>The rules the jobs rest on: parameters, periods, month tables, categories and nulls.</summary>
    public class RulesTests : Site
    {
        [Fact]
        public void AnEmptyOrMissingParameterAnswers201()
        {
            foreach (string path in new[] { "/api/GetRoomElectricity?date=日", "/api/GetChamberLoad?type=配电室1", "/api/GetEquipmentMonitoring?type=",
                "/api/GetCellRanking", "/api/GetElectricQuantity", "/api/GetPowerLoad", "/api/GetLightingLoad", "/api/GetAirConditioner",
                "/api/GetCarbonEmission", "/api/GetGeneralCatalogue", "/api/GetCarbonMeasure" })
            {
                var envelope = Get(path);
                Assert.True(201 == (int)envelope["code"], path);
                Assert.Equal("参数为空", (string)envelope["msg"]);
            }
            Assert.Equal("参数不能为空", (string)Get("/api/GetEnergyTrends")["msg"]);
            Assert.Equal("参数不能为空", (string)Get("/api/GetCarbonOffset")["msg"]);
            foreach (string path in new[] { "/api/GetRealtimeData", "/api/GetDistributionPower", "/api/GetEssentialInformation" })
            {
                // These jobs take their parameters from a JSON body, so here the empty value sits
                // in the body rather than in the query.
                Assert.Equal(201, (int)Get(path, new { name = "" })["code"]);
            }
            Assert.Equal(201, (int)Get("/api/GetCurrentVoltage", new { name = "柜1", type = "" })["code"]);
        }

        [Fact]
        public void AGetBodyJobWithoutBodyAnswers500()
        {
            foreach (string path in new[] { "/api/GetRealtimeData", "/api/GetDistributionPower", "/api/GetCurrentVoltage", "/api/GetEssentialInformation" })
            {
                // No body at all is a failure rather than an empty parameter: code 500, inside an
                // HTTP 200 response that Get checks.
                var envelope = Get(path);
                Assert.Equal(500, (int)envelope["code"]);
                Assert.StartsWith("失败，", (string)envelope["msg"]);
            }
        }

        [Fact]
        public void AnUnknownPeriodOrRoomGivesNoData()
        {
            Assert.Empty(Data("/api/GetWaterConsumption?date=周"));
            Assert.Empty(Data("/api/GetLightingLoad?date=周"));
            Assert.Empty(Data("/api/GetRoomElectricity?type=配电室1&date=周"));
            Assert.Empty(Data("/api/GetGeneralCatalogue?date=周"));
            // An unknown room is answered with code 0 and null data, so Get is used here, because
            // Data requires code 200.
            var room = Get("/api/GetCellRanking?type=配电室9");
            Assert.Equal(0, (int)room["code"]);
            Assert.Equal(JTokenType.Null, room["data"].Type);
        }

        [Fact]
        public void MissingMonthTablesAreCreated()
        {
            Assert.False(TableExists(Now));
            Data("/api/GetDeviceDetails");
            Assert.True(TableExists(Now));
            Assert.False(TableExists(Now.AddMonths(-5)));
            // The year view reaches back five months, six entries in all, and creates each missing
            // table on the way, but none older.
            Data("/api/GetRoomElectricity?type=配电室1&date=年");
            Assert.True(TableExists(Now.AddMonths(-5)));
            Assert.False(TableExists(Now.AddMonths(-6)));
        }

        [Fact]
        public void AMonthsUseIsTheDifferenceAcrossTwoMonthTables()
        {
            DateTime month = new DateTime(Now.Year, Now.Month, 1);
            Device(1, "柜1", "科技馆一楼");
            Reading(1, month, 50);
            Reading(1, month.AddMonths(-1), 20);
            // Last month's use is this month's first reading minus last month's first, taken from
            // two tables: 50 - 20 = 30.
            var data = Data("/api/GetRoomElectricity?type=配电室1&date=年");
            Assert.Equal(month.AddMonths(-1).ToString("MM月"), (string)data[1]["time"]);
            Assert.Equal(30m, (decimal)data[1]["EH"]);
        }

        [Fact]
        public void DevicesFallIntoCategoriesByName()
        {
            foreach (var (id, name) in new[] { (1, "照明1"), (2, "空调1"), (3, "扶梯1"), (4, "水泵1") })
            {
                Device(id, name);
                Reading(id, Today.AddDays(-1), 0);
                Reading(id, Hour, id * 1000);
            }
            // Each device's use since yesterday's midnight differs, from 1000 to 4000, so a device
            // sorted into the wrong category would change these values.
            var levels = Data("/api/GetCarbonFlux")[0]["list"][1]["list"];
            Assert.Equal(new[] { 1.141m, 0.570m, 1.711m, 2.281m }, levels.Select(x => (decimal)x["ThreeValue"]));
        }

        [Fact]
        public void ANullReadingMakesASumNull()
        {
            Device(1, "柜1");
            Device(2, "柜2");
            Reading(1, Hour, 1, p: 5);
            Reading(2, Hour, 1, p: null);
            Assert.Equal(JTokenType.Null, Data("/api/GetPowerLoad?date=日")[0]["P"].Type);
        }

        [Fact]
        public void MonthLoopsReachEveryMonthFromStartToNow()
        {
            DateTime january = new DateTime(Now.Year, 1, 1);
            Device(1, "柜1");
            Reading(1, january, 0, rating: 1);
            Reading(1, january.AddMonths(1), 10, rating: 2);
            Reading(1, Hour, 20, rating: 4);
            // OperatingPower is expected to add the ServiceRating of each month's reading up to
            // now, 1 + 2 + 4 = 7; in January the February reading still lies ahead and is left
            // out, giving 1 + 4 = 5.
            Assert.Equal(Now.Month == 1 ? 5m : 7m, (decimal)Data("/api/GetEnergyConsumption?type=年")[0]["OperatingPower"]);
            var trend = Data("/api/GetEnergyTrend?type=电");
            Assert.Equal(Now.Month, trend.Count());
            // There is one entry per month so far, January first: 10 - 0 = 10 up to the February
            // reading, or, in January, 20 - 0 = 20 up to the current one.
            Assert.Equal(Now.Month == 1 ? 20m : 10m, (decimal)trend[0]["Value"]);
        }
    }
}
