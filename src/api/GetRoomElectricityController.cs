/*
 * Serves a GET request for the electricity used by one of three power-distribution rooms over the
 * six most recent hours, days or months. The room argument selects devices by their FloorName, and
 * the period argument sets each slot's end and start timestamps. For each slot the method makes
 * sure the month tables holding both timestamps exist, sums every selected device's EH readings at
 * each exact timestamp, and reports end minus start. The six results go newest first into a
 * response object that is serialized to JSON, with the outcome carried in its code and msg fields.
 */
using DataServer;
using DataServer.api;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Configuration;
using System.Linq;
using System.Net.Http;
using System.Web.Http;
using System.Web.Mvc;
using BLL = DataServer.BLL;
using Model = DataServer.Model;

namespace MelbeVel.Controllers.api
{
    /// <summary>
    /// 获取配电室用电情况
    /// </summary>
    public class GetRoomElectricityController : ApiController
    {
        /// <summary>
        /// Handles every electricity-data step: checking for and creating the month tables named
        /// electricity_data_ plus a yyyyMM suffix, and reading their rows.
        /// </summary>
        private BLL.electricity_data bll = new BLL.electricity_data();
        /// <summary>
        /// Supplies the full device list, which each room branch filters in memory by FloorName.
        /// </summary>
        private BLL.device_info bll_info = new BLL.device_info();

