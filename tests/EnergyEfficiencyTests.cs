/*
 * Each test seeds electricity, water and gas readings or table rows with Exec and compares the
 * returned data with values traced from them. Some endpoints answer from their own tables
 * (device_operation, electricity_price, planned_energy, electricity_quantity) and others from
 * cumulative readings. A few are expected to return fixed figures.
 */
using System;
using System.Linq;
using Xunit;

namespace MelbeVel.Tests
{
    public class EnergyEfficiencyTests : Site
    {
        [Fact]
        public void AmountEnergyIsFixed()
        {
            var data = Data("/api/GetAmountEnergy");
            Assert.Equal(840000m, (decimal)data["Energy"]);
            Assert.Equal(19m, (decimal)data["PowerSavingRate"]);
        }

        [Fact]
        public void EnergyBenchmarkingIsFixed()
        {
            // WateConsumption comes as text with its unit attached, the other two as numbers;
            // nothing is seeded.
            var data = Data("/api/GetEnergyBenchmarking");
            Assert.Equal("21.46立方米", (string)data["WateConsumption"]);
            Assert.Equal(227.96m, (decimal)data["AvgEnergyConsumption"]);
            Assert.Equal(-0.03m, (decimal)data["YoyEnergyConsumption"]);
        }

        [Fact]
        public void ClassifiedEnergyComparesTodayWithYesterday()
        {
            Device(1, "柜1");
            Reading(1, Today.AddDays(-1), 100);
            Reading(1, Today, 150);
            Reading(1, Hour, 250);
            Water(Today.AddDays(-1), 10);
            Water(Today, 30);
            Water(Hour, 40);
            // Electricity today is 250 − 150 = 100 and yesterday 150 − 100 = 50, so the change is
            // 100 / 50 × 100 − 100 = 100. Water today is 40 − 30 = 10 and yesterday 30 − 10 = 20,
            // giving 10 / 20 × 100 − 100 = −50.
            var data = Data("/api/GetClassifiedEnergy?type=日");
            Assert.Equal(SinceMidnight(100), (decimal)data["ModernElectricity"]);
            Assert.Equal(50m, (decimal)data["UpperElectricity"]);
            Assert.Equal(SinceMidnight(200) - 100, (decimal)data["YoyElectricity"]);
            Assert.Equal(SinceMidnight(10), (decimal)data["ModernWater"]);
            Assert.Equal(20m, (decimal)data["UpperWater"]);
            Assert.Equal(SinceMidnight(50) - 100, (decimal)data["YoyWater"]);
            // With no gas readings the change is expected as 0.
            Assert.Equal(0m, (decimal)data["YoyGas"]);
        }

        [Fact]
        public void DeviceOperationMarksSystemsWhoseDevicesAllReport()
        {
            Exec("insert into device_operation (EntryName, InstrumentAddress, EquipmentClassification) values ('空调系统', 'A1', '电表'), ('照明系统', 'A2', '电表'), ('给排水系统', 'A3', '电表')");
            Device(1, "空调1");
            Device(2, "照明1");
            Device(3, "照明2");
            Reading(1, Hour, 1);
            Reading(2, Hour, 1);
            // Only the air conditioning system is marked 1, since its one device reports this
            // hour. Lighting has one of two devices silent, and water supply has no devices at
            // all.
            var data = Data("/api/GetDeviceOperation");
            Assert.Equal(new[] { "A1", "A2", "A3" }, data.Select(x => (string)x["InstrumentAddress"]));
            Assert.Equal(new[] { 1, 0, 0 }, data.Select(x => (int)x["SystematicState"]));
            // InstrumentType is taken from the row's EquipmentClassification.
            Assert.Equal("电表", (string)data[0]["InstrumentType"]);
        }

        [Fact]
        public void ElectricityPriceListsMonthsInOrder()
        {
            Exec("insert into electricity_price (Month, Cost, UnitPrice) values (5, 500, 0.6), (3, 300, 0.5)");
            var data = Data("/api/GetElectricityPrice");
            // Rows come back by month ascending, whatever the insert order, labelled with 月.
            Assert.Equal(new[] { "3月", "5月" }, data.Select(x => (string)x["Month"]));
            Assert.Equal(new[] { 300m, 500m }, data.Select(x => (decimal)x["Cost"]));
            Assert.Equal(0.5m, (decimal)data[0]["UnitPrice"]);
        }

        [Fact]
        public void EnergyCalendarGivesEveryHourOfADay()
        {
            DateTime day = Today.AddDays(-1);
            Device(1, "柜1");
            Reading(1, day, 0);
            Reading(1, day.AddHours(1), 5);
            Reading(1, day.AddHours(2), 8);
            Water(day, 1);
            Water(day.AddHours(1), 3);
            var data = Data("/api/GetEnergyCalendar?Date=" + day.ToString("yyyy-MM-dd"));
            // Every hour of the day gets a row, and hours without readings hold 0.
            Assert.Equal(24, data["ElectricityList"]["List"].Count());
            Assert.Equal("01:00", (string)data["ElectricityList"]["List"][1]["Time"]);
            // Each hour's value is the next hour's reading minus its own: 5 − 0, 8 − 5, then 0.
            // The day's total is 8 − 0, and water's is 3 − 1 = 2.
            Assert.Equal(new[] { 5m, 3m, 0m }, data["ElectricityList"]["List"].Take(3).Select(x => (decimal)x["Value"]));
            Assert.Equal(8m, (decimal)data["ElectricityList"]["Total"]);
            Assert.Equal(2m, (decimal)data["WaterList"]["Total"]);
            Assert.Equal(0m, (decimal)data["GasList"]["Total"]);
        }

