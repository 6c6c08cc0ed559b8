/*
 * Reports air-conditioner power for six recent periods (hours, days or months), chosen by the date
 * parameter. Devices whose DeviceName contains the air-conditioner marker are loaded once. For
 * each period window, every such device's rows are read from the monthly table, and their P values
 * are summed into one figure with a time label. Windows are half-open, including the start instant
 * and excluding the end. Results go out as JSON with code 200, 201 for an empty parameter, or 500
 * with the exception message.
 */
using DataServer.Model;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Text;
using System.Web.Http;

namespace MelbeVel.Controllers.api
{
    /// <summary>
    /// 获取空调功率数据
    /// </summary>
    public class GetAirConditionerController : ApiController
    {
        /// <summary>
        /// Reads rows from the monthly electricity tables through GetModelListDate.
        /// </summary>
        private DataServer.BLL.electricity_data bll = new DataServer.BLL.electricity_data();

        /// <summary>
        /// Source of the device list that is filtered by name below.
        /// </summary>
        DataServer.BLL.device_info bll_info = new DataServer.BLL.device_info();
        /// <summary>
        /// 空调功率数据
        /// </summary>
        /// <param name="date">日 月 年</param>
        /// <returns></returns>
        public HttpResponseMessage Get(string date = "")
        {
            DataServer.api.get_air_conditioner result = new DataServer.api.get_air_conditioner();
            try
            {
                if (!String.IsNullOrEmpty(date))
                {
                    List<DataServer.api.air_conditionerData> all_list = new List<DataServer.api.air_conditionerData>();

                    // Loaded once per request and reused for every window.
                    List<device_info> all = bll_info.GetModelList("").Where(x => x.DeviceName.Contains("空调")).ToList();

                    // Every window below is read from the month table of its start.

                    if (date == "日")
                    {
                        // Six hourly windows, the current hour first.
                        for (int i = 0; i < 6; i++)
                        {
                            DataServer.api.air_conditionerData air_conditionerData = new DataServer.api.air_conditionerData();
                            int num = i * 60;

                            string time = "";
                            // The label is the hour of sdate; for example at 14:37 with i = 2 it
                            // reads 12:00.
                            air_conditionerData.time = DateTime.Now.AddMinutes(-num).ToString("HH:00");

                            // Truncates now to the start of the hour so that windows align on
                            // whole hours.
                            time = DateTime.Now.ToString("yyyy-MM-dd HH:00:00");

                            DateTime current = Convert.ToDateTime(time);
                            DateTime sdate = current.AddHours(-i);//该小时初始时间
                            // edate is sdate plus one hour; e.g. at 14:37, i = 0 gives 14:00 to
                            // 15:00 and i = 2 gives 12:00 to 13:00.
                            DateTime edate = current.AddHours(-(i-1)); //该小时结束时间

                            // Running sum across all devices for this window, reset for each
                            // window; it is a sum of P values, not an average.
                            decimal? all_total = 0;

                            // One month-table read per device per window, so a request makes six
                            // reads for each matched device.
                            foreach (var item in all)
                            {
                                //实时电  功率
                                List<electricity_data> ztotal = bll.GetModelListDate("", sdate.ToString("yyyyMM")).Where(x => x.DeviceId == item.DeviceId && x.EntireTime >= sdate && x.EntireTime < edate).ToList();
                                foreach (var item1 in ztotal)
                                {
                                    all_total += item1.P;//总计量相加
                                }

                                // Assigned inside the device loop, so after the last device it
                                // holds the combined total; if no device matches, P is never set.
                                air_conditionerData.P = all_total;//功率
                            }

                            all_list.Add(air_conditionerData);
                        }
                    }
                    else if (date == "月")
                    {
                        // Six daily windows, today first, each running from midnight to the next
                        // midnight.
                        for (int i = 0; i < 6; i++)
                        {
                            DataServer.api.air_conditionerData air_conditionerData = new DataServer.api.air_conditionerData();
                            // Days that fall in the previous month are queried from that month's
                            // table.
                            string time = DateTime.Now.AddDays(-i).ToString("dd号");//当前日期
                            air_conditionerData.time = time;
                            string stime = DateTime.Now.AddDays(-i).ToString("yyyy-MM-dd");//当天起始时间
                            // The day is added before formatting, so at a month's end the window
                            // end moves correctly into the next month.
                            string etime = DateTime.Now.AddDays(-i).AddDays(1).ToString("yyyy-MM-dd");//当天结束时间

                            string sdate = stime + " 00:00:00";//当天初始时间
                            string edate = etime + " 00:00:00"; //当天结束时间

                            decimal? all_total = 0;

                            foreach (var item in all)
                            {
                                //实时电  功率
                                List<electricity_data> ztotal = bll.GetModelListDate("", Convert.ToDateTime(sdate).ToString("yyyyMM")).Where(x => x.DeviceId == item.DeviceId).Where(x => x.EntireTime >= Convert.ToDateTime(sdate) && x.EntireTime < Convert.ToDateTime(edate)).ToList();
                                foreach (var item1 in ztotal)
                                {
                                    all_total += item1.P;//总计量相加
                                }

                                air_conditionerData.P = all_total;//功率
                            }

                            all_list.Add(air_conditionerData);
                        }
                    }
                    else if (date == "年")
                    {
                        for (int i = 0; i < 6; i++)
                        {
                            DataServer.api.air_conditionerData air_conditionerData = new DataServer.api.air_conditionerData();
                            // Label is the two-digit month, for example 03月.
                            string time = DateTime.Now.AddMonths(-i).ToString("MM月");
                            air_conditionerData.time = time;
                            string stime = DateTime.Now.AddMonths(-i).ToString("yyyy-MM");//月份
                            // Only the year and month are kept, so the day clamping AddMonths does
                            // on a 31st cannot shift the window.
                            string etime = DateTime.Now.AddMonths(-i).AddMonths(1).ToString("yyyy-MM");//下一个月份
                            string sdate = stime + "-01 00:00:00";//当月初始时间
                            // For i = 1 in month M, the window runs from the first of M−1 to the
                            // first of M.
                            string edate = etime + "-01 00:00:00"; //当月结束时间

                            decimal? all_total = 0;

                            foreach (var item in all)
                            {
                                //实时电  功率
                                List<electricity_data> allss = bll.GetModelListDate("", Convert.ToDateTime(sdate).ToString("yyyyMM")).Where(x => x.DeviceId == item.DeviceId).ToList();
                                // First reads the device's rows for the month, then keeps only
                                // those inside the window.
                                List<electricity_data> ztotal = allss.Where(x => x.EntireTime >= Convert.ToDateTime(sdate) && x.EntireTime < Convert.ToDateTime(edate)).ToList();
                                foreach (var item1 in ztotal)
                                {
                                    all_total += item1.P;//总计量相加
                                }

                                air_conditionerData.P = all_total;//功率
                            }

                            all_list.Add(air_conditionerData);
                        }
                    }

                    // Code 200 also covers values other than 日, 月 or 年, which leave the list
                    // empty.
                    result.code = 200;
                    result.msg = "成功";
                    result.data = all_list;
                }
                else
                {
                    result.code = 201;
                    result.msg = "参数为空";
                }
            }
            catch (Exception e)
            {

                // Exceptions become code 500, and the partly built list is discarded.
                result.code = 500;
                result.msg = "失败，" + e.Message;
            }

            // The HTTP status is the default 200 whatever the code field says.
            HttpResponseMessage Response = new HttpResponseMessage
            {
                Content = new StringContent(JsonConvert.SerializeObject(result), Encoding.GetEncoding("UTF-8"),
                "application/json")
            };
            return Response;
        }
    }
}