        /// <summary>
        /// 获取配电室用电情况
        /// </summary>
        /// <param name="type">配电室1，配电室2，配电室3</param>
        /// <param name="date">日，月，年</param>
        /// <returns></returns>
        public HttpResponseMessage Get(string type = "",string date="")
        {

            // The branches below set code, msg and data on this object. If type matches none of
            // the three rooms, this method sets none of them, and the serialized object keeps
            // whatever its defaults are.
            get_room_electricity res = new get_room_electricity();
            // The database name is passed to every table-existence check. It is read before the
            // try block, so an exception here (for example from ToString on a missing setting) is
            // not turned into the code 500 reply below.
            string MySQLDataBase = ConfigurationManager.AppSettings["MySQLDataBase"].ToString();
            try
            {
               

                // Both arguments are required; if either is empty the reply is code 201. A date
                // value other than the three known ones skips every loop and returns code 200 with
                // an empty list.
                if (!string.IsNullOrEmpty(date) && !string.IsNullOrEmpty(type))
                {
                    // Room names are matched as exact strings, so any difference in characters or
                    // whitespace leaves the request unmatched.
                    if (type == "配电室1")
                    {
                        // Collects one entry per slot, index 0 being the most recent period.
                        List<room_electricityData> liselect = new List<room_electricityData>();
                        // Selects the first room's devices by FloorName. With no matching devices
                        // every slot still gets an entry, with EH 0.
                        List<Model.device_info> liselect1 = bll_info.GetModelList("").Where(x => x.FloorName== "科技馆一楼").ToList();                   
                        // Taken once, so all six slots share one reference instant even if the
                        // clock passes an hour boundary while the queries run.
                        DateTime nowtime = DateTime.Now;
                        if (date == "日")
                        {
                            // Hourly mode: slot i ends at the top of hour now−i and starts one
                            // hour earlier. At 10:40, slot 0 covers 09:00 to 10:00 and slot 5
                            // covers 04:00 to 05:00.
                            for (int i = 0; i < 6; i++)
                            {
                                // The format drops minutes and seconds, giving the exact timestamp
                                // compared with EntireTime below.
                                string jdate = nowtime.AddHours(-i).ToString("yyyy-MM-dd HH:00:00");
                                // The table suffix comes from the same instant as the timestamp,
                                // so each reading is looked up in its own month's table. At 00:30
                                // on the 1st, slot 0's end reading (00:00) is in this month's
                                // table and its start reading (23:00) is in the previous month's.
                                string tb = nowtime.AddHours(-i).ToString("yyyyMM");
                                // Checks for the table in the configured database, and creates it
                                // when it is absent so the reads below find a table even for a
                                // month that has no rows yet.
                                bool obj = bll.IsExistsTable(MySQLDataBase, "electricity_data_" + tb);
                                if (!obj)
                                {
                                    bll.CreateTable(tb);
                                }
                                // One hour before the end timestamp. AddHours crosses day and
                                // month boundaries, so tb1 can differ from tb.
                                string sdate = nowtime.AddHours(-(i + 1)).ToString("yyyy-MM-dd HH:00:00");
                                string tb1 = nowtime.AddHours(-(i + 1)).ToString("yyyyMM");
                                bool obj1 = bll.IsExistsTable(MySQLDataBase, "electricity_data_" + tb1);
                                if (!obj1)
                                {
                                    bll.CreateTable(tb1);
                                }
                                // Nullable sums starting at 0. Adding a null EH makes the sum null
                                // from then on, and the slot's EH is then null.
                                decimal? value = 0;
                                decimal? value1 = 0;
                                // Sums over all the room's devices, so each slot reports a room
                                // total rather than per-device values.
                                foreach (var aitem in liselect1)
                                {
                                    //查询这个设备数据
                                    List<Model.electricity_data> list1 = bll.GetModelListDate("", tb).Where(x => x.DeviceId == aitem.DeviceId && x.EntireTime == Convert.ToDateTime(jdate)).ToList();
                                    // GetModelListDate("", table) is called for every device and
                                    // both timestamps, and its rows are filtered in memory. Only
                                    // rows whose EntireTime equals the re-parsed timestamp exactly
                                    // are kept. Several rows for one device at one instant are all
                                    // added.
                                    List<Model.electricity_data> list11 = bll.GetModelListDate("", tb1).Where(x => x.DeviceId == aitem.DeviceId && x.EntireTime == Convert.ToDateTime(sdate)).ToList();
                                    // Sum of the end readings; the next loop sums the start
                                    // readings.
                                    foreach (var item in list1)
                                    {
                                        value = value + item.EH;
                                    }
                                    foreach (var item in list11)
                                    {
                                        value1 = value1 + item.EH;
                                    }
                                }
                                var mo = new room_electricityData();
                                // The label is taken from nowtime, so it names the slot's hour.
                                mo.time = nowtime.AddHours(-i).ToString("HH:00");
                                // EH is treated as a running total, so use is end minus start.
                                // Readings summing to 1250.5 at 10:00 and 1200.0 at 09:00 give
                                // 50.5. A device with an end reading but no start reading
                                // contributes its whole end reading.
                                mo.EH = value - value1;
                                liselect.Add(mo);
                            }
                        }
                        else if (date == "月")
                        {
                            // Daily mode, slot i = reading at the midnight ending day now−i minus
                            // the midnight reading that starts it. Slot 0 instead uses the current
                            // hour as its end point, so today's figure covers midnight up to the
                            // start of this hour.
                            for (int i = 0; i < 6; i++)
                            {
                                // End timestamp, chosen per slot below.
                                string jdate;
                                if (i == 0)
                                {
                                    // AddDays(0) is today. Only minutes and seconds are dropped,
                                    // so slot 0 ends at the current hour rather than at midnight.
                                    jdate = nowtime.AddDays(-i).ToString("yyyy-MM-dd HH:00:00");
                                }
                                else
                                {
                                    // Midnight of the day after day now−i, which is where that day
                                    // ends. On the 15th, slot 1 ends at the 15th 00:00 and slot 5
                                    // at the 11th 00:00.
                                    jdate = nowtime.AddDays(-i + 1).ToString("yyyy-MM-dd 00:00:00");
                                }
                                // The table is taken from the parsed end timestamp. When a slot's
                                // end midnight is the 1st of a month, its end reading is read from
                                // the new month's table while its start reading comes from the
                                // previous month's.
                                string tb = Convert.ToDateTime(jdate).ToString("yyyyMM");
                                bool obj = bll.IsExistsTable(MySQLDataBase, "electricity_data_" + tb);
                                if (!obj)
                                {
                                    bll.CreateTable(tb);
                                }
                                // Always midnight at the start of the slot's day, including for
                                // slot 0.
                                string sdate = nowtime.AddDays(-i).ToString("yyyy-MM-dd 00:00:00");
                                // The start table comes from the slot's own day, and this can be
                                // an earlier month than tb.
                                string tb1 = nowtime.AddDays(-i).ToString("yyyyMM");
                                bool obj1 = bll.IsExistsTable(MySQLDataBase, "electricity_data_" + tb1);
                                if (!obj1)
                                {
                                    bll.CreateTable(tb1);
                                }
                                // Same nullable-sum behaviour as the hourly mode.
                                decimal? value = 0;
                                decimal? value1 = 0;
                                foreach (var aitem in liselect1)
                                {
                                    //查询这个设备数据
                                    List<Model.electricity_data> list1 = bll.GetModelListDate("", tb).Where(x => x.DeviceId == aitem.DeviceId && x.EntireTime == Convert.ToDateTime(jdate)).ToList();
                                    List<Model.electricity_data> list11 = bll.GetModelListDate("", tb1).Where(x => x.DeviceId == aitem.DeviceId && x.EntireTime == Convert.ToDateTime(sdate)).ToList();
                                    foreach (var item in list1)
                                    {
                                        value = value + item.EH;
                                    }
                                    foreach (var item in list11)
                                    {
                                        value1 = value1 + item.EH;
                                    }
                                }
                                var mo = new room_electricityData();
                                // The label is the day of the month of the slot. As in hourly
                                // mode, it comes from nowtime.
                                mo.time = nowtime.AddDays(-i).ToString("dd号");
                                // For slot 0 this is use since midnight up to the current hour.
                                // For the other slots it is use for the whole day.
                                mo.EH = value - value1;
                                liselect.Add(mo);
                            }
                        }
                        else if (date == "年")
                        {
                            // Monthly mode, slot i = reading at the midnight ending month now−i
                            // minus the midnight starting it. Slot 0 ends at the current hour. For
                            // example, on the 15th at 10:40, slot 0 runs from the 1st at 00:00 to
                            // the 15th at 10:00. Slot 1 runs from the 1st of the previous month to
                            // the 1st of this month.
                            for (int i = 0; i < 6; i++)
                            {
                                // Kept as a DateTime so that both the table suffix and the row
                                // comparison use the parsed value.
                                DateTime jdate;
                                if (i == 0)
                                {
                                    // AddMonths(0) leaves today's date, truncated to the current
                                    // hour.
                                    string jdate1 = nowtime.AddMonths(-i).ToString("yyyy-MM-dd HH:00:00");
                                    jdate = Convert.ToDateTime(jdate1);
                                }
                                else
                                {
                                    // Takes the first day of the month after month now−i at 00:00,
                                    // where month now−i ends, whatever its length.
                                    string jdate1 = nowtime.AddMonths(-i + 1).ToString("yyyy-MM-01 00:00:00");
                                    // Table tb is the month this reading belongs to.
                                    jdate = Convert.ToDateTime(jdate1);
                                }
                                // The end table is the month of the end timestamp. For slots 1 to
                                // 5 this is the month after the slot's own month.
                                string tb = jdate.ToString("yyyyMM");
                                bool obj = bll.IsExistsTable(MySQLDataBase, "electricity_data_" + tb);
                                if (!obj)
                                {
                                    bll.CreateTable(tb);
                                }
                                // The first of month now−i at 00:00 is the start reading for this
                                // slot and is the same instant as the end reading of slot i+1.
                                string sdate2 = nowtime.AddMonths(-i).ToString("yyyy-MM-01 00:00:00");
                                // Because the format forces the day to 01, AddMonths clamping has
                                // no effect. From 31 March, AddMonths(-1) lands on 28 or 29
                                // February, but the string still becomes 1 February 00:00.
                                DateTime sdate = Convert.ToDateTime(sdate2);
                                // The start table is the slot's own month, one month earlier than
                                // tb for slots 1 to 5 and the same month for slot 0.
                                string tb1 = sdate.ToString("yyyyMM");
                                bool obj1 = bll.IsExistsTable(MySQLDataBase, "electricity_data_" + tb1);
                                if (!obj1)
                                {
                                    bll.CreateTable(tb1);
                                }

                                // Nullable sums again: a null EH on any matched row makes this
                                // slot's EH null.
                                decimal? value = 0;
                                decimal? value1 = 0;
                                foreach (var aitem in liselect1)
                                {
                                    //查询这个设备数据
                                    List<Model.electricity_data> list1 = bll.GetModelListDate("", tb).Where(x => x.DeviceId == aitem.DeviceId && x.EntireTime == Convert.ToDateTime(jdate)).ToList();
                                    // Convert.ToDateTime on a DateTime returns it unchanged. The
                                    // in-memory filter and per-device reloading follow the same
                                    // rule as in the hourly mode.
                                    List<Model.electricity_data> list11 = bll.GetModelListDate("", tb1).Where(x => x.DeviceId == aitem.DeviceId && x.EntireTime == Convert.ToDateTime(sdate)).ToList();
                                    foreach (var item in list1)
                                    {
                                        value = value + item.EH;
                                    }
                                    foreach (var item in list11)
                                    {
                                        value1 = value1 + item.EH;
                                    }
                                }

                                var mo = new room_electricityData();
                                // The label comes from sdate, the month the slot covers.
                                mo.time = sdate.ToString("MM月");
                                // Use for the month: up to the current hour for slot 0, and a full
                                // month for the other slots.
                                mo.EH = value - value1;
                                liselect.Add(mo);
                            }
                        }
                        // Set whenever the room matched, including when date matched none of the
                        // three modes and the list is empty.
                        res.code = 200;
                        res.msg = "成功";
                        res.data = liselect;
                    }
                    else if (type == "配电室2")
                    {
                        // Second room. The slot bounds, table handling, summing and labels below
                        // mirror the first room's branch, so a change to one branch has to be
                        // repeated in all three to keep the rooms comparable.
                        List<room_electricityData> liselect = new List<room_electricityData>();
                        // Only the FloorName filter differs from the first room's branch.
                        List<Model.device_info> liselect1 = bll_info.GetModelList("").Where(x => x.FloorName == "科技馆负一层地源热泵").ToList();
                        // Shared reference instant for this room's six slots.
                        DateTime nowtime = DateTime.Now;
                        if (date == "日")
                        {
                            // Hourly slots for this room, ending at the top of hours now−i and
                            // starting an hour earlier.
                            for (int i = 0; i < 6; i++)
                            {
                                string jdate = nowtime.AddHours(-i).ToString("yyyy-MM-dd HH:00:00");
                                string tb = nowtime.AddHours(-i).ToString("yyyyMM");
                                bool obj = bll.IsExistsTable(MySQLDataBase, "electricity_data_" + tb);
                                if (!obj)
                                {
                                    bll.CreateTable(tb);
                                }
                                // Start timestamp and table one hour back, which may fall in the
                                // previous day or month.
                                string sdate = nowtime.AddHours(-(i + 1)).ToString("yyyy-MM-dd HH:00:00");
                                string tb1 = nowtime.AddHours(-(i + 1)).ToString("yyyyMM");
                                bool obj1 = bll.IsExistsTable(MySQLDataBase, "electricity_data_" + tb1);
                                if (!obj1)
                                {
                                    bll.CreateTable(tb1);
                                }
                                decimal? value = 0;
                                decimal? value1 = 0;
                                foreach (var aitem in liselect1)
                                {
                                    //查询这个设备数据
                                    List<Model.electricity_data> list1 = bll.GetModelListDate("", tb).Where(x => x.DeviceId == aitem.DeviceId && x.EntireTime == Convert.ToDateTime(jdate)).ToList();
                                    // Exact-timestamp match per device, with each table's rows
                                    // reloaded for every device.
                                    List<Model.electricity_data> list11 = bll.GetModelListDate("", tb1).Where(x => x.DeviceId == aitem.DeviceId && x.EntireTime == Convert.ToDateTime(sdate)).ToList();
                                    foreach (var item in list1)
                                    {
                                        value = value + item.EH;
                                    }
                                    foreach (var item in list11)
                                    {
                                        value1 = value1 + item.EH;
                                    }
                                }
                                var mo = new room_electricityData();
                                // Labelled with the slot's end hour, as in the first room.
                                mo.time = nowtime.AddHours(-i).ToString("HH:00");
                                // Room total of end readings minus start readings; null if any
                                // matched EH was null.
                                mo.EH = value - value1;
                                liselect.Add(mo);
                            }
                        }
                        else if (date == "月")
                        {
                            // Daily mode, identical rules: slot 0 ends at the current hour, other
                            // slots end at the next midnight, and each slot starts at its own
                            // midnight.
                            for (int i = 0; i < 6; i++)
                            {
                                string jdate;
                                if (i == 0)
                                {
                                    // Slot 0 ends at the current hour of today.
                                    jdate = nowtime.AddDays(-i).ToString("yyyy-MM-dd HH:00:00");
                                }
                                else
                                {
                                    // Slots 1 to 5 end at the midnight that closes day now−i.
                                    jdate = nowtime.AddDays(-i + 1).ToString("yyyy-MM-dd 00:00:00");
                                }
                                string tb = Convert.ToDateTime(jdate).ToString("yyyyMM");
                                bool obj = bll.IsExistsTable(MySQLDataBase, "electricity_data_" + tb);
                                if (!obj)
                                {
                                    bll.CreateTable(tb);
                                }
                                // Each slot starts at its own day's midnight, and the start table
                                // is that day's month.
                                string sdate = nowtime.AddDays(-i).ToString("yyyy-MM-dd 00:00:00");
                                string tb1 = nowtime.AddDays(-i).ToString("yyyyMM");
                                bool obj1 = bll.IsExistsTable(MySQLDataBase, "electricity_data_" + tb1);
                                if (!obj1)
                                {
                                    bll.CreateTable(tb1);
                                }
                                decimal? value = 0;
                                decimal? value1 = 0;
                                foreach (var aitem in liselect1)
                                {
                                    //查询这个设备数据
                                    List<Model.electricity_data> list1 = bll.GetModelListDate("", tb).Where(x => x.DeviceId == aitem.DeviceId && x.EntireTime == Convert.ToDateTime(jdate)).ToList();
                                    List<Model.electricity_data> list11 = bll.GetModelListDate("", tb1).Where(x => x.DeviceId == aitem.DeviceId && x.EntireTime == Convert.ToDateTime(sdate)).ToList();
                                    foreach (var item in list1)
                                    {
                                        value = value + item.EH;
                                    }
                                    foreach (var item in list11)
                                    {
                                        value1 = value1 + item.EH;
                                    }
                                }
                                var mo = new room_electricityData();
                                // Day-of-month label of the slot's own day.
                                mo.time = nowtime.AddDays(-i).ToString("dd号");
                                mo.EH = value - value1;
                                liselect.Add(mo);
                            }
                        }
                        else if (date == "年")
                        {
                            // Monthly mode, identical rules: the midnights starting each month, with
                            // slot 0 ending at the current hour.
                            for (int i = 0; i < 6; i++)
                            {
                                DateTime jdate;
                                if (i == 0)
                                {
                                    // Slot 0 ends at the current hour of the current month.
                                    string jdate1 = nowtime.AddMonths(-i).ToString("yyyy-MM-dd HH:00:00");
                                    jdate = Convert.ToDateTime(jdate1);
                                }
                                else
                                {
                                    // Slots 1 to 5 end at 00:00 on the 1st of the following month.
                                    string jdate1 = nowtime.AddMonths(-i + 1).ToString("yyyy-MM-01 00:00:00");
                                    jdate = Convert.ToDateTime(jdate1);
                                }
                                string tb = jdate.ToString("yyyyMM");
                                bool obj = bll.IsExistsTable(MySQLDataBase, "electricity_data_" + tb);
                                if (!obj)
                                {
                                    bll.CreateTable(tb);
                                }
                                // The slot starts on the 1st of its own month. Forcing day 01
                                // makes AddMonths clamping irrelevant.
                                string sdate2 = nowtime.AddMonths(-i).ToString("yyyy-MM-01 00:00:00");
                                DateTime sdate = Convert.ToDateTime(sdate2);
                                string tb1 = sdate.ToString("yyyyMM");
                                bool obj1 = bll.IsExistsTable(MySQLDataBase, "electricity_data_" + tb1);
                                if (!obj1)
                                {
                                    bll.CreateTable(tb1);
                                }

                                decimal? value = 0;
                                decimal? value1 = 0;
                                foreach (var aitem in liselect1)
                                {
                                    //查询这个设备数据
                                    List<Model.electricity_data> list1 = bll.GetModelListDate("", tb).Where(x => x.DeviceId == aitem.DeviceId && x.EntireTime == Convert.ToDateTime(jdate)).ToList();
                                    List<Model.electricity_data> list11 = bll.GetModelListDate("", tb1).Where(x => x.DeviceId == aitem.DeviceId && x.EntireTime == Convert.ToDateTime(sdate)).ToList();
                                    foreach (var item in list1)
                                    {
                                        value = value + item.EH;
                                    }
                                    foreach (var item in list11)
                                    {
                                        value1 = value1 + item.EH;
                                    }
                                }

                                var mo = new room_electricityData();
                                // Month label taken from the slot's start, which is its own month.
                                mo.time = sdate.ToString("MM月");
                                mo.EH = value - value1;
                                liselect.Add(mo);
                            }
                        }
                        // Success is reported even if the date value matched no mode.
                        res.code = 200;
                        res.msg = "成功";
                        res.data = liselect;
                    }
                    else if (type == "配电室3")
                    {
                        // Per-slot results for the third room, newest first.
                        List<room_electricityData> liselect = new List<room_electricityData>();
                        // Third room, selected by its own FloorName value; the rest mirrors the
                        // other two branches.
                        List<Model.device_info> liselect1 = bll_info.GetModelList("").Where(x => x.FloorName == "图书馆一楼").ToList();
                        DateTime nowtime = DateTime.Now;
                        if (date == "日")
                        {
                            // Hourly mode: six one-hour slots ending at the top of hours now−i.
                            for (int i = 0; i < 6; i++)
                            {
                                string jdate = nowtime.AddHours(-i).ToString("yyyy-MM-dd HH:00:00");
                                string tb = nowtime.AddHours(-i).ToString("yyyyMM");
                                bool obj = bll.IsExistsTable(MySQLDataBase, "electricity_data_" + tb);
                                if (!obj)
                                {
                                    bll.CreateTable(tb);
                                }
                                // The start reading one hour earlier may sit in the previous
                                // month's table.
                                string sdate = nowtime.AddHours(-(i + 1)).ToString("yyyy-MM-dd HH:00:00");
                                string tb1 = nowtime.AddHours(-(i + 1)).ToString("yyyyMM");
                                bool obj1 = bll.IsExistsTable(MySQLDataBase, "electricity_data_" + tb1);
                                if (!obj1)
                                {
                                    bll.CreateTable(tb1);
                                }
                                decimal? value = 0;
                                decimal? value1 = 0;
                                foreach (var aitem in liselect1)
                                {
                                    //查询这个设备数据
                                    List<Model.electricity_data> list1 = bll.GetModelListDate("", tb).Where(x => x.DeviceId == aitem.DeviceId && x.EntireTime == Convert.ToDateTime(jdate)).ToList();
                                    List<Model.electricity_data> list11 = bll.GetModelListDate("", tb1).Where(x => x.DeviceId == aitem.DeviceId && x.EntireTime == Convert.ToDateTime(sdate)).ToList();
                                    foreach (var item in list1)
                                    {
                                        value = value + item.EH;
                                    }
                                    foreach (var item in list11)
                                    {
                                        value1 = value1 + item.EH;
                                    }
                                }
                                // Slot entry for the hour window ending at hour now−i.
                                var mo = new room_electricityData();
                                mo.time = nowtime.AddHours(-i).ToString("HH:00");
                                mo.EH = value - value1;
                                liselect.Add(mo);
                            }
                        }
                        else if (date == "月")
                        {
                            // Daily mode with the same bounds as the other rooms: slot 0 runs from
                            // today's midnight to the current hour, and the others are whole days.
                            for (int i = 0; i < 6; i++)
                            {
                                string jdate;
                                if (i == 0)
                                {
                                    jdate = nowtime.AddDays(-i).ToString("yyyy-MM-dd HH:00:00");
                                }
                                else
                                {
                                    jdate = nowtime.AddDays(-i + 1).ToString("yyyy-MM-dd 00:00:00");
                                }
                                // The end reading's table follows the end timestamp, so a day
                                // ending on the 1st reads that reading from the new month's table.
                                string tb = Convert.ToDateTime(jdate).ToString("yyyyMM");
                                bool obj = bll.IsExistsTable(MySQLDataBase, "electricity_data_" + tb);
                                if (!obj)
                                {
                                    bll.CreateTable(tb);
                                }
                                // Start at the slot's own midnight.
                                string sdate = nowtime.AddDays(-i).ToString("yyyy-MM-dd 00:00:00");
                                string tb1 = nowtime.AddDays(-i).ToString("yyyyMM");
                                bool obj1 = bll.IsExistsTable(MySQLDataBase, "electricity_data_" + tb1);
                                if (!obj1)
                                {
                                    bll.CreateTable(tb1);
                                }
                                decimal? value = 0;
                                decimal? value1 = 0;
                                foreach (var aitem in liselect1)
                                {
                                    //查询这个设备数据
                                    List<Model.electricity_data> list1 = bll.GetModelListDate("", tb).Where(x => x.DeviceId == aitem.DeviceId && x.EntireTime == Convert.ToDateTime(jdate)).ToList();
                                    List<Model.electricity_data> list11 = bll.GetModelListDate("", tb1).Where(x => x.DeviceId == aitem.DeviceId && x.EntireTime == Convert.ToDateTime(sdate)).ToList();
                                    foreach (var item in list1)
                                    {
                                        value = value + item.EH;
                                    }
                                    foreach (var item in list11)
                                    {
                                        value1 = value1 + item.EH;
                                    }
                                }
                                var mo = new room_electricityData();
                                // Day-of-month label of the slot's own day.
                                mo.time = nowtime.AddDays(-i).ToString("dd号");
                                mo.EH = value - value1;
                                liselect.Add(mo);
                            }
                        }
                        else if (date == "年")
                        {
                            // Monthly mode: slot 0 runs from the 1st of this month to the current
                            // hour, and slots 1 to 5 are whole months.
                            for (int i = 0; i < 6; i++)
                            {
                                DateTime jdate;
                                if (i == 0)
                                {
                                    string jdate1 = nowtime.AddMonths(-i).ToString("yyyy-MM-dd HH:00:00");
                                    jdate = Convert.ToDateTime(jdate1);
                                }
                                else
                                {
                                    // The 1st of month now−i+1 at 00:00 closes month now−i.
                                    string jdate1 = nowtime.AddMonths(-i + 1).ToString("yyyy-MM-01 00:00:00");
                                    jdate = Convert.ToDateTime(jdate1);
                                }
                                string tb = jdate.ToString("yyyyMM");
                                bool obj = bll.IsExistsTable(MySQLDataBase, "electricity_data_" + tb);
                                if (!obj)
                                {
                                    bll.CreateTable(tb);
                                }
                                // The 1st of month now−i at 00:00 opens the slot and is also the
                                // end of slot i+1.
                                string sdate2 = nowtime.AddMonths(-i).ToString("yyyy-MM-01 00:00:00");
                                DateTime sdate = Convert.ToDateTime(sdate2);
                                string tb1 = sdate.ToString("yyyyMM");
                                bool obj1 = bll.IsExistsTable(MySQLDataBase, "electricity_data_" + tb1);
                                if (!obj1)
                                {
                                    bll.CreateTable(tb1);
                                }

                                decimal? value = 0;
                                decimal? value1 = 0;
                                foreach (var aitem in liselect1)
                                {
                                    //查询这个设备数据
                                    List<Model.electricity_data> list1 = bll.GetModelListDate("", tb).Where(x => x.DeviceId == aitem.DeviceId && x.EntireTime == Convert.ToDateTime(jdate)).ToList();
                                    // Exact matches only, so readings must be stored at exactly
                                    // 00:00 on the 1st to be counted.
                                    List<Model.electricity_data> list11 = bll.GetModelListDate("", tb1).Where(x => x.DeviceId == aitem.DeviceId && x.EntireTime == Convert.ToDateTime(sdate)).ToList();
                                    foreach (var item in list1)
                                    {
                                        value = value + item.EH;
                                    }
                                    foreach (var item in list11)
                                    {
                                        value1 = value1 + item.EH;
                                    }
                                }

                                var mo = new room_electricityData();
                                // Month label from the slot's start.
                                mo.time = sdate.ToString("MM月");
                                mo.EH = value - value1;
                                liselect.Add(mo);
                            }
                        }

                        // Code 200 with the six slots, or an empty list when date matched no mode.
                        res.code = 200;
                        res.msg = "成功";
                        res.data = liselect;
                    }
                }
                else
                {
                    // data is not set in this case.
                    res.code = 201;
                    res.msg = "参数为空";
                }
            }
            catch (Exception ex)
            {
                // Any exception from a table check, table creation, query or date parse ends here.
                // data is only assigned after all six slots finish, so no partial list is
                // returned.
                res.code = 500;
                res.msg = "失败，" + ex.Message;
            }
            // The HTTP status stays at the HttpResponseMessage default of 200 OK for every
            // outcome, so callers must read code and msg inside the JSON body.
            HttpResponseMessage response = new HttpResponseMessage
            {
                Content = new StringContent(JsonConvert.SerializeObject(res), System.Text.Encoding.GetEncoding("UTF-8"), "application/json")
            };

            // The same response shape is returned for success, empty arguments and caught
            // failures.
            return response;


        }
       


    }
}
