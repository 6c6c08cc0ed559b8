/*
 * Each test seeds devices with cumulative EH readings or power values through Site, then compares
 * an endpoint's rows with differences or sums traced from them. Use endpoints subtract a baseline
 * reading from a later one, while load endpoints add the P values that fall in each hour, day or
 * month.
 */
using System.Linq;
using Xunit;

namespace MelbeVel.Tests
{
    /// <summary>Electricity use: cumulative EH differences and summed power.</summary>
    public class ElectricityTests : Site
    {
        /// <summary>
        /// Only devices on this floor count for the heat pump endpoints, as
        /// EnergyTrendsCountsOnlyTheHeatPumpFloor shows.
        /// </summary>
        const string Heat = "科技馆负一层地源热泵";

        [Fact]
        public void DailyElectricityComparesTodayWithYesterday()
        {
            Device(1, "主机控制柜", Heat);
            // At one EH per hour, today's use is Now.Hour and yesterday's is a full 24.
            Meter(1, 1, Today.AddDays(-1), Today, Hour);
            var data = Data("/api/GetDailyElectricity")[0];
            Assert.Equal((decimal)Now.Hour, (decimal)data["CurrentDate"]);
            Assert.Equal(24m, (decimal)data["YesterDay"]);
        }

        [Fact]
        public void ElectricEquipmentRanksEveryDevice()
        {
            Device(1, "柜A");
            Device(2, "柜B");
            Reading(1, Today.AddDays(-1), 100);
            Reading(1, Hour, 130);
            Reading(2, Today.AddDays(-1), 10);
            Reading(2, Hour, 60);
            // 柜C has no readings yet is still listed, last, with a null value. The others are
            // ranked by use, 60 − 10 = 50 ahead of 130 − 100 = 30.
            Device(3, "柜C");
            var data = Data("/api/GetElectricEquipment");
            Assert.Equal(new[] { "柜B", "柜A", "柜C" }, data.Select(x => (string)x["ElectricaName"]));
            Assert.Equal(new decimal?[] { 50m, 30m, null }, data.Select(x => (decimal?)x["ElectricaValue"]));
        }

        [Fact]
        public void ElectricalRankingGroupsByName()
        {
            Device(1, "空调1");
            Device(2, "照明1");
            Device(3, "货梯1");
            foreach (int id in new[] { 1, 2, 3 }) Reading(id, Today.AddDays(-1), 0);
            Reading(1, Hour, 10);
            Reading(2, Hour, 30);
            Reading(3, Hour, 20);
            var data = Data("/api/GetElectricalRanking");
            // Devices are grouped into systems by name, with 货梯1 counting as an elevator, and the
            // systems are ranked by summed use.
            Assert.Equal(new[] { "照明系统", "电梯系统", "空调系统" }, data.Select(x => (string)x["ElectricaName"]));
            Assert.Equal(new[] { 30m, 20m, 10m }, data.Select(x => (decimal)x["ElectricaValue"]));
        }

        [Fact]
        public void ElectricalConditionComparesDayMonthAndYear()
        {
            Device(1, "主机控制柜", Heat);
            Reading(1, Today.AddDays(-2), 40);
            Reading(1, Today.AddDays(-1), 70);
            Reading(1, Hour, 100);
            Reading(1, new System.DateTime(Today.AddDays(-1).Year, Today.AddDays(-1).Month, 1), 10);
            Reading(1, new System.DateTime(Now.Year, Now.Month, 1).AddMonths(-1).AddDays(-1), 4);
            Reading(1, new System.DateTime(Now.Year - 1, 12, 31), 2);
            Reading(1, new System.DateTime(Now.Year - 2, 12, 31), 1);
            // Today is 100 − 70 = 30 and yesterday 70 − 40 = 30, a ratio of 30 / 30 × 100 = 100.
            // This month is 100 − 10 = 90 and last month 10 − 4 = 6, so 90 / 6 × 100 = 1500. This
            // year is 100 − 2 = 98 and last year 2 − 1 = 1, so 98 / 1 × 100 = 9800.
            var data = Data("/api/GetElectricalCondition")[0];
            Assert.Equal(30m, (decimal)data["ToDay"]);
            Assert.Equal(30m, (decimal)data["YearDay"]);
            Assert.Equal(100m, (decimal)data["DayDency"]);
            Assert.Equal(90m, (decimal)data["ThisMonth"]);
            Assert.Equal(6m, (decimal)data["LastMonth"]);
            Assert.Equal(1500m, (decimal)data["MonthDency"]);
            Assert.Equal(98m, (decimal)data["ThisYear"]);
            Assert.Equal(1m, (decimal)data["LastYear"]);
            Assert.Equal(9800m, (decimal)data["YearDency"]);
        }

