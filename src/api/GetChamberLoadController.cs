/*
 * Answers a GET with six power totals for one distribution room, newest first, one per hour, day
 * or month. The type argument picks the room by matching one FloorName in the device list, and
 * date picks the slot size. Each slot sums P over every minute row of every matched device whose
 * EntireTime falls in that slot. Rows come from electricity_data.GetModelListDate, one month table
 * per call, and device_info supplies the device ids. The outcome is reported in get_power_load's
 * code and msg fields, and the JSON goes back in an HttpResponseMessage.
 */
using DataServer.Model;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Text;
using System.Web.Http;
using DataServer.api;

namespace MelbeVel.Controllers.api
{
    /// <summary>
    /// Returns the power totals of one distribution room for six consecutive hours, days or months,
    /// as JSON wrapped in a get_power_load object.
    /// </summary>
    public class GetChamberLoadController : ApiController
    {

        /// <summary>
        /// Reads minute rows of power data from a per-month table named by a yyyyMM string; every
        /// branch of Get uses it.
        /// </summary>
        DataServer.BLL.electricity_data bll = new DataServer.BLL.electricity_data();
        /// <summary>
        /// Supplies the device list whose FloorName decides which devices belong to a room.
        /// </summary>
        DataServer.BLL.device_info bll_info = new DataServer.BLL.device_info();
        //type=配电室1.配电室2.配电室3.date 日.月.年
        public HttpResponseMessage Get(string type = "", string date = "")
        {
            // Created before the try so the catch block can still fill code and msg; re.data is
            // set only after all six slots of a branch have finished.
            DataServer.api.get_power_load re = new DataServer.api.get_power_load();
            try
            {
                // Both arguments must be non-empty, or code 201 is returned. If both are present
                // but type matches none of the three rooms, no branch runs and re is serialized
                // with code, msg and data as the constructor left them.
                if (!string.IsNullOrEmpty(date) && !string.IsNullOrEmpty(type))
                {
                    // The three room branches differ only in the FloorName used to pick devices.
                    // The hour, day and month code below is repeated in each, so a change to a
                    // slot rule has to be made three times.
                    if (type == "配电室1")
                    {
                        List<DataServer.api.power_loadData> list = new List<DataServer.api.power_loadData>();
                        // Room 1 takes every device whose FloorName is exactly 科技馆一楼; the match is
                        // an exact string comparison done in memory on the full list.
                        List<device_info> device_info_list = bll_info.GetModelList("").Where(x => x.FloorName == "科技馆一楼").ToList();

                        // Each slot reads the month table of its own window.

                        #region  日数据
                        if (date == "日")
                        {
                            // Slot i covers the clock hour that starts i hours before the current
                            // one, so the first entry holds only the minutes elapsed so far.
                            for (int i = 0; i < 6; i++)
                            {
                                DataServer.api.power_loadData obj = new DataServer.api.power_loadData();
                                int index = i * 60;//每小时
                                string datetime = "";
                                // The label moves the current time back by i*60 minutes and keeps
                                // only the hour; at 14:37, slot 2 is labelled 12:00, which matches
                                // the window computed below.
                                obj.time = DateTime.Now.AddMinutes(-index).ToString("HH:00"); //HH:00;
                                // Formatting to HH:00:00 and parsing back cuts the current time
                                // down to the start of its hour, so 14:37 becomes 14:00.
                                datetime = DateTime.Now.ToString("yyyy-MM-dd HH:00:00");
                                DateTime datetime1 = Convert.ToDateTime(datetime);

                                // With datetime1 at 14:00, slot 0 spans 14:00 to 15:00 and slot 5
                                // spans 09:00 to 10:00. The end is exclusive, so a row stamped
                                // exactly on the hour counts in one slot only. When the hours
                                // cross midnight into the previous month, sdate's yyyyMM selects
                                // that month's table.
                                DateTime sdate = datetime1.AddHours(-i);
                                DateTime edate = datetime1.AddHours(-i + 1);
                                // total is a nullable decimal: if any row's P is null, the lifted
                                // addition makes total null, and it stays null for the rest of the
                                // slot.
                                decimal? total = 0;
                                // total is not reset per device, so it accumulates across all
                                // devices of the room. GetModelListDate is called once per device
                                // per slot, six times the device count in all.
                                foreach (var item in device_info_list)
                                {
                                    //数据格式是分钟数据
                                    List<electricity_data> data = bll.GetModelListDate("", sdate.ToString("yyyyMM")).Where(x => x.DeviceId == item.DeviceId && x.EntireTime >= sdate && x.EntireTime < edate).ToList();
                                    foreach (var data_item in data)
                                    {
                                        total = total + data_item.P;
                                    }
                                    // Assigned after each device, so the last assignment holds the
                                    // room total. With no devices in the room the loop body never
                                    // runs, and P keeps whatever value a new power_loadData has.
                                    obj.P = total;
                                }
                                list.Add(obj);
                            }
                        }
                        #endregion

                        #region  月数据
                        else if (date == "月")
                        {
                            // Covers six calendar days ending today, newest first; today's entry
                            // covers midnight up to now.
                            for (int i = 0; i < 6; i++) //最近6天
                            {

                                DataServer.api.power_loadData obj = new DataServer.api.power_loadData();
                                // The label is the two-digit day followed by 号.
                                string day = DateTime.Now.AddDays(-i).ToString("dd号");
                                obj.time = day;
                                // The window runs from midnight of the slot day to midnight of the
                                // next day. On the 2nd of a month, slot 2 falls on the last day of
                                // the previous month, and sdate's yyyyMM selects that month's
                                // table.
                                DateTime date1 = DateTime.Now.AddDays(-i);
                                string sdate = date1.ToString("yyyy-MM-dd") + " 00:00:00";
                                string edate = date1.AddDays(1).ToString("yyyy-MM-dd") + " 00:00:00";

                                decimal? total = 0;

                                foreach (var item in device_info_list)
                                {
                                    //数据格式是分钟数据
                                    List<electricity_data> data = bll.GetModelListDate("", Convert.ToDateTime(sdate).ToString("yyyyMM")).Where(x => x.DeviceId == item.DeviceId).ToList();//月数据
                                    // Rows are narrowed first to the device and then to the day
                                    // window. Both string bounds are parsed back to DateTime for
                                    // every row compared.
                                    List<electricity_data> data_list = data.Where(x => x.EntireTime >= Convert.ToDateTime(sdate) && x.EntireTime < Convert.ToDateTime(edate)).ToList();
                                    foreach (var data_item in data_list)
                                    {
                                        total = total + data_item.P;

                                    }
                                    // As in the hourly branch, P ends as the running total over
                                    // all devices of the room.
                                    obj.P = total;
                                }
                                list.Add(obj);
                            }
                        }
                        #endregion

                        #region  年数据
                        else if (date == "年")//年数据
                        {
                            for (int i = 0; i < 6; i++)
                            {

                                DataServer.api.power_loadData obj = new DataServer.api.power_loadData();
                                // The label and the window step back one month per slot.
                                string day = DateTime.Now.AddMonths(-i).ToString("MM月");
                                obj.time = day;
                                // Each slot spans one calendar month, from its first day up to the
                                // first day of the next month, the current month first.
                                DateTime date1 = DateTime.Now.AddMonths(-i);
                                string sdate = date1.ToString("yyyy-MM") + "-01 00:00:00";
                                string edate = date1.AddMonths(1).ToString("yyyy-MM") + "-01 00:00:00";

                                decimal? total = 0;

                                foreach (var item in device_info_list)
                                {
                                    //数据格式是分钟数据
                                    List<electricity_data> data = bll.GetModelListDate("", Convert.ToDateTime(sdate).ToString("yyyyMM")).Where(x => x.DeviceId == item.DeviceId).ToList();//月数据
                                    // The window is the whole month of the table read for it, so
                                    // this filter keeps each row in that table whose EntireTime
                                    // lies inside the month.
                                    List<electricity_data> data_list = data.Where(x => x.EntireTime >= Convert.ToDateTime(sdate) && x.EntireTime < Convert.ToDateTime(edate)).ToList();//年数据
                                    foreach (var data_item in data_list)
                                    {
                                        total = total + data_item.P;

                                    }
                                    obj.P = total;
                                }
                                list.Add(obj);
                            }
                        }
                        #endregion

                        // Reached with code 200 even when date is none of 日, 月 or 年; in that case
                        // data is an empty list.
                        re.code = 200;
                        re.msg = "成功";
                        re.data = list;
                    }
                    else if (type == "配电室2")
                    {
                        List<DataServer.api.power_loadData> list = new List<DataServer.api.power_loadData>();
                        // Room 2 picks devices whose FloorName is 科技馆负一层地源热泵; everything else
                        // matches room 1.
                        List<device_info> device_info_list = bll_info.GetModelList("").Where(x => x.FloorName == "科技馆负一层地源热泵").ToList();

                        #region  日数据
                        if (date == "日")
                        {
                            // Uses the same hourly windows as room 1: six clock hours ending with
                            // the current one.
                            for (int i = 0; i < 6; i++)
                            {
                                DataServer.api.power_loadData obj = new DataServer.api.power_loadData();
                                int index = i * 60;//每小时
                                string datetime = "";
                                obj.time = DateTime.Now.AddMinutes(-index).ToString("HH:00"); //HH:00;
                                datetime = DateTime.Now.ToString("yyyy-MM-dd HH:00:00");
                                DateTime datetime1 = Convert.ToDateTime(datetime);

                                DateTime sdate = datetime1.AddHours(-i);
                                DateTime edate = datetime1.AddHours(-i + 1);
                                decimal? total = 0;
                                foreach (var item in device_info_list)
                                {
                                    //数据格式是分钟数据
                                    List<electricity_data> data = bll.GetModelListDate("", sdate.ToString("yyyyMM")).Where(x => x.DeviceId == item.DeviceId && x.EntireTime >= sdate && x.EntireTime < edate).ToList();
                                    foreach (var data_item in data)
                                    {
                                        total = total + data_item.P;
                                    }
                                    obj.P = total;
                                }
                                list.Add(obj);
                            }
                        }
                        #endregion

                        #region  月数据
                        else if (date == "月")
                        {
                            for (int i = 0; i < 6; i++) //最近6天
                            {

                                DataServer.api.power_loadData obj = new DataServer.api.power_loadData();
                                string day = DateTime.Now.AddDays(-i).ToString("dd号");
                                obj.time = day;
                                DateTime date1 = DateTime.Now.AddDays(-i);
                                string sdate = date1.ToString("yyyy-MM-dd") + " 00:00:00";
                                string edate = date1.AddDays(1).ToString("yyyy-MM-dd") + " 00:00:00";

                                decimal? total = 0;

                                foreach (var item in device_info_list)
                                {
                                    //数据格式是分钟数据
                                    List<electricity_data> data = bll.GetModelListDate("", Convert.ToDateTime(sdate).ToString("yyyyMM")).Where(x => x.DeviceId == item.DeviceId).ToList();//月数据
                                    List<electricity_data> data_list = data.Where(x => x.EntireTime >= Convert.ToDateTime(sdate) && x.EntireTime < Convert.ToDateTime(edate)).ToList();
                                    foreach (var data_item in data_list)
                                    {
                                        total = total + data_item.P;

                                    }
                                    obj.P = total;
                                }
                                list.Add(obj);
                            }
                        }
                        #endregion

                        #region  年数据
                        else if (date == "年")//年数据
                        {
                            // Covers six calendar months ending with the current one. AddMonths
                            // clamps the day, but only year and month are used, so from the 31st
                            // it still steps back exactly one month.
                            for (int i = 0; i < 6; i++)
                            {

                                DataServer.api.power_loadData obj = new DataServer.api.power_loadData();
                                string day = DateTime.Now.AddMonths(-i).ToString("MM月");
                                obj.time = day;
                                DateTime date1 = DateTime.Now.AddMonths(-i);
                                string sdate = date1.ToString("yyyy-MM") + "-01 00:00:00";
                                string edate = date1.AddMonths(1).ToString("yyyy-MM") + "-01 00:00:00";

                                decimal? total = 0;
                                foreach (var item in device_info_list)
                                {
                                    //数据格式是分钟数据
                                    List<electricity_data> data = bll.GetModelListDate("", Convert.ToDateTime(sdate).ToString("yyyyMM")).Where(x => x.DeviceId == item.DeviceId).ToList();//月数据
                                    List<electricity_data> data_list = data.Where(x => x.EntireTime >= Convert.ToDateTime(sdate) && x.EntireTime < Convert.ToDateTime(edate)).ToList();//年数据
                                    foreach (var data_item in data_list)
                                    {
                                        total = total + data_item.P;

                                    }
                                    obj.P = total;
                                }
                                list.Add(obj);
                            }
                        }
                        #endregion
                        re.code = 200;
                        re.msg = "成功";
                        re.data = list;
                    }
                    else if (type == "配电室3")
                    {
                        List<DataServer.api.power_loadData> list = new List<DataServer.api.power_loadData>();
                        // Room 3 picks devices whose FloorName is 图书馆一楼; the slot logic below is
                        // the same as for the other rooms.
                        List<device_info> device_info_list = bll_info.GetModelList("").Where(x => x.FloorName == "图书馆一楼").ToList();


                        #region  日数据
                        if (date == "日")
                        {
                            for (int i = 0; i < 6; i++)
                            {
                                DataServer.api.power_loadData obj = new DataServer.api.power_loadData();
                                int index = i * 60;//每小时
                                string datetime = "";
                                obj.time = DateTime.Now.AddMinutes(-index).ToString("HH:00"); //HH:00;
                                datetime = DateTime.Now.ToString("yyyy-MM-dd HH:00:00");
                                DateTime datetime1 = Convert.ToDateTime(datetime);

                                DateTime sdate = datetime1.AddHours(-i);
                                DateTime edate = datetime1.AddHours(-i + 1);
                                decimal? total = 0;
                                foreach (var item in device_info_list)
                                {
                                    //数据格式是分钟数据
                                    List<electricity_data> data = bll.GetModelListDate("", sdate.ToString("yyyyMM")).Where(x => x.DeviceId == item.DeviceId && x.EntireTime >= sdate && x.EntireTime < edate).ToList();
                                    foreach (var data_item in data)
                                    {
                                        total = total + data_item.P;
                                    }
                                    obj.P = total;
                                }
                                list.Add(obj);
                            }
                        }
                        #endregion

                        #region  月数据
                        else if (date == "月")
                        {
                            for (int i = 0; i < 6; i++) //最近6天
                            {

                                DataServer.api.power_loadData obj = new DataServer.api.power_loadData();
                                string day = DateTime.Now.AddDays(-i).ToString("dd号");
                                obj.time = day;
                                DateTime date1 = DateTime.Now.AddDays(-i);
                                string sdate = date1.ToString("yyyy-MM-dd") + " 00:00:00";
                                string edate = date1.AddDays(1).ToString("yyyy-MM-dd") + " 00:00:00";

                                decimal? total = 0;

                                foreach (var item in device_info_list)
                                {
                                    //数据格式是分钟数据
                                    List<electricity_data> data = bll.GetModelListDate("", Convert.ToDateTime(sdate).ToString("yyyyMM")).Where(x => x.DeviceId == item.DeviceId).ToList();//月数据
                                    List<electricity_data> data_list = data.Where(x => x.EntireTime >= Convert.ToDateTime(sdate) && x.EntireTime < Convert.ToDateTime(edate)).ToList();
                                    foreach (var data_item in data_list)
                                    {
                                        total = total + data_item.P;

                                    }
                                    obj.P = total;
                                }
                                list.Add(obj);
                            }
                        }
                        #endregion

                        #region  年数据
                        else if (date == "年")//年数据
                        {
                            for (int i = 0; i < 6; i++)
                            {

                                DataServer.api.power_loadData obj = new DataServer.api.power_loadData();
                                string day = DateTime.Now.AddMonths(-i).ToString("MM月");
                                obj.time = day;
                                DateTime date1 = DateTime.Now.AddMonths(-i);
                                string sdate = date1.ToString("yyyy-MM") + "-01 00:00:00";
                                // edate is the first day of the following month, so December's
                                // window ends on January 1 of the next year.
                                string edate = date1.AddMonths(1).ToString("yyyy-MM") + "-01 00:00:00";

                                decimal? total = 0;
                                foreach (var item in device_info_list)
                                {
                                    //数据格式是分钟数据
                                    List<electricity_data> data = bll.GetModelListDate("", Convert.ToDateTime(sdate).ToString("yyyyMM")).Where(x => x.DeviceId == item.DeviceId).ToList();//月数据
                                    List<electricity_data> data_list = data.Where(x => x.EntireTime >= Convert.ToDateTime(sdate) && x.EntireTime < Convert.ToDateTime(edate)).ToList();//年数据
                                    foreach (var data_item in data_list)
                                    {
                                        total = total + data_item.P;

                                    }
                                    obj.P = total;
                                }
                                list.Add(obj);
                            }
                        }
                        #endregion
                        re.code = 200;
                        re.msg = "成功";
                        re.data = list;
                    }
                }
                else
                {
                    // Code 201 marks a missing type or date, and no data is attached.
                    re.code = 201;
                    re.msg = "参数为空";
                }
            }
            catch (Exception ex)
            {
                // Any exception from the data layer or from parsing ends the request here, with
                // code 500 and the exception message appended. No list is attached, because
                // re.data is assigned only after a branch completes.
                re.code = 500;
                re.msg = "失败，" + ex.Message;
            }
            // The codes above appear only in the JSON body. The HttpResponseMessage is built
            // without setting a status, so it keeps its default OK status for every outcome.
            HttpResponseMessage result = new HttpResponseMessage
            {
                Content = new StringContent(JsonConvert.SerializeObject(re), Encoding.GetEncoding("UTF-8"), "application/json")
            };
            return result;

        }
    }
}
