/*
 * Web API GET endpoint that totals today's lighting power readings for each of three buildings and
 * returns them as JSON. Before reading, it makes sure the monthly electricity_data tables exist
 * for the current month, the two months before it, and December of each of the two previous years.
 * Devices are picked by matching a lighting keyword in DeviceName and a building name in
 * FloorName. Readings for each building's devices are summed from the current month's table only.
 * Any exception becomes a code-500 body instead of a thrown error.
 */
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Text;
using System.Web;
using System.Web.Http;
using DataServer.api;
using System.Configuration;
using DataServer.Model;

namespace MelbeVel.Controllers.api
{
    public class GetBuildingLightingController : ApiController
    {
        /// <summary>
        /// Data access for the monthly electricity_data_yyyyMM tables: table checks, table creation
        /// and reading records.
        /// </summary>
        DataServer.BLL.electricity_data bll = new DataServer.BLL.electricity_data();
        /// <summary>
        /// Device catalogue, used only to find which device IDs belong to each building.
        /// </summary>
        DataServer.BLL.device_info bll_info = new DataServer.BLL.device_info();
        public HttpResponseMessage Get()
        {
            get_building_lighting result = new get_building_lighting();
            HttpResponseMessage httpResponseMessage;
            try
            {
                List<building_lightingData> listData = new List<building_lightingData>();
                // A missing MySQLDataBase setting makes ToString throw a NullReferenceException,
                // which the catch below reports as code 500.
                string _MySQLDataBase = ConfigurationManager.AppSettings["MySQLDataBase"].ToString();
                string tableName = DateTime.Now.ToString("yyyyMM");
                // Each table is checked before it is created, so repeated calls and overlapping
                // names do no harm. In January, the previous month is the same December table as
                // the one checked below.
                bool orExistsTable = bll.IsExistsTable(_MySQLDataBase, "electricity_data_" + tableName);
                if (!orExistsTable)
                {
                    bll.CreateTable(tableName);
                }
                DateTime dateTime = DateTime.Now;
                dateTime = dateTime.AddMonths(-1);
                string tableNamex = dateTime.ToString("yyyyMM");
                bool orExistsTablex = bll.IsExistsTable(_MySQLDataBase, "electricity_data_" + tableNamex);
                if (!orExistsTablex)
                {
                    bll.CreateTable(tableNamex);
                }
                dateTime = DateTime.Now;
                dateTime = dateTime.AddMonths(-2);
                string tableNamez = dateTime.ToString("yyyyMM");
                bool orExistsTablez = bll.IsExistsTable(_MySQLDataBase, "electricity_data_" + tableNamez);
                if (!orExistsTablez)
                {
                    bll.CreateTable(tableNamez);
                }
                dateTime = DateTime.Now;
                dateTime = dateTime.AddYears(-1);
                // Only "yyyy" is a date pattern here and "12" is copied as-is, so this names
                // December of the year before.
                string tableNamexx = dateTime.ToString("yyyy12");
                bool orExistsTablexx = bll.IsExistsTable(_MySQLDataBase, "electricity_data_" + tableNamexx);
                if (!orExistsTablexx)
                {
                    bll.CreateTable(tableNamexx);
                }
                dateTime = DateTime.Now;
                dateTime = dateTime.AddYears(-2);
                string tableNamexxs = dateTime.ToString("yyyy12");
                bool orExistsTablexxs = bll.IsExistsTable(_MySQLDataBase, "electricity_data_" + tableNamexxs);
                if (!orExistsTablexxs)
                {
                    bll.CreateTable(tableNamexxs);
                }
                // Each call loads the whole device list and filters it in memory.
                var caiji = bll_info.GetModelList("").Where(x=> x.DeviceName.Contains("照明") && x.FloorName.Contains("科技馆")).ToList();
                var caiji2 = bll_info.GetModelList("").Where(x => x.DeviceName.Contains("照明") && x.FloorName.Contains("少年宫")).ToList();
                var caiji3 = bll_info.GetModelList("").Where(x => x.DeviceName.Contains("照明") && x.FloorName.Contains("图书馆")).ToList();
                // The window runs from today's midnight up to, but not including, the next
                // midnight, so only readings from today are counted.
                string sdate = DateTime.Now.ToString("yyyy-MM-dd 00:00:00");
                string edate = DateTime.Now.AddDays(1).ToString("yyyy-MM-dd 00:00:00");

                building_lightingData b1 = new building_lightingData();
                b1.BuildingName = "科技馆";
                // If no lighting device matches this building, the loop never runs and
                // BuildingValue keeps its default while the entry is still added.
                // Because the sum is nullable, a single null P makes it null, and it stays
                // null for the rest of the loop.
                decimal? dis = 0;
                foreach (var item in caiji)
                {
                    //根据日期
                    var list = bll.GetModelListDate("", tableName).Where(x => x.DeviceId == item.DeviceId && x.EntireTime >= Convert.ToDateTime(sdate) && x.EntireTime < Convert.ToDateTime(edate));
                    foreach (var itemw in list.ToList()) {
                        dis += itemw.P;
                    }
                    // This runs once per device, but dis keeps adding across devices, so the final
                    // value is the total for all of the building's devices.
                    b1.BuildingValue = dis;
                }
                listData.Add(b1);

                building_lightingData b2 = new building_lightingData();
                b2.BuildingName = "少年宫";
                // Reset so the second building's total does not include the first building's
                // readings.
                dis = 0;
                foreach (var item in caiji2)
                {
                    //根据日期
                    var list = bll.GetModelListDate("", tableName).Where(x => x.DeviceId == item.DeviceId && x.EntireTime >= Convert.ToDateTime(sdate) && x.EntireTime < Convert.ToDateTime(edate));
                    foreach (var itemw in list.ToList())
                    {
                        dis += itemw.P;
                    }
                    b2.BuildingValue = dis;
                }
                listData.Add(b2);

                building_lightingData b3 = new building_lightingData();
                b3.BuildingName = "图书馆";
                // Reset so the third building's total includes only its own devices.
                dis = 0;
                foreach (var item in caiji3)
                {
                    //根据日期
                    var list = bll.GetModelListDate("", tableName).Where(x => x.DeviceId == item.DeviceId && x.EntireTime >= Convert.ToDateTime(sdate) && x.EntireTime < Convert.ToDateTime(edate));
                    foreach (var itemw in list.ToList())
                    {
                        dis += itemw.P;
                    }
                    b3.BuildingValue = dis;
                }
                listData.Add(b3);

                // The list always holds the three buildings in the same fixed order, even when
                // some have no devices.
                result.code = 200;
                result.msg = "成功";
                result.data = listData;
            }
            catch (Exception ex)
            {
                // data is not set on failure, and msg is the failure text followed by the
                // exception message.
                result.code = 500;
                result.msg = "失败，" + ex.Message;
            }
            // The status code is never set, so it stays at the default 200 OK; failure shows only
            // in the code field of the JSON body.
            httpResponseMessage = new HttpResponseMessage { Content = new StringContent(JsonConvert.SerializeObject(result), Encoding.GetEncoding("UTF-8"), "application/json") };
            return httpResponseMessage;
        }
    }
}
