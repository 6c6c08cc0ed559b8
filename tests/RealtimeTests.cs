/*
 * Devices and readings are seeded through Site, and each query, some taking a device name as a
 * query object, is expected to sum or filter those readings by hour, day, name or floor. A few
 * endpoints return fixed text or counts whatever is seeded.
 */
using System.Linq;
using Xunit;

namespace MelbeVel.Tests
{
    /// <summary>Realtime readings and devices.</summary>
    public class RealtimeTests : Site
    {
        const string Heat = "科技馆负一层地源热泵";

        [Fact]
        public void RealtimeLoadSumsTodaysPowerAndCountsFloors()
        {
            Device(1, "柜1", "科技馆一楼");
            Device(2, "柜2", "科技馆一楼");
            Device(3, "柜3", "图书馆一楼");
            Reading(1, Hour, 10, p: 2);
            Reading(3, Hour, 10, p: 3);
            Reading(1, Today.AddDays(-1), 10, p: 100);
            // Three devices sit on two floors, so LoadCount is 2. P adds this hour's 2 and 3,
            // leaving out yesterday's 100.
            var data = Data("/api/GetRealtimeLoad")[0];
            Assert.Equal(2, (int)data["LoadCount"]);
            Assert.Equal(5m, (decimal)data["P"]);
        }

        [Fact]
        public void RealtimeDataRatesTheNamedCabinetsReading()
        {
            Device(1, "柜1");
            Device(2, "柜2");
            Reading(1, Hour, 11, p: 12);
            Reading(2, Hour, 11, p: 468);
            // Only the named cabinet's reading is returned, so 柜2's 468 must not affect its rates.
            var data = Data("/api/GetRealtimeData", new { name = "柜1" });
            Assert.Single(data);
            Assert.Equal(12m, (decimal)data[0]["P"]);
            Assert.Equal(2.5m, (decimal)data[0]["LoadRate"]);
            Assert.Equal(50m, (decimal)data[0]["ConversionRate"]);
            Assert.Equal(1, (int)data[0]["DeviceState"]);
        }

        [Fact]
        public void DistributionPowerSumsTheHourOfTheNamedDevices()
        {
            Device(1, "柜1");
            Device(2, "柜1");
            Device(3, "柜3");
            Reading(1, Hour, 7, p: 4);
            Reading(2, Hour, 3, p: 5);
            Reading(3, Hour, 100, p: 100);
            // Two devices share the name 柜1, so both count: 4 + 5 = 9 for the current hour, with
            // 柜3 left out.
            var data = Data("/api/GetDistributionPower", new { name = "柜1" });
            Assert.Equal(6, data.Count());
            Assert.Equal(Hour.ToString("HH:00"), (string)data[0]["time"]);
            Assert.Equal(9m, (decimal)data[0]["P"]);
        }

        [Fact]
        public void CurrentVoltageGivesThePhaseCurrents()
        {
            Device(1, "柜1");
            Reading(1, Hour, 1, i: 1.5m, u: 220);
            var data = Data("/api/GetCurrentVoltage", new { name = "柜1", type = "电流" });
            Assert.Equal(6, data.Count());
            // B and C are expected one step above A each, so the 1.5 seeded gives 2.5 and 3.5.
            Assert.Equal(new[] { 1.5m, 2.5m, 3.5m }, new[] { (decimal)data[0]["A"], (decimal)data[0]["B"], (decimal)data[0]["C"] });
        }

        [Fact]
        public void CurrentVoltageGivesThePhaseVoltagesAndIgnoresOtherTypes()
        {
            Device(1, "柜1");
            Reading(1, Hour, 1, i: 1.5m, u: 220);
            var data = Data("/api/GetCurrentVoltage", new { name = "柜1", type = "电压" });
            Assert.Equal(new[] { 220m, 221m, 222m }, new[] { (decimal)data[0]["A"], (decimal)data[0]["B"], (decimal)data[0]["C"] });
            // A type of 功率 still answers code 0, but with null data.
            var other = Get("/api/GetCurrentVoltage", new { name = "柜1", type = "功率" });
            Assert.Equal(0, (int)other["code"]);
            Assert.Equal(Newtonsoft.Json.Linq.JTokenType.Null, other["data"].Type);
        }

        [Fact]
        public void EssentialInformationNamesTheDevice()
        {
            // No device is seeded; the name is echoed with fixed text for the other fields.
            var data = Data("/api/GetEssentialInformation", new { name = "柜9" })[0];
            Assert.Equal("柜9", (string)data["DeviceName"]);
            Assert.Equal("设备型号", (string)data["UnitType"]);
            Assert.Equal("投运状态", (string)data["CarryState"]);
        }

        [Fact]
        public void DeviceParameterListsTheHeatPumpFloor()
        {
            Device(1, "主机控制柜", Heat);
            Device(2, "柜2");
            // 柜2 is off the heat pump floor, so only one row comes back, with fixed parameter
            // text.
            var data = Data("/api/GetDeviceParameter");
            Assert.Single(data);
            Assert.Equal("主机控制柜", (string)data[0]["DeviceName"]);
            Assert.Equal("固定", (string)data[0]["Parameter"]);
        }

        [Fact]
        public void DeviceDetailsSumsTodaysPowerOfLighting()
        {
            Device(1, "照明1");
            Device(2, "空调1");
            Reading(1, Today, 1, p: 4);
            Reading(1, Hour, 1, p: 6);
            Reading(2, Hour, 1, p: 50);
            // Lighting power since midnight adds 4 + 6 = 10, the air conditioner's 50 is left out,
            // and Illuminance is fixed text.
            var data = Data("/api/GetDeviceDetails");
            Assert.Single(data);
            Assert.Equal(10m, (decimal)data[0]["P"]);
            Assert.Equal("30%", (string)data[0]["Illuminance"]);
        }

        [Fact]
        public void RunningStatusGivesUseSinceYesterdayMidnight()
        {
            Device(1, "主机控制柜", Heat);
            Reading(1, Today.AddDays(-1), 100);
            Reading(1, Hour, 130);
            // Use runs from yesterday midnight to now, 130 − 100 = 30.
            var data = Data("/api/GetRunningStatus")[0];
            Assert.Equal("主机控制柜", (string)data["DeviceName"]);
            Assert.Equal(30m, (decimal)data["EH"]);
        }

        [Fact]
        public void FaultConditionIsFixed()
        {
            // These counts are fixed, with nothing seeded.
            var data = Data("/api/GetFaultCondition")[0];
            Assert.Equal(22, (int)data["DeviceNumber"]);
            Assert.Equal(22, (int)data["NormalNumber"]);
            Assert.Equal(0, (int)data["AbnormalNumber"]);
        }
    }
}
