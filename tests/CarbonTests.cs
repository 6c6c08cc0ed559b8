/*
 * Each test seeds devices and cumulative EH readings through the Site base class, queries one
 * carbon endpoint and checks fields of its data against figures traced from those readings. A date
 * of 日, 月 or 年 selects hourly, daily or monthly rows, newest first. Several endpoints are expected
 * to return fixed figures whatever is seeded.
 */
using Newtonsoft.Json.Linq;
using System;
using System.Linq;
using Xunit;

namespace MelbeVel.Tests
{
    /// <summary>Carbon: kWh = EH / 1000, carbon = kWh × 0.5703.</summary>
    public class CarbonTests : Site
    {
        [Fact]
        public void CarbonEmissionSplitsTheHeatPumpCircuits()
        {
            // Device 1 uses 1000 EH in the last hour, which is 1 kWh or 0.5703, expected under
            // PrimaryCirculation. Device 2 uses twice that, 1.1406, under CollateralCirculation.
            // With no 主机控制柜 device, TerrestrialSource stays 0.
            Device(1, "B1一次循环泵", "科技馆负一层地源热泵");
            Device(2, "地源侧循环泵", "科技馆负一层地源热泵");
            Reading(1, Hour.AddHours(-1), 0);
            Reading(1, Hour, 1000);
            Reading(2, Hour.AddHours(-1), 0);
            Reading(2, Hour, 2000);
            var data = Data("/api/GetCarbonEmission?date=日")[0];
            Assert.Equal(0.5703m, (decimal)data["PrimaryCirculation"]);
            Assert.Equal(1.1406m, (decimal)data["CollateralCirculation"]);
            Assert.Equal(0m, (decimal)data["TerrestrialSource"]);
        }

        [Fact]
        public void CarbonEmissionGivesEachDaysAndMonthsCarbon()
        {
            Device(1, "主机控制柜", "科技馆负一层地源热泵");
            // The expectations read Meter as adding 1000 EH, so 1 kWh, per hour between the given
            // times. Today's row then holds Now.Hour hours of carbon, yesterday's a full 24, and
            // last month's the hours from LastMonth to MonthStart.
            Meter(1, 1000, LastMonth, MonthStart, Today.AddDays(-1), Today, Hour);
            var days = Data("/api/GetCarbonEmission?date=月");
            Assert.Equal(Today.AddDays(-1).ToString("dd号"), (string)days[1]["time"]);
            Assert.Equal(new[] { Now.Hour * 0.5703m, 24 * 0.5703m }, days.Take(2).Select(x => (decimal)x["TerrestrialSource"]));
            var months = Data("/api/GetCarbonEmission?date=年");
            Assert.Equal(Hours(LastMonth, MonthStart) * 0.5703m, (decimal)months[1]["TerrestrialSource"]);
        }

        [Fact]
        public void CarbonFluxBreaksTheTotalDownByCategory()
        {
            // Electricity since yesterday midnight is 3000 EH, and 3 × 0.5703 = 1.7109, rounded to
            // 1.711. Gas is expected at 0.493 with no gas readings seeded, and the aggregate adds
            // the two.
            Device(1, "照明1");
            Device(2, "空调1");
            Reading(1, Today.AddDays(-1), 0);
            Reading(1, Hour, 2000);
            Reading(2, Today.AddDays(-1), 0);
            Reading(2, Hour, 1000);
            var data = Data("/api/GetCarbonFlux")[0];
            Assert.Equal(1.711m + 0.493m, (decimal)data["AggregateValue"]);
            var gas = data["list"][0];
            Assert.Equal(0.493m, (decimal)gas["SecondValue"]);
            Assert.Equal(JTokenType.Null, gas["list"].Type);
            var electricity = data["list"][1];
            Assert.Equal(1.711m, (decimal)electricity["SecondValue"]);
            // The categories keep this order whatever their size: 1 kWh of air conditioning gives
            // 0.570 and 2 kWh of lighting gives 1.141, rounded to three places.
            Assert.Equal(new[] { "空调", "照明", "电梯", "其它" }, electricity["list"].Select(x => (string)x["ThreeName"]));
            Assert.Equal(new[] { 0.570m, 1.141m, 0m, 0m }, electricity["list"].Select(x => (decimal)x["ThreeValue"]));
        }

