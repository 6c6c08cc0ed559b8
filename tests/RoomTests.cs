/*
 * Seeds devices on floors and cumulative meter readings, then checks the four room jobs: use by
 * hour, day and month, load by period, per-device monitoring and a ranking of cells. A room counts
 * only the devices on its own floor, so tests add devices elsewhere whose readings must not
 * appear. Use is the rise of the EH reading between two times, while load adds up P readings.
 */
using System.Linq;
using Xunit;

namespace MelbeVel.Tests
{
    /// <summary>Distribution rooms: 配电室1 科技馆一楼, 配电室2 the heat-pump floor, 配电室3 图书馆一楼.</summary>
    public class RoomTests : Site
    {
        [Fact]
        public void RoomElectricityGivesTheRoomsHourlyUse()
        {
            // Device 2 sits outside 配电室1, so its rise of 100 must stay out of the result; device 1
            // rises from 10 to 14 over the last hour, giving EH 4 in the first entry.
            Device(1, "柜1", "科技馆一楼");
            Device(2, "柜2", "图书馆一楼");
            Reading(1, Hour.AddHours(-1), 10);
            Reading(1, Hour, 14);
            Reading(2, Hour.AddHours(-1), 0);
            Reading(2, Hour, 100);
            var data = Data("/api/GetRoomElectricity?type=配电室1&date=日");
            Assert.Equal(6, data.Count());
            Assert.Equal(4m, (decimal)data[0]["EH"]);
        }

        [Fact]
        public void RoomElectricityGivesEachDaysAndMonthsUse()
        {
            var rooms = new[] { ("配电室1", "科技馆一楼"), ("配电室2", "科技馆负一层地源热泵"), ("配电室3", "图书馆一楼") };
            for (int id = 1; id <= 3; id++)
            {
                Device(id, "柜" + id, rooms[id - 1].Item2);
                // With id units an hour, every expected use is id times a number of hours; Meter
                // drops instants that coincide, as Today and MonthStart do on the 1st.
                Meter(id, id, LastMonth, MonthStart, Today.AddDays(-1), Today, Hour);
            }
            for (int id = 1; id <= 3; id++)
            {
                var days = Data("/api/GetRoomElectricity?type=" + rooms[id - 1].Item1 + "&date=月");
                Assert.Equal(Today.AddDays(-1).ToString("dd号"), (string)days[1]["time"]);
                // Today runs from midnight to the current hour, and yesterday is a whole day: at
                // 14:xx, id 2 gives 28 and 48.
                Assert.Equal(new[] { id * Now.Hour, id * 24m }, days.Take(2).Select(x => (decimal)x["EH"]));
                var months = Data("/api/GetRoomElectricity?type=" + rooms[id - 1].Item1 + "&date=年");
                Assert.Equal(LastMonth.ToString("MM月"), (string)months[1]["time"]);
                // The two month entries span month start to now, and all of last month: id 2 over
                // a 30-day month gives 1440.
                Assert.Equal(new[] { id * Hours(MonthStart, Hour), id * Hours(LastMonth, MonthStart) }, months.Take(2).Select(x => (decimal)x["EH"]));
            }
        }

        [Fact]
        public void ChamberLoadSumsTheRoomsPower()
        {
            Device(1, "柜1", "科技馆负一层地源热泵");
            Device(2, "柜2", "科技馆一楼");
            Device(3, "柜3", "图书馆一楼");
            Reading(1, Hour, 1, p: 8);
            Reading(2, Hour, 1, p: 100);
            Reading(3, Hour, 1, p: 30);
            var data = Data("/api/GetChamberLoad?type=配电室2&date=日");
            Assert.Equal(8m, (decimal)data[0]["P"]);
            for (int id = 1; id <= 3; id++) Reading(id, Today.AddDays(-1).AddHours(12), 1, p: 50);
            for (int id = 1; id <= 3; id++) Reading(id, LastMonth.AddDays(3).AddHours(12), 1, p: 20);
            foreach (var (room, hour) in new[] { ("配电室1", 100m), ("配电室2", 8m), ("配电室3", 30m) })
            {
                var days = Data("/api/GetChamberLoad?type=" + room + "&date=月");
                Assert.Equal(Enumerable.Range(0, 6).Select(i => Today.AddDays(-i).ToString("dd号")), days.Select(x => (string)x["time"]));
                Assert.Equal(new[] { hour, 50m }, days.Take(2).Select(x => (decimal)x["P"]));
                var months = Data("/api/GetChamberLoad?type=" + room + "&date=年");
                Assert.Equal(Now.ToString("MM月"), (string)months[0]["time"]);
                // On the 1st, yesterday falls in last month, so its 50 moves to months[1]: room 1
                // expects 100 and 70 then, and 150 and 20 on any other day.
                Assert.Equal(hour + ThisMonth(Today.AddDays(-1), 50), (decimal)months[0]["P"]);
                Assert.Equal(20 + 50 - ThisMonth(Today.AddDays(-1), 50), (decimal)months[1]["P"]);
            }
        }

        [Fact]
        public void EquipmentMonitoringNumbersTheDevicesAndMarksStopped()
        {
            Device(1, "柜1", "图书馆一楼");
            Device(2, "柜2", "图书馆一楼");
            Reading(1, Today.AddDays(-1), 10);
            Reading(1, Hour, 15);
            Reading(2, Today.AddDays(-1), 7);
            Reading(2, Hour, 7);
            var data = Data("/api/GetEquipmentMonitoring?type=配电室3");
            Assert.Equal(new[] { 1, 2 }, data.Select(x => (int)x["SerialNumber"]));
            // Device 2 reads 7 at both times, so its use is 0 and it is marked stopped with state
            // 0.
            Assert.Equal(new[] { 5m, 0m }, data.Select(x => (decimal)x["EH"]));
            Assert.Equal(new[] { 1, 0 }, data.Select(x => (int)x["DeviceState"]));
        }

        [Fact]
        public void CellRankingOrdersTheRoomsCells()
        {
            Device(1, "柜1", "科技馆一楼");
            Device(2, "柜2", "科技馆一楼");
            Reading(1, Today.AddDays(-1), 10);
            Reading(1, Hour, 15);
            Reading(2, Today.AddDays(-1), 10);
            Reading(2, Hour, 40);
            Device(3, "柜3", "科技馆一楼");
            // Device 3 has no reading at yesterday's midnight to subtract from, so its EH is null
            // and the ranking puts it last.
            Reading(3, Hour, 100);
            var data = Data("/api/GetCellRanking?type=配电室1");
            Assert.Equal(new[] { "柜2", "柜1", "柜3" }, data.Select(x => (string)x["CellName"]));
            Assert.Equal(new decimal?[] { 30m, 5m, null }, data.Select(x => (decimal?)x["EH"]));
        }
    }
}
