/*
 * Reports today's and yesterday's energy use for the devices on floor "科技馆负一层地源热泵" as one record.
 * It first makes sure the month tables for today and for one day back exist. It then sums the EH
 * readings of every matching device at three instants: the current hour, today's 00:00 and
 * yesterday's 00:00. The two differences between these sums become the record's values, and any
 * error is folded into code 500 inside the JSON body.
 */
using DataServer;
using DataServer.api;
using DataServer.BLL;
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
    /// <summary>
    /// 当日用电
    /// </summary>
    public class GetDailyElectricityController : ApiController
    {
        device_info bll_info = new device_info();
        electricity_data bll = new electricity_data();
        /// <summary>
        /// Returns one record for devices on floor "科技馆负一层地源热泵". CurrentDate is the EH total at the
        /// current hour minus the EH total at today's 00:00. YesterDay is that 00:00 total minus
        /// the 00:00 total one day back.
        /// </summary>
        public HttpResponseMessage Get()
        {
            get_daily_electricity result = new get_daily_electricity();
            try
            {
                List<daily_electricityData> list = new List<daily_electricityData>();
                string month = DateTime.Now.ToString("yyyyMM");
                // lastmonth is the month of yesterday, so it equals month except on the first day
                // of a month, when yesterday's 00:00 row lives in the previous month's table.
                string lastmonth = DateTime.Now.AddDays(-1).ToString("yyyyMM");
                string database = ConfigurationManager.AppSettings["MySQLDataBase"].ToString();
                // Missing tables are created before any read, so the queries below run against
                // tables that exist.
                bool isExist1 = bll.IsExistsTable(database, "electricity_data_" + month);
                if (isExist1 == false)
                {
                    bll.CreateTable(month);
                }
                bool isExist = bll.IsExistsTable(database, "electricity_data_" + lastmonth);
                if (isExist == false)
                {
                    bll.CreateTable(lastmonth);
                }
                // date is cut to the start of the hour. At 00:xx, date equals dates, so
                // CurrentDate comes out as 0.
                string date = DateTime.Now.ToString("yyyy-MM-dd HH:00:00");
                string dates = DateTime.Now.ToString("yyyy-MM-dd 00:00:00");
                string datez = DateTime.Now.AddDays(-1).ToString("yyyy-MM-dd 00:00:00");
                var allList = bll_info.GetModelList("").Where(x => x.FloorName == "科技馆负一层地源热泵").ToList();
                // The totals start at 0. Rows are matched by exact timestamp equality, so a device
                // with no row at one of the instants adds nothing to that sum.
                decimal? nowTotal = 0;
                decimal? todayTotal = 0;
                decimal? yesterdayTotal = 0;
                foreach (var aitem in allList)
                {
                    // The month table is read and filtered in memory once per instant for each
                    // device, so three reads per device.
                    var zhs = bll.GetModelListDate("", month).Where(x => x.DeviceId == aitem.DeviceId && x.EntireTime == Convert.ToDateTime(date)).ToList();
                    foreach (var item in zhs)
                    {
                        nowTotal = nowTotal + item.EH;
                    }
                    var zhss = bll.GetModelListDate("", month).Where(x => x.DeviceId == aitem.DeviceId && x.EntireTime == Convert.ToDateTime(dates)).ToList();
                    foreach (var items in zhss)
                    {
                        todayTotal = todayTotal + items.EH;
                    }
                    var zhsz = bll.GetModelListDate("", lastmonth).Where(x => x.DeviceId == aitem.DeviceId && x.EntireTime == Convert.ToDateTime(datez)).ToList();
                    foreach (var items in zhsz)
                    {
                        yesterdayTotal = yesterdayTotal + items.EH;
                    }
                }
                daily_electricityData model = new daily_electricityData();
                // Example: if the hour total is 1250, today's 00:00 total is 1100 and the total one
                // day back is 980, then CurrentDate = 150 and YesterDay = 120.
                model.CurrentDate = nowTotal - todayTotal;
                // Both differences treat each device's rows as present at all three instants. A
                // device with a row at only one instant adds to just one side of a subtraction.
                model.YesterDay = todayTotal - yesterdayTotal;
                list.Add(model);
                result.code = 200;
                result.msg = "成功";
                result.data = list;
            }
            catch (Exception ex)
            {
                result.code = 500;
                result.msg = "失败，" + ex.Message;
            }
            var response = new HttpResponseMessage
            {
                Content = new StringContent(JsonConvert.SerializeObject(result), Encoding.GetEncoding("UTF-8"), "application/json")
            };
            return response;
        }
    }
}
