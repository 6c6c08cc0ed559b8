/*
 * Reports power totals for the last six hours, days or months, chosen by the date query value. For
 * each of six buckets, counting back from the current one, it computes a start and end time. Then,
 * for every device, it keeps that device's month records whose EntireTime falls in the bucket and
 * adds their P into one running total. Buckets become labeled entries, most recent first, returned
 * as JSON with a code and message.
 */
using DataServer;
using DataServer.api;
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
    public class GetPowerLoadController : ApiController
    {
        /// <summary>
        /// bll supplies the per-month electricity records and bll_info the device list; both are
        /// created with each controller instance.
        /// </summary>
        private DataServer.BLL.electricity_data bll = new DataServer.BLL.electricity_data();
        private DataServer.BLL.device_info bll_info = new DataServer.BLL.device_info();

        /// <summary>
        /// 获取负荷用电数据
        /// 日、月、年
        /// </summary>
        /// <returns></returns>
        public HttpResponseMessage Get(string date = "")
        {
            //声明一个接口实体类
            get_power_load returndata = new get_power_load();
            try
            {
                // A null or empty date skips all queries and returns code 201; any other value
                // that matches none of the three recognized strings falls through every branch and
                // returns code 200 with an empty list.
                if (!string.IsNullOrEmpty(date))
                {
                    List<power_loadData> list = new List<power_loadData>();

                    //获取柜体名称
                    List<device_info> device_Infos = bll_info.GetModelList("");

                    string sdate = "";
                    string edate = "";
                    // Each bucket reads the month table (yyyyMM) of its start; no bucket spans two
                    // months.
                    if (date == "日")
                    {
                        //获取上六个小时的数据
                        for (int i = 0; i < 6; i++)
                        {
                            power_loadData electricity = new power_loadData();
                            // For the hourly view, num turns the bucket index into minutes so the
                            // label steps back one hour per bucket: at 14:35, i = 0 is labeled
                            // 14:00 and i = 5 is labeled 09:00.
                            int num = (i) * 60;
                            string hour = "";
                            //输入开始时间和结束时间
                            electricity.time = DateTime.Now.AddMinutes(-num).ToString("HH:00");
                            // Truncating now to the whole hour gives date1, and bucket i spans
                            // date1 minus i hours up to date1 minus i plus one hour; at 14:35, i =
                            // 0 covers 14:00 to 15:00, which includes the still-running current
                            // hour.
                            hour = DateTime.Now.ToString("yyyy-MM-dd HH:00:00");
                            //转换日期格式
                            DateTime date1 = Convert.ToDateTime(hour);
                            DateTime sdateTime = date1.AddHours(-i);
                            sdate = sdateTime.ToString();
                            edate = date1.AddHours(-i + 1).ToString();
                            // daynum starts at zero once per bucket and is not reset per device,
                            // so after the device loop it holds the sum over all devices; a record
                            // with a null P makes the nullable sum null for the rest of the
                            // bucket.
                            decimal? daynum = 0;
                            foreach (var item in device_Infos)
                            {
                                //获取每个时间所有柜体的数据
                                var electric = bll.GetModelListDate("", sdateTime.ToString("yyyyMM")).ToList()
                                    .Where(x => x.DeviceId == item.DeviceId && x.EntireTime >= sdateTime && x.EntireTime < Convert.ToDateTime(edate)).ToList();
                                foreach (var item1 in electric)
                                {
                                    daynum = daynum + item1.P;
                                }
                                // P is assigned only inside the device loop, so with no devices it
                                // is never set for the bucket.
                                electricity.P = daynum;
                            }
                            list.Add(electricity);
                        }
                    }
                    else if (date == "月")
                    {
                        for (int i = 0; i < 6; i++)
                        {
                            power_loadData electricity = new power_loadData();
                            // Each bucket is one of the last six days, from its midnight to the
                            // next midnight; for today on the 10th, i = 0 spans the 10th.
                            electricity.time = DateTime.Now.AddDays(-i).ToString("dd号");
                            sdate = DateTime.Now.AddDays(-i).ToString("yyyy-MM-dd") + " 00:00:00";
                            edate = DateTime.Now.AddDays(-i).AddDays(1).ToString("yyyy-MM-dd") + " 00:00:00";
                            decimal? daynum = 0;
                            // The month table is fetched again for each device and bucket, and the
                            // device and time filtering then runs in memory over the returned
                            // list.
                            foreach (var item in device_Infos)
                            {
                                //获取每个时间所有柜体的数据
                                var electric = bll.GetModelListDate("", Convert.ToDateTime(sdate).ToString("yyyyMM")).ToList()
                                    .Where(x => x.DeviceId == item.DeviceId).ToList();
                                var electric1 = electric.Where(x =>
                                x.EntireTime >= Convert.ToDateTime(sdate) && x.EntireTime < Convert.ToDateTime(edate)).ToList();
                                foreach (var item1 in electric1)
                                {
                                    daynum = daynum + item1.P;
                                }
                                electricity.P = daynum;
                            }
                            list.Add(electricity);
                        }
                    }
                    else if (date == "年")
                    {
                        for (int i = 0; i < 6; i++)
                        {
                            power_loadData electricity = new power_loadData();
                            // Each bucket is one of the last six months, from its first day to the
                            // first day of the next month.
                            electricity.time = DateTime.Now.AddMonths(-i).ToString("MM月");
                            // Month buckets are built from yyyy-MM plus the first day, so each
                            // ends on the first of the next month; in March, i = 0 spans the 1st
                            // of March to the 1st of April and i = 5 spans October to November of
                            // the previous year.
                            sdate = DateTime.Now.AddMonths(-i).ToString("yyyy-MM") + "-01" + " 00:00:00";
                            edate = DateTime.Now.AddMonths(-i).AddMonths(1).ToString("yyyy-MM") + "-01" + " 00:00:00";
                            decimal? daynum = 0;
                            foreach (var item in device_Infos)
                            {
                                //获取每个时间所有柜体的数据
                                var electric = bll.GetModelListDate("", Convert.ToDateTime(sdate).ToString("yyyyMM")).ToList()
                                .Where(x => x.DeviceId == item.DeviceId).ToList();
                                var electric1 = electric.Where(x =>
                                x.EntireTime >= Convert.ToDateTime(sdate) && x.EntireTime < Convert.ToDateTime(edate)).ToList();
                                foreach (var item1 in electric1)
                                {
                                    daynum = daynum + item1.P;
                                }
                                electricity.P = daynum;
                            }
                            list.Add(electricity);
                        }
                    }
                    returndata.code = 200;
                    returndata.msg = "成功";
                    returndata.data = list;
                }
                else
                {
                    returndata.code = 201;
                    returndata.msg = "参数为空";
                }
            }
            catch (Exception ex)
            {
                // An exception anywhere discards the partly built list and returns code 500 with
                // the exception message.
                returndata.code = 500;
                returndata.msg = "失败，" + ex.Message;
            }
            //定义一个Http的请求结果
            var result = new HttpResponseMessage { Content = new StringContent(JsonConvert.SerializeObject(returndata), Encoding.GetEncoding("UTF-8"), "application/json") };
            return result;
        }
    }
}
