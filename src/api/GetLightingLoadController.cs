/*
 * Serves an HTTP GET that totals the P values of lighting devices over six recent hours, days or
 * months and returns them as JSON, newest first. Lighting devices are those whose DeviceName
 * contains 照明. For each window, each such device's records are read from the month table named by
 * the window start and summed. An empty date gives code 201 with no data, an unrecognised one
 * gives code 200 with an empty list, and an exception gives code 500. No tables are created and no
 * earlier period is compared.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Web;
using System.Web.Http;

namespace MelbeVel.Controllers.api
{
    public class GetLightingLoadController : ApiController
    {
        DataServer.BLL.electricity_data bll = new DataServer.BLL.electricity_data();
        DataServer.BLL.device_info bll_info = new DataServer.BLL.device_info();
        /// <summary>
        /// date picks 日, 月 or 年. Null or empty is rejected before any data is read.
        /// </summary>
        public HttpResponseMessage Get(string date = "")
        {
            //实例化返回对象
            DataServer.api.get_lighting_load result = new DataServer.api.get_lighting_load();
            try
            {
                //判断新增时间跨度参数是否为空
                if (!string.IsNullOrEmpty(date))
                {
                    //实例化动态数组
                    List<DataServer.api.lighting_loadData> listData = new List<DataServer.api.lighting_loadData>();
                    // The whole device list is narrowed in memory by name. A null DeviceName would
                    // make Contains throw and end in code 500.
                    List<DataServer.Model.device_info> Lighting = bll_info.GetModelList("").Where(x => x.DeviceName.Contains("照明")).ToList();
                    if (date == "日")
                    {

                        // Hourly mode: six one-hour windows aligned to whole hours, from the
                        // current, still-running hour back five hours.
                        for (int i = 0; i < 6; i++)
                        {

                            DataServer.api.lighting_loadData time_data = new DataServer.api.lighting_loadData();
                            //今天数据
                            int min1 = i * 60;

                            string date_date = "";
                            time_data.time = DateTime.Now.AddMinutes(-min1).ToString("HH:00");

                            date_date = DateTime.Now.ToString("yyyy-MM-dd HH:00:00");
                            // Truncation to the hour: with now at 14:37 this is 14:00, so i = 1
                            // covers [13:00, 14:00), end exclusive.
                            DateTime date_date1 = Convert.ToDateTime(date_date);
                            DateTime sdate = date_date1.AddHours(-i);
                            DateTime edate = date_date1.AddHours(-i + 1);
                            // One running total per window, shared across all lighting devices, so
                            // P ends as their combined sum. A single null P in any record makes
                            // the sum null.
                            decimal? Ptime = 0;
                            foreach (var item in Lighting)
                            {

                                //今日数据
                                List<DataServer.Model.electricity_data> a = bll.GetModelListDate("", sdate.ToString("yyyyMM")).Where(x => x.DeviceId == item.DeviceId && x.EntireTime >= sdate && x.EntireTime < edate).ToList();


                                // P on the entry is reassigned after each device. The last
                                // assignment holds the full sum.
                                foreach (var t in a)
                                {

                                    Ptime = Ptime + t.P;
                                }
                                //近一小时耗电量
                                time_data.P = Ptime;
                            }




                            // With no lighting devices, P is never assigned and the entry carries
                            // only its label.
                            listData.Add(time_data);
                        }

                    }
                    else if (date == "月")
                    {
                        // This mode covers six daily windows going back from today. Each day reads
                        // the month table it falls in.
                        for (int i = 0; i < 6; i++)
                        {
                            DataServer.api.lighting_loadData time_data = new DataServer.api.lighting_loadData();
                            time_data.time = DateTime.Now.AddDays(-i).ToString("dd号");
                            DateTime day_date = DateTime.Now.AddDays(-i);

                            // A day window spans midnight to the next midnight, end exclusive.
                            // Today's window is still filling.
                            string sdate = day_date.ToString("yyyy-MM-dd") + " 00:00:00";
                            string edate = day_date.AddDays(1).ToString("yyyy-MM-dd") + " 00:00:00";
                            decimal? Ptime = 0;
                            foreach (var item in Lighting)
                            {
                                //本月数据
                                List<DataServer.Model.electricity_data> a2 = bll.GetModelListDate("", Convert.ToDateTime(sdate).ToString("yyyyMM")).Where(x => x.DeviceId == item.DeviceId).ToList();
                                //今日数据
                                List<DataServer.Model.electricity_data> a = a2.Where(x => x.EntireTime >= Convert.ToDateTime(sdate) && x.EntireTime < Convert.ToDateTime(edate)).ToList();


                                // Each device's month table is read whole, narrowed to the device,
                                // then narrowed to the day.
                                foreach (var t in a)
                                {

                                    Ptime = Ptime + t.P;
                                }
                                //当日耗电量
                                time_data.P = Ptime;
                            }
                            listData.Add(time_data);


                        }

                    }

                    else if (date == "年")
                    {

                        // This mode covers six monthly windows, each read from its own month's
                        // table.
                        for (int i = 0; i < 6; i++)
                        {
                            DataServer.api.lighting_loadData time_data = new DataServer.api.lighting_loadData();
                            time_data.time = DateTime.Now.AddMonths(-i).ToString("MM月");
                            DateTime day_date = DateTime.Now.AddMonths(-i);
                            // From the 1st at midnight to the 1st of the following month. For
                            // December the end rolls into January of the next year.
                            string sdate = day_date.ToString("yyyy-MM") + "-01 00:00:00";
                            string edate = day_date.AddMonths(1).ToString("yyyy-MM") + "-01 00:00:00";
                            decimal? Ptime = 0;
                            foreach (var item in Lighting)
                            {
                                //本月数据
                                List<DataServer.Model.electricity_data> a2 = bll.GetModelListDate("", Convert.ToDateTime(sdate).ToString("yyyyMM")).Where(x => x.DeviceId == item.DeviceId).ToList();
                                //当月数据
                                List<DataServer.Model.electricity_data> a = a2.Where(x => x.EntireTime >= Convert.ToDateTime(sdate) && x.EntireTime < Convert.ToDateTime(edate)).ToList();


                                foreach (var t in a)
                                {

                                    Ptime = Ptime + t.P;
                                }
                                //当月耗电量
                                time_data.P = Ptime;

                            }
                            listData.Add(time_data);


                        }
                    }
                    // Reached for any non-empty date. Values other than 日, 月 and 年 leave the list
                    // empty.
                    result.code = 200;
                    result.msg = "成功";
                    result.data = listData;

                }
                else
                {
                    // 201 marks a missing parameter, distinct from 500 for a thrown exception.
                    result.code = 201;
                    result.msg = "参数为空";
                }

            }catch (Exception ex)
            {
                result.code = 500;
                result.msg ="失败，"+ ex.Message;
            }
            //响应体
            HttpResponseMessage res = new HttpResponseMessage
            {
                Content = new StringContent(Newtonsoft.Json.JsonConvert.SerializeObject(result), System.Text.Encoding.GetEncoding("UTF-8"), "application/json")
            };
            // HttpResponseMessage defaults to HTTP 200, so the status line is 200 in every case
            // and the outcome is only in the body's code.
            return res;
        }
    }
}
