/*
 * Serves a per-room electricity report: for each device on the floor that the requested room maps
 * to, it reports how much the meter reading (EH) has grown since midnight yesterday, and whether
 * the device is running. Before any query, it makes sure this month's electricity_data table
 * exists, and in each room branch it also makes sure yesterday's month table exists. Each device's
 * current value comes from the record stamped at the current whole hour in this month's table. Its
 * baseline comes from the record stamped at yesterday's midnight in yesterday's month table. The
 * result is wrapped in get_equipment_monitoring and always sent back as JSON.
 */
using DataServer.api;
using DataServer.Model;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Configuration;
using System.Linq;
using System.Net.Http;
using System.Text;
using System.Web.Http;
using static DataServer.api.tongyong;

namespace MelbeVel.Controllers.api
{
    public class GetEquipmentMonitoringController : ApiController
    {
        /// <summary>
        /// Web API creates a new controller for each request, so these two BLL objects belong to
        /// one request only. bll handles the monthly electricity tables and bll_info lists devices.
        /// </summary>
        DataServer.BLL.electricity_data bll = new DataServer.BLL.electricity_data();
        DataServer.BLL.device_info bll_info = new DataServer.BLL.device_info();
        /// <summary>
        /// type picks the room, and each room is tied to one FloorName. A non-empty type that
        /// matches no room returns jg with its code, msg and data as constructed, because no branch
        /// sets them.
        /// </summary>
        public HttpResponseMessage Get(string type = "")
        {
            get_equipment_monitoring jg = new get_equipment_monitoring();

            #region 是否有表，没有就创建
            // This runs before the try block. If the AppSettings key is missing or the table check
            // fails, the exception escapes instead of becoming a code-500 response.
            string database = ConfigurationManager.AppSettings["MySQLDataBase"].ToString();
            // The suffix is the current year and month, so the table name is electricity_data_
            // followed by six digits.
            string nowtime = DateTime.Now.ToString("yyyyMM");
            bool ishave = bll.IsExistsTable(database, "electricity_data_" + nowtime);
            if (!ishave)
            {
                bll.CreateTable(nowtime);
            }
            #endregion

            try
            {
                // A null or empty type skips all room work and yields code 201.
                if (!string.IsNullOrEmpty(type))
                {
                    List<equipment_monitoringData> sdd = new List<equipment_monitoringData>();
                    //实时记录
                    if (type == "配电室1")
                    {
                        //配电室1
                        #region 昨天时间值
                        DateTime time = DateTime.Now;
                        // The time is cut down to the whole hour, so it only matches records whose
                        // EntireTime is stamped exactly on the hour.
                        string ztime = time.ToString("yyyy-MM-dd HH:00:00");
                        // Yesterday at 00:00:00 is the baseline reading that the current value is
                        // measured against.
                        string stime = time.AddDays(-1).ToString("yyyy-MM-dd 00:00:00");
                        // "yyy" pads the year to at least three digits, so for a four-digit year
                        // it gives the same suffix as yyyyMM. On the first day of a month this is
                        // the previous month's table, not nowtime.
                        string nowtime1 = time.AddDays(-1).ToString("yyyMM");
                        // Yesterday's table is created if it is absent, so that the baseline query
                        // below reads an empty table instead of a missing one.
                        bool ishave1 = bll.IsExistsTable(database, "electricity_data_" + nowtime1);
                        if (!ishave1)
                        {
                            bll.CreateTable(nowtime1);
                        }
                        #endregion

                        #region 当前
                        // Every device is loaded and then filtered in memory by floor name. The
                        // order of the resulting list decides the serial numbers.
                        List<device_info> devices = bll_info.GetModelList("").Where(x => x.FloorName == "科技馆一楼").ToList();
                        int num = 0;
                        foreach (device_info item in devices)
                        {
                            num++;
                            // The whole current-month table is loaded again for each device and
                            // filtered in memory. Convert.ToDateTime parses ztime back so that it
                            // can be compared with EntireTime.
                            List<electricity_data> thislist = bll.GetModelListDate("",nowtime).Where(x => x.DeviceId == item.DeviceId && x.EntireTime == Convert.ToDateTime(ztime)).ToList();
                            equipment_monitoringData model = new equipment_monitoringData();
                            model.SerialNumber = num;
                            decimal? nowEH = 0;
                            model.DeviceName = item.DeviceName;
                            // If several records match, the last one wins. If none match, nowEH
                            // stays 0.
                            foreach (electricity_data s in thislist)
                            {
                                nowEH = s.EH;
                            }
                            #endregion

                            #region 昨天
                            List<electricity_data> thislists = bll.GetModelListDate("", nowtime1).Where(x => x.DeviceId == item.DeviceId && x.EntireTime == Convert.ToDateTime(stime)).ToList();
                            decimal? yesterdayEH = 0;
                            foreach (electricity_data s in thislists)
                            {
                                yesterdayEH = s.EH;
                            }
                            // Example: a current-hour EH of 1520.5 and a midnight baseline of
                            // 1480.0 give 40.5. A missing record on either side counts as 0. A
                            // null EH makes the difference null, and because null == 0 is false,
                            // the device is then marked 1.
                            model.EH = nowEH - yesterdayEH;
                            // Zero growth since yesterday's midnight counts as idle (0). Any other
                            // value, including a negative one, counts as active (1).
                            if (model.EH == 0)
                            {
                                model.DeviceState = 0;
                            }
                            else
                            {
                                model.DeviceState = 1;
                            }
                            sdd.Add(model);
                            #endregion
                        }

                        jg.code = 200;
                        jg.msg = "成功";
                        jg.data = sdd;

                    }
                    else if (type == "配电室2")
                    {
                        //配电室2
                        #region 昨天时间值
                        DateTime time = DateTime.Now;
                        string ztime = time.ToString("yyyy-MM-dd HH:00:00");
                        string stime = time.AddDays(-1).ToString("yyyy-MM-dd 00:00:00");
                        string nowtime1 = time.AddDays(-1).ToString("yyyMM");
                        bool ishave1 = bll.IsExistsTable(database, "electricity_data_" + nowtime1);
                        if (!ishave1)
                        {
                            bll.CreateTable(nowtime1);
                        }
                        #endregion

                        #region 当前
                        // This branch works the same way as the first room, but for a different
                        // floor. Its serial number and name are assigned after the queries instead
                        // of before.
                        List<device_info> devices = bll_info.GetModelList("").Where(x => x.FloorName == "科技馆负一层地源热泵").ToList();
                        int num = 0;
                        foreach (device_info item in devices)
                        {
                            num++;
                            // The current-month table is re-read for every device, just as in the
                            // first branch.
                            List<electricity_data> thislist = bll.GetModelListDate("",nowtime).Where(x => x.DeviceId == item.DeviceId && x.EntireTime == Convert.ToDateTime(ztime)).ToList();
                            equipment_monitoringData model = new equipment_monitoringData();
                            decimal? nowEH = 0;

                            foreach (electricity_data s in thislist)
                            {
                                nowEH = s.EH;
                            }
                            #endregion

                            #region 昨天
                            List<electricity_data> thislists = bll.GetModelListDate("",nowtime1).Where(x => x.DeviceId == item.DeviceId && x.EntireTime == Convert.ToDateTime(stime)).ToList();
                            decimal? yesterdayEH = 0;

                            foreach (electricity_data s in thislists)
                            {
                                yesterdayEH = s.EH;
                            }
                            model.SerialNumber = num;
                            model.DeviceName = item.DeviceName;
                            model.EH = nowEH - yesterdayEH;
                            // The state rule is the same: a difference of exactly zero gives state
                            // 0, and anything else gives 1.
                            if (model.EH == 0)
                            {
                                model.DeviceState = 0;
                            }
                            else
                            {
                                model.DeviceState = 1;
                            }

                            sdd.Add(model);
                            #endregion
                        }

                        jg.code = 200;
                        jg.msg = "成功";
                        jg.data = sdd;
                    }
                    else if (type == "配电室3")
                    {
                        //配电室3
                        #region 昨天时间值
                        DateTime time = DateTime.Now;
                        string ztime = time.ToString("yyyy-MM-dd HH:00:00");
                        string stime = time.AddDays(-1).ToString("yyyy-MM-dd 00:00:00");
                        string nowtime1 = time.AddDays(-1).ToString("yyyMM");
                        bool ishave1 = bll.IsExistsTable(database, "electricity_data_" + nowtime1);
                        if (!ishave1)
                        {
                            bll.CreateTable(nowtime1);
                        }
                        #endregion

                        #region 当前
                        // This is the third room's floor filter. The rest of the branch repeats
                        // the same two-query, difference-and-state pattern.
                        List<device_info> devices = bll_info.GetModelList("").Where(x => x.FloorName == "图书馆一楼").ToList();
                        int num = 0;
                        foreach (device_info item in devices)
                        {
                            List<electricity_data> thislist = bll.GetModelListDate("",nowtime).Where(x => x.DeviceId == item.DeviceId && x.EntireTime == Convert.ToDateTime(ztime)).ToList();
                            equipment_monitoringData model = new equipment_monitoringData();
                            decimal? nowEH = 0;

                            foreach (electricity_data s in thislist)
                            {
                                nowEH = s.EH;
                            }
                            #endregion

                            #region 昨天time
                            List<electricity_data> thislists = bll.GetModelListDate("", nowtime1).Where(x => x.DeviceId == item.DeviceId && x.EntireTime == Convert.ToDateTime(stime)).ToList();
                            decimal? yesterdayEH = 0;
                            foreach (electricity_data s in thislists)
                            {
                                yesterdayEH = s.EH;
                            }
                            // num is not incremented at the top of this loop, so the pre-increment
                            // here makes serial numbers start at 1, as in the other branches.
                            model.SerialNumber = ++num;
                            model.DeviceName = item.DeviceName;
                            model.EH = nowEH - yesterdayEH;
                            if (model.EH == 0)
                            {
                                model.DeviceState = 0;
                            }
                            else
                            {
                                model.DeviceState = 1;
                            }
                            sdd.Add(model);
                            #endregion
                        }

                        jg.code = 200;
                        jg.msg = "成功";
                        jg.data = sdd;
                    }

                }
                else
                {
                    // Code 201 marks a missing type, and data is left unset.
                    jg.code = 201;
                    jg.msg = "参数为空";
                }
            }
            catch (Exception e)
            {
                // Any exception inside the try, including database or parse errors, is reported as
                // code 500 with the exception message appended.
                jg.code = 500;
                jg.msg = "失败，" + e.Message;
            }

            // The HTTP status stays at the default 200 OK whatever jg.code says. Callers must read
            // code and msg from the JSON body, which is serialized with Newtonsoft and sent as
            // UTF-8 application/json.
            HttpResponseMessage result = new HttpResponseMessage { Content = new StringContent(JsonConvert.SerializeObject(jg), Encoding.GetEncoding("UTF-8"), "application/json") };
            return result;
        }
    }
}
