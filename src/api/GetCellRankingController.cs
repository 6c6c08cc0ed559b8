/*
 * Ranks the devices on one floor by electricity use since the start of yesterday. The type query
 * value picks the floor: 配电室1, 配电室2 and 配电室3 each map to a FloorName, and each branch repeats the
 * same steps. For every device on that floor, EH is the reading at the current whole hour, taken
 * from this month's table, minus the reading at 00:00 yesterday, taken from yesterday's month's
 * table. Devices are then sorted by that difference, largest first. Results go out as UTF-8 JSON
 * in a get_cell_ranking envelope with code 200, 201 for an empty type, or 500 with the exception
 * message.
 */
using DataServer.api;
using DataServer.BLL;
using DataServer.Model;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Configuration;
using System.Linq;
using System.Net.Http;
using System.Text;
using System.Web.Http;

namespace MelbeVel.Controllers.api
{
    public class GetCellRankingController : ApiController
    {
        private DataServer.BLL.electricity_data bll = new DataServer.BLL.electricity_data();
        private DataServer.BLL.device_info bll_info = new DataServer.BLL.device_info();
        public HttpResponseMessage Get(string type = "")
        {
            get_cell_ranking ss = new get_cell_ranking();
            // This setting read and the table check below run before the try, so a missing setting
            // or a database failure here throws out of the action instead of producing code 500.
            string appDB = ConfigurationManager.AppSettings["MySQLDataBase"].ToString();

            // tableName is the current month; ztime below always falls in it, so end readings are
            // read from this table.
            string tableName = DateTime.Now.ToString("yyyyMM");
            var IsExistsTable = bll.IsExistsTable(appDB, "electricity_data_" + tableName);
            if (!IsExistsTable)
            {
                bll.CreateTable(tableName);
            }
            try
            {
                if (!string.IsNullOrEmpty(type))
                {
                    List<cell_rankingData> data_list = new List<cell_rankingData>();

                    // A non-empty type other than these three matches no branch, so ss keeps its
                    // defaults: code, msg and data are never assigned.
                    if (type == "配电室1")
                    {
                        #region 科技馆一楼
                        DateTime nowDay = DateTime.Now;
                        // ztime drops minutes and seconds: at 14:37 it is 14:00 today, while stime
                        // is 00:00 yesterday, so the window covers 38 hours.
                        string ztime = nowDay.ToString("yyyy-MM-dd HH:00:00");
                        string stime = nowDay.AddDays(-1).ToString("yyyy-MM-dd 00:00:00");
                        // The table is picked from yesterday's month to match stime, which can
                        // differ from tableName.
                        string tableName2 = nowDay.AddDays(-1).ToString("yyyMM");
                        var IsExistsTable1 = bll.IsExistsTable(appDB, "electricity_data_" + tableName2);
                        if (!IsExistsTable1)
                        {
                            bll.CreateTable(tableName2);
                        }
                        // Devices are filtered by exact floor name; a floor with no devices yields
                        // code 200 and an empty list.
                        var device_info = bll_info.GetModelList("").Where(x => x.FloorName == "科技馆一楼").ToList();
                        foreach (var item in device_info)
                        {
                            // A match needs EntireTime to equal ztime exactly, so a reading
                            // stamped at another minute of the hour is not found.
                            var model = bll.GetModelListDate("", tableName).Where(x => x.DeviceId == item.DeviceId && x.EntireTime == Convert.ToDateTime(ztime)).ToList();
                            cell_rankingData data = new cell_rankingData();
                            decimal? kc = null;
                            // If several rows match, the last one wins; readings are not summed.
                            // With no rows, kc stays null.
                            foreach (var dItem in model)
                            {
                                // CellName is set only when a row matches, so a device with no
                                // reading at either time is listed with a null name.
                                data.CellName = item.DeviceName;
                                kc = dItem.EH;
                            }
                            var model2 = bll.GetModelListDate("", tableName2).Where(x => x.DeviceId == item.DeviceId && x.EntireTime == Convert.ToDateTime(stime)).ToList();
                            // A missing start reading leaves kc2 null, so EH is null and the
                            // device sorts last.
                            decimal? kc2 = null;
                            foreach (var dItem in model2)
                            {
                                data.CellName = item.DeviceName;
                                kc2 = dItem.EH;
                            }
                            // Example: an end reading of 1520.5 and a start reading of 1490.0 give
                            // EH 30.5; a null on either side gives null.
                            data.EH = kc - kc2;
                            data_list.Add(data);
                        }
                        // Largest use comes first, and devices with equal EH keep their
                        // device-list order because OrderByDescending is a stable sort.
                        var list = data_list.OrderByDescending(x => x.EH).ToList();
                        ss.code = 200;
                        ss.msg = "成功";
                        ss.data = list;
                        #endregion
                    }
                    else if (type == "配电室2")
                    {
                        #region 科技馆负一层地源热泵
                        // Same steps as the 配电室1 branch, only for the floor named below; a change
                        // to one branch has to be copied to the other two.
                        DateTime nowDay = DateTime.Now;
                        string ztime = nowDay.ToString("yyyy-MM-dd HH:00:00");
                        string stime = nowDay.AddDays(-1).ToString("yyyy-MM-dd 00:00:00");
                        string tableName2 = nowDay.AddDays(-1).ToString("yyyMM");
                        var IsExistsTable1 = bll.IsExistsTable(appDB, "electricity_data_" + tableName2);
                        if (!IsExistsTable1)
                        {
                            bll.CreateTable(tableName2);
                        }
                        var device_info = bll_info.GetModelList("").Where(x => x.FloorName == "科技馆负一层地源热泵").ToList();
                        foreach (var item in device_info)
                        {
                            var model = bll.GetModelListDate("", tableName).Where(x => x.DeviceId == item.DeviceId && x.EntireTime == Convert.ToDateTime(ztime)).ToList();
                            cell_rankingData data = new cell_rankingData();
                            // Takes the last matching row, defaulting to null when there are no rows.
                            decimal? kc = null;
                            foreach (var dItem in model)
                            {
                                data.CellName = item.DeviceName;
                                kc = dItem.EH;
                            }
                            var model2 = bll.GetModelListDate("", tableName2).Where(x => x.DeviceId == item.DeviceId && x.EntireTime == Convert.ToDateTime(stime)).ToList();
                            decimal? kc2 = null;
                            foreach (var dItem in model2)
                            {
                                data.CellName = item.DeviceName;
                                kc2 = dItem.EH;
                            }
                            // As in the first branch, a missing start or end reading leaves EH
                            // null for this device.
                            data.EH = kc - kc2;
                            data_list.Add(data);
                        }
                        var list = data_list.OrderByDescending(x => x.EH).ToList();
                        ss.code = 200;
                        ss.msg = "成功";
                        ss.data = list;
                        #endregion
                    }
                    else if (type == "配电室3")
                    {
                        #region 图书馆一楼
                        // Third copy of the ranking steps, selecting devices on 图书馆一楼.
                        DateTime nowDay = DateTime.Now;
                        string ztime = nowDay.ToString("yyyy-MM-dd HH:00:00");
                        string stime = nowDay.AddDays(-1).ToString("yyyy-MM-dd 00:00:00");
                        string tableName2 = nowDay.AddDays(-1).ToString("yyyMM");
                        var IsExistsTable1 = bll.IsExistsTable(appDB, "electricity_data_" + tableName2);
                        if (!IsExistsTable1)
                        {
                            bll.CreateTable(tableName2);
                        }
                        var device_info = bll_info.GetModelList("").Where(x => x.FloorName == "图书馆一楼").ToList();
                        foreach (var item in device_info)
                        {
                            var model = bll.GetModelListDate("", tableName).Where(x => x.DeviceId == item.DeviceId && x.EntireTime == Convert.ToDateTime(ztime)).ToList();
                            cell_rankingData data = new cell_rankingData();
                            decimal? kc = null;
                            foreach (var dItem in model)
                            {
                                data.CellName = item.DeviceName;
                                kc = dItem.EH;
                            }
                            var model2 = bll.GetModelListDate("", tableName2).Where(x => x.DeviceId == item.DeviceId && x.EntireTime == Convert.ToDateTime(stime)).ToList();
                            decimal? kc2 = null;
                            foreach (var dItem in model2)
                            {
                                data.CellName = item.DeviceName;
                                kc2 = dItem.EH;
                            }
                            data.EH = kc - kc2;
                            data_list.Add(data);
                        }
                        var list = data_list.OrderByDescending(x => x.EH).ToList();
                        ss.code = 200;
                        ss.msg = "成功";
                        ss.data = list;
                        #endregion
                    }
                }
                else
                {
                    // A missing type binds to the default empty string, so omitting the parameter
                    // gives code 201 and no data.
                    ss.code = 201;
                    ss.msg = "参数为空";
                }
            }
            catch (Exception ex)
            {
                // Any failure after the first table check, including device or reading lookups, is
                // reported as code 500 with its message, and data is not assigned.
                ss.code = 500;
                ss.msg = "失败，" + ex.Message;
            }

            // The HTTP status is never set, so it keeps the HttpResponseMessage default of 200 OK;
            // callers must read the outcome from the JSON code field.
            HttpResponseMessage response = new HttpResponseMessage
            {
                Content = new StringContent(JsonConvert.SerializeObject(ss), Encoding.GetEncoding("UTF-8"), "application/json")
            };

            return response;
        }

    }
}