        [Fact]
        public void EnergyConsumptionSumsTheRatingsOfTheYear()
        {
            Device(1, "柜1");
            Device(2, "柜2");
            Reading(1, Today, 1, rating: 2);
            Reading(1, Hour, 1, rating: 3);
            var data = Data("/api/GetEnergyConsumption?type=年");
            // Ratings add up over the year, 2 + 3 = 5 for 柜1. 柜2 has no readings but still gets a
            // row of 0.
            Assert.Equal(new[] { 5m, 0m }, data.Select(x => (decimal)x["OperatingPower"]));
        }

        [Fact]
        public void EnergyFlowSplitsTodaysUse()
        {
            Device(1, "照明1");
            Device(2, "空调1");
            Reading(1, Today, 0);
            Reading(1, Hour, 10);
            Reading(2, Today, 0);
            Reading(2, Hour, 20);
            Gas(Today, 0);
            Gas(Hour, 4);
            var data = Data("/api/GetEnergyFlow");
            // Today's total is gas 4 plus electricity 10 + 20. The electricity branch lists air
            // conditioning 20 and lighting 10 before two empty categories.
            Assert.Equal(SinceMidnight(34), (decimal)data["Value"]);
            Assert.Equal(SinceMidnight(4), (decimal)data["data"][0]["Value"]);
            Assert.Equal(new[] { SinceMidnight(20), SinceMidnight(10), 0m, 0m }, data["data"][1]["data"].Select(x => (decimal)x["Value"]));
        }

        [Fact]
        public void EnergyTrendGivesEachMonthWithItsPlan()
        {
            DateTime month = new DateTime(Now.Year, Now.Month, 1);
            Device(1, "柜1");
            Reading(1, month, 100);
            Reading(1, Hour, 130);
            // The @p0 value is the current month, so the plan of 50 belongs to the last row.
            Exec("insert into planned_energy (Type, Month, Plan) values ('电', @p0, 50)", Now.Month);
            var data = Data("/api/GetEnergyTrend?type=电");
            // There is one row per month from January to the current one, and the last holds 130 −
            // 100 = 30.
            Assert.Equal(Now.Month, data.Count());
            var last = data.Last();
            Assert.Equal(Now.Month + "月", (string)last["Month"]);
            Assert.Equal(30m, (decimal)last["Value"]);
            Assert.Equal(50m, (decimal)last["Plan"]);
        }

        [Fact]
        public void ItemizeEnergyGroupsByDeviceName()
        {
            Device(1, "照明1");
            Device(2, "空调1");
            Device(3, "电梯1");
            Device(4, "水泵1");
            // The array is indexed by device id, so device n uses n EH since midnight, and the
            // water pump 水泵1 falls under Other.
            int[] use = { 0, 1, 2, 3, 4 };
            foreach (int id in new[] { 1, 2, 3, 4 })
            {
                Reading(id, Today, 100);
                Reading(id, Hour, 100 + use[id]);
            }
            var data = Data("/api/GetItemizeEnergy");
            Assert.Equal(SinceMidnight(1), (decimal)data["Lighting"]);
            Assert.Equal(SinceMidnight(2), (decimal)data["AirConditioning"]);
            Assert.Equal(SinceMidnight(3), (decimal)data["Lift"]);
            Assert.Equal(SinceMidnight(4), (decimal)data["Other"]);
        }

        [Fact]
        public void MultiRateListsTheMeasuresByTime()
        {
            Exec("insert into electricity_quantity (PointedMeasure, PeakMeasure, FlatMeasure, ValleyMeasure, DeepValleyMeasure, Remark1) values (1, 2, 3, 4, 5, '02'), (6, 7, 8, 9, null, '01')");
            var data = Data("/api/GetMultiRate");
            // Rows are ordered by Remark1, returned as Time, and a null measure comes back as 0.
            Assert.Equal(new[] { "01", "02" }, data.Select(x => (string)x["Time"]));
            Assert.Equal(6m, (decimal)data[0]["PointedMeasure"]);
            Assert.Equal(0m, (decimal)data[0]["DeepValleyMeasure"]);
        }

        [Fact]
        public void UnitConsumptionDividesTodaysUse()
        {
            Device(1, "柜1");
            Reading(1, Today, 0);
            Reading(1, Hour, 2640);
            Water(Today, 0);
            Water(Hour, 660);
            var data = Data("/api/GetUnitConsumption");
            Assert.Equal(SinceMidnight(0.2m), (decimal)data["avg_water_consumption"]);
            Assert.Equal(SinceMidnight(1), (decimal)data["avg_energy_consumption"]);
            // The building-area figure adds electricity and water, 2640 + 660 = 3300, over 59,000,
            // rounded to two places.
            Assert.Equal(SinceMidnight(Math.Round(3300m / 59000, 2)), (decimal)data["unit_building_area"]);
        }
    }
}
