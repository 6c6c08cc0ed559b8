/*
 * Reports, for every device, the sum of ServiceRating over electricity readings from the start of
 * the current year, month or day up to now. Get picks the start bound from type and builds a UNION
 * all query across the monthly electricity tables in that span. It then groups the returned rows
 * by device in memory. The result is a list of device names with their sums in a JSON envelope,
 * with code 200 on success or 500 with the exception message.
 */
using DataServer.api.EnergyEfficiency;
using DataServer.BLL;
using DataServer.Model;
using System;
using System.Collections.Generic;
using System.Configuration;
using System.Linq;
using System.Net.Http;
using System.Text;
using System.Web.Http;
using Newtonsoft.Json;
using MelbeVel.Util;

namespace MelbeVel.Controllers.api.EnergyEfficiency
{
    /// <summary>
    /// 获取设备用量
    /// </summary>
    public class GetEnergyConsumptionController : ApiController
    {
        DataServer.BLL.device_info device_bll = new DataServer.BLL.device_info();
        DataServer.BLL.electricity_data bll = new DataServer.BLL.electricity_data();
        /// <summary>
        /// 获取设备用量
        /// </summary>
        /// <param name="type">年：获取年度数据;月：获取月数据;日：获取今天数据</param>
        /// <returns></returns>
        public HttpResponseMessage Get(string type)
        {
            var results = new get_energy_consumption_response();
            try
            {
                DateTime now_dt = DateTime.Now;
                var device_model_list = device_bll.GetModelList("");
                var electricity_model_list = new List<DataServer.Model.electricity_data>();
                var MySQLDataBase = ConfigurationManager.AppSettings["MySQLDataBase"].ToString();
                // Defaults to January 1 of the current year, so a type other than 年, 月 or 日
                // behaves like 年.
                DateTime start_dt = DateTime.Parse(now_dt.ToString("yyyy") + "-01-01 00:00:00");
                if (type == "年")
                {
                    start_dt = DateTime.Parse(now_dt.ToString("yyyy") + "-01-01 00:00:00");
                }
                else if (type == "月")
                {
                    // For 月 the range starts on the first day of the current month, e.g.
                    // 2020-08-01 00:00:00.
                    start_dt = DateTime.Parse(now_dt.ToString("yyyy-MM") + "-01 00:00:00");
                }
                else if (type == "日")
                {
                    start_dt = DateTime.Parse(now_dt.ToString("yyyy-MM-dd") + " 00:00:00");
                }

                // Covers every month from start_dt to now. Each month that has a table adds a
                // subquery: the first and current months are filtered by time, and the months
                // between are read whole.
                var ToDay_Months = Tool.GetUsedMonth1("月", start_dt, now_dt);
                var today_strsql = "";
                // j runs up to and including ToDay_Months, with j = 0 being the month of start_dt;
                // months without a table add nothing.
                for (int j = 0; j <= ToDay_Months; j++)
                {
                    var start_month = start_dt.AddMonths(j).ToString("yyyyMM");
                    if (bll.IsExistsTable(MySQLDataBase, "electricity_data_" + start_month))
                    {
                        if (start_month == start_dt.ToString("yyyyMM") || start_month == now_dt.ToString("yyyyMM"))
                        {
                            today_strsql += string.Format(" (select ElectricityId,DeviceId,EH,P,Kvar,Ia,Ib,Ic,Ua,Ub,Uc,ServiceRating,CreateTime,EntireTime,Reserve1,Reserve2,Reserve3,Reserve4,Reserve5 from electricity_data_{0} where EntireTime>='{1}' and EntireTime<='{2}'", start_month, start_dt, now_dt);
                        }
                        else
                        {
                            today_strsql += string.Format(" (select ElectricityId,DeviceId,EH,P,Kvar,Ia,Ib,Ic,Ua,Ub,Uc,ServiceRating,CreateTime,EntireTime,Reserve1,Reserve2,Reserve3,Reserve4,Reserve5 from electricity_data_{0} where 1=1 ", start_month);
                        }
                        today_strsql += ") UNION all ";
                    }
                }
                if (!string.IsNullOrEmpty(today_strsql))
                {
                    // Cuts 11 of the 12 characters of the trailing ") UNION all ", so the last
                    // subquery keeps its closing parenthesis. With no tables found the list stays
                    // empty and every device reports 0.
                    today_strsql = today_strsql.Substring(0, today_strsql.Length - 11);
                    electricity_model_list = bll.GetList(today_strsql, "", "");
                }
                var list = new List<energy_consumption>();
                foreach (var item in device_model_list)
                {
                    var model = new energy_consumption();
                    model.DeviceName = item.DeviceName;
                    // Sum over nullable values skips nulls and returns 0 for an empty sequence
                    // rather than null. That is why .Value works even for a device with no rows in
                    // the range.
                    model.OperatingPower = electricity_model_list.Where(a => a.DeviceId == item.DeviceId).Sum(a => a.ServiceRating).Value;
                    list.Add(model);
                }

                results.code = 200;
                results.msg = "成功";
                results.data = list;
            }
            catch (Exception ex)
            {
                results.code = 500;
                results.msg = "失败，" + ex.Message;
            }
            var response = new HttpResponseMessage
            {
                Content = new StringContent(JsonConvert.SerializeObject(results), Encoding.GetEncoding("UTF-8"), "application/json")
            };
            return response;
        }
    }
}
