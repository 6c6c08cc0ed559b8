/*
 * Builds six monthly carbon figures, newest month first, from electricity readings kept in
 * per-month tables named electricity_data_ plus a year-month suffix. For each month it sums the EH
 * value of every row at an end time and at a start time. It subtracts the start total from the end
 * total and scales the difference by fixed constants into CarbonPer and ArealCarbon. Month tables
 * that do not exist are created before they are read. The list, or the message of an exception
 * raised inside the try, is returned as UTF-8 JSON in a get_carbon_intensity envelope with code
 * and msg.
 */
using System;
using System.Web;
using System.Web.Mvc;
using System.Collections.Generic;
using System.Web.Http;
using Newtonsoft.Json;
using System.Net.Http;
using System.Text;
using DataServer.Model;
using DataServer.api;
using System.Linq;
using System.Configuration;

namespace MelbeVel.Controllers.api
{
    public class GetCarbonIntensityController : ApiController
    {
        private DataServer.BLL.electricity_data bll = new DataServer.BLL.electricity_data();
        private DataServer.BLL.device_info bll_info = new DataServer.BLL.device_info();
        public HttpResponseMessage Get()
        {
            int xueqi = 1000;
            int kejiZ = 100000;
            int areaXS = 59000;

            get_carbon_intensity ss = new get_carbon_intensity();
            string appDB = ConfigurationManager.AppSettings["MySQLDataBase"].ToString();

            string tableName = DateTime.Now.ToString("yyyyMM");
            // The setting read above and this check run outside the try, so a missing
            // MySQLDataBase setting or a database failure here throws out of the action instead of
            // becoming code 500.
            var IsExistsTable = bll.IsExistsTable(appDB, "electricity_data_" + tableName);
            if (!IsExistsTable)
            {
                bll.CreateTable(tableName);
            }
            try
            {
                List<carbon_intensityData> list = new List<carbon_intensityData>();

                // i counts months back from the current one, so list entries come out newest
                // first, six in all.
                for (int i = 0; i < 6; i++)
                {
                    DateTime ztime;
                    DateTime nowDay = DateTime.Now;
                    tableName = nowDay.AddMonths(-i).ToString("yyyMM");
                    var IsExistsTable2 = bll.IsExistsTable(appDB, "electricity_data_" + tableName);
                    if (!IsExistsTable2)
                    {
                        bll.CreateTable(tableName);
                    }
                    string time = nowDay.AddMonths(-i).ToString("MM月");
                    string zz = "";
                    // The current month ends at the current hour with minutes dropped. Each
                    // earlier month ends at 00:00 on its last day, found as the first day of the
                    // following month minus one day.
                    if (i == 0)
                    {
                        zz = nowDay.AddMonths(-i).ToString("yyyy-MM-dd HH:00:00");
                        ztime = Convert.ToDateTime(zz);
                    }
                    else
                    {
                        zz = nowDay.AddMonths(-i + 1).ToString("yyyy-MM-01 00:00:00");
                        ztime = Convert.ToDateTime(zz).AddDays(-1);
                    }


                    string ss2 = nowDay.AddMonths(-i).ToString("yyyy-MM-01 00:00:00");
                    DateTime ss1 = Convert.ToDateTime(ss2);
                    // Usage is measured from the previous month's last day at 00:00, so its table
                    // may be a month older than tableName.
                    DateTime stime = ss1.AddDays(-1);
                    string tableName2 = stime.ToString("yyyyMM");
                    var IsExistsTable1 = bll.IsExistsTable(appDB, "electricity_data_" + tableName2);
                    if (!IsExistsTable1)
                    {
                        bll.CreateTable(tableName2);
                    }
                    decimal? yongdianzhi = 0;
                    // Totals EH across every row stamped exactly ztime, whatever the device; with
                    // no rows the total stays 0, but one null EH makes it null, and then both
                    // outputs are null.
                    var model1 = bll.GetModelListDate("", tableName).Where(x => x.EntireTime == Convert.ToDateTime(ztime)).ToList();
                    foreach (var item in model1)
                    {
                        yongdianzhi = yongdianzhi + item.EH;
                    }
                    decimal? yongdianzhi2 = 0;
                    var model2 = bll.GetModelListDate("", tableName2).Where(x => x.EntireTime == Convert.ToDateTime(stime)).ToList();
                    foreach (var item in model2)
                    {
                        yongdianzhi2 = yongdianzhi2 + item.EH;
                    }
                    carbon_intensityData model = new carbon_intensityData();
                    model.time = time;
                    // Example: totals of 5000 and 3000 give 2000 / 1000 = 2, times 0.5703 =
                    // 1.1406, then divided by 100000 for CarbonPer; ArealCarbon repeats this with
                    // 59000.
                    model.CarbonPer = (((yongdianzhi - yongdianzhi2) / xueqi) * Convert.ToDecimal(0.5703)) / kejiZ;
                    model.ArealCarbon = (((yongdianzhi - yongdianzhi2) / xueqi) * Convert.ToDecimal(0.5703)) / areaXS;
                    list.Add(model);
                }

                ss.code = 200;
                ss.msg = "成功";
                ss.data = list;
            }
            catch (Exception ex)
            {
                ss.code = 500;
                ss.msg = "失败，" + ex.Message;
            }
            HttpResponseMessage response = new HttpResponseMessage
            {
                Content = new StringContent(JsonConvert.SerializeObject(ss), Encoding.GetEncoding("UTF-8"), "application/json")
            };

            return response;
        }

    }
}