        [Fact]
        public void CarbonIntensityDividesByPeopleAndArea()
        {
            Device(1, "柜1");
            // A zero on the last day of the previous month makes this month's use 2,000,000 EH,
            // which is 2000 kWh or 1140.6 of carbon. CarbonPer is expected as 1140.6 / 100000 and
            // ArealCarbon as 1140.6 / 59000.
            Reading(1, new DateTime(Now.Year, Now.Month, 1).AddDays(-1), 0);
            Reading(1, Hour, 2000000);
            var data = Data("/api/GetCarbonIntensity");
            Assert.Equal(6, data.Count());
            Assert.Equal(Now.ToString("MM月"), (string)data[0]["time"]);
            Assert.Equal(0.011406m, (decimal)data[0]["CarbonPer"]);
            Assert.Equal(Math.Round(1140.6m / 59000, 10), Math.Round((decimal)data[0]["ArealCarbon"], 10));
        }

        [Fact]
        public void CarbonMeasureGivesDailyCarbon()
        {
            Device(1, "柜1");
            // At 1,000,000 EH per hour each hour is 1000 kWh, yet CarbonValue is expected as
            // 0.005703 per hour, a hundred-thousandth of 1000 × 0.5703.
            Meter(1, 1000000, LastMonth, MonthStart, Today.AddDays(-1), Today, Hour);
            var data = Data("/api/GetCarbonMeasure?date=月");
            Assert.Equal(Now.ToString("dd号"), (string)data[0]["time"]);
            Assert.Equal(new[] { Now.Hour * 0.005703m, 24 * 0.005703m }, data.Take(2).Select(x => (decimal)x["CarbonValue"]));
            var months = Data("/api/GetCarbonMeasure?date=年");
            Assert.Equal(LastMonth.ToString("MM月"), (string)months[1]["time"]);
            Assert.Equal(Hours(LastMonth, MonthStart) * 0.005703m, (decimal)months[1]["CarbonValue"]);
        }

        [Fact]
        public void CarbonOffsetIsZero()
        {
            Assert.Equal(0m, (decimal)Data("/api/GetCarbonOffset?date=年")[0]["CarbonOffse"]);
            Assert.Equal(0m, (decimal)Data("/api/GetCarbonOffset?date=月")[0]["CarbonOffse"]);
        }

        [Fact]
        public void CarbonReductionIsFixed()
        {
            var data = Data("/api/GetCarbonReduction")[0];
            Assert.Equal(742.81, (double)data["Aount"]);
            Assert.Equal(334.190219, (double)data["list"][0]["AirConditioner"]);
        }

        [Fact]
        public void GeneralCatalogueOfTheYearDividesTheDifference()
        {
            Device(1, "柜1");
            // The 年 baseline is the reading on 31 December of last year, so the year's use is 3000
            // − 1000 = 2000 EH, or 1.1406 shown as 1.141. TotalRelease adds a further 2.2812 that
            // no seeded reading supplies.
            Reading(1, new DateTime(Now.Year - 1, 12, 31), 1000);
            Reading(1, Hour, 3000);
            var data = Data("/api/GetGeneralCatalogue?date=年")[0];
            Assert.Equal(1.141m, (decimal)data["Electricity"]);
            Assert.Equal(1.141m + 2.2812m, (decimal)data["TotalRelease"]);
            Assert.Equal(742.81m, (decimal)data["CarbonReduction"]);
        }

        [Fact]
        public void GeneralCatalogueOfTheMonth()
        {
            Device(1, "柜1");
            Meter(1, 1000, LastMonth.AddDays(-1), MonthStart, Hour);
            var data = Data("/api/GetGeneralCatalogue?date=月")[0];
            // The month total starts at MonthStart, so the earlier seeded day does not count.
            // CarbonReduction is expected as one twelfth of the yearly 742.81.
            Assert.Equal(Math.Round(Hours(MonthStart, Hour) * 0.5703m, 3), (decimal)data["TotalRelease"]);
            Assert.Equal(Math.Round(742.81m / 12, 10), Math.Round((decimal)data["CarbonReduction"], 10));
        }
    }
}