        [Fact]
        public void ElectricQuantityGivesHourlyUse()
        {
            Device(1, "柜1");
            Device(2, "柜2");
            Reading(1, Hour.AddHours(-1), 10);
            Reading(1, Hour, 25);
            Reading(2, Hour.AddHours(-1), 1);
            Reading(2, Hour, 2);
            // There are six hourly rows, newest first, and the current hour adds 25 − 10 and 2 − 1
            // across both devices to give 16.
            var data = Data("/api/GetElectricQuantity?date=日");
            Assert.Equal(6, data.Count());
            Assert.Equal(Hour.ToString("HH:00"), (string)data[0]["time"]);
            Assert.Equal(16m, (decimal)data[0]["EH"]);
        }

        [Fact]
        public void ElectricQuantityGivesEachDaysAndMonthsUse()
        {
            Device(1, "柜1");
            Meter(1, 1, LastMonth, MonthStart, Today.AddDays(-1), Today, Hour);
            var days = Data("/api/GetElectricQuantity?date=月");
            Assert.Equal(Today.AddDays(-1).ToString("dd号"), (string)days[1]["time"]);
            Assert.Equal(new[] { (decimal)Now.Hour, 24m }, days.Take(2).Select(x => (decimal)x["EH"]));
            var months = Data("/api/GetElectricQuantity?date=年");
            Assert.Equal(LastMonth.ToString("MM月"), (string)months[1]["time"]);
            // This month's row runs from MonthStart to now and last month's from LastMonth to
            // MonthStart, at one EH per hour.
            Assert.Equal(new[] { Hours(MonthStart, Hour), Hours(LastMonth, MonthStart) }, months.Take(2).Select(x => (decimal)x["EH"]));
        }

        [Fact]
        public void EnergyTrendsGivesEachDaysAndMonthsUse()
        {
            Device(1, "主机控制柜", Heat);
            Meter(1, 1, LastMonth, MonthStart, Today.AddDays(-1), Today, Hour);
            // These match the ElectricQuantity figures only because the one device sits on the
            // heat pump floor.
            var days = Data("/api/GetEnergyTrends?date=月");
            Assert.Equal(Today.AddDays(-1).ToString("dd号"), (string)days[1]["time"]);
            Assert.Equal(new[] { (decimal)Now.Hour, 24m }, days.Take(2).Select(x => (decimal)x["EH"]));
            var months = Data("/api/GetEnergyTrends?date=年");
            Assert.Equal(LastMonth.ToString("MM月"), (string)months[1]["time"]);
            Assert.Equal(new[] { Hours(MonthStart, Hour), Hours(LastMonth, MonthStart) }, months.Take(2).Select(x => (decimal)x["EH"]));
        }

        [Fact]
        public void EnergyTrendsCountsOnlyTheHeatPumpFloor()
        {
            Device(1, "主机控制柜", Heat);
            Device(2, "柜2");
            Reading(1, Hour.AddHours(-1), 10);
            Reading(1, Hour, 25);
            Reading(2, Hour.AddHours(-1), 0);
            Reading(2, Hour, 100);
            var data = Data("/api/GetEnergyTrends?date=日");
            // Only 25 − 10 from the heat pump device counts; 柜2's 100 on another floor is left
            // out.
            Assert.Equal(15m, (decimal)data[0]["EH"]);
        }

        [Fact]
        public void PowerLoadSumsTheHoursPower()
        {
            Device(1, "柜1");
            Device(2, "柜2");
            Reading(1, Hour, 1, p: 5);
            Reading(2, Hour, 1, p: 6);
            Reading(2, Hour.AddHours(-1), 1, p: 100);
            Reading(1, Today.AddDays(-2).AddHours(12), 1, p: 1000);
            Reading(2, LastMonth.AddDays(3), 1, p: 7);
            var data = Data("/api/GetPowerLoad?date=日");
            // The hour's load adds 5 and 6, while the 100 an hour earlier and the older values
            // fall outside it.
            Assert.Equal(11m, (decimal)data[0]["P"]);
            var days = Data("/api/GetPowerLoad?date=月");
            Assert.Equal(Today.AddDays(-2).ToString("dd号"), (string)days[2]["time"]);
            // The previous hour's 100 counts toward today's row as SinceMidnight gives it. The
            // 1000 from two days ago fills its own row alone.
            Assert.Equal(11 + SinceMidnight(100), (decimal)days[0]["P"]);
            Assert.Equal(1000m, (decimal)days[2]["P"]);
            var months = Data("/api/GetPowerLoad?date=年");
            // There are six month rows, newest first.
            Assert.Equal(Enumerable.Range(0, 6).Select(i => Now.AddMonths(-i).ToString("MM月")), months.Select(x => (string)x["time"]));
            Assert.Equal(11 + ThisMonth(Hour.AddHours(-1), 100) + ThisMonth(Today.AddDays(-2), 1000), (decimal)months[0]["P"]);
            // Each of 100 and 1000 lands in this month or last month depending on the date.
            // ThisMonth splits them between the two rows, which together always hold all of both,
            // plus 11 now and 7 last month.
            Assert.Equal(7 + 100 - ThisMonth(Hour.AddHours(-1), 100) + 1000 - ThisMonth(Today.AddDays(-2), 1000), (decimal)months[1]["P"]);
        }
    }
}
