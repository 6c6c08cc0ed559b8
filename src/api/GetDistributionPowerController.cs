/*
 * Serves hourly power use per load. For the name in the request body, it totals P across all
 * devices with that name for each of the last six hours. The devices are looked up once through
 * device_info, and each hour's rows come from the electricity_data table for the month in which
 * that hour starts. Outcomes are reported in a JSON body through code and msg, with 201 for an
 * empty name.
 */
using DataServer;
using DataServer.api;
using DataServer.BLL;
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
    /// 各负载用电
    /// </summary>
    public class GetDistributionPowerController : ApiController
    {
        device_info bll_info = new device_info();
        electricity_data bll = new electricity_data();
        /// <summary>
        /// Returns six hourly P totals for the devices named room.name, newest hour first. A null
        /// body throws and is reported as 500.
        /// </summary>
        public HttpResponseMessage Get([FromBody] select_switching_name room)
        {
            get_distribution_power result = new get_distribution_power();
            try
            {
                if (!string.IsNullOrEmpty(room.name))
                {
                    List<distribution_powerData> list = new List<distribution_powerData>();
                    // The list is fetched once, outside the hour loop, so all six hours use the
                    // same set of devices.
                    var roomList = bll_info.GetModelList("").Where(x => x.DeviceName == room.name).ToList();
                    for (int i = 0; i < 6; i++)
                    {
                        distribution_powerData model = new distribution_powerData();
                        model.time = DateTime.Now.AddHours(-i).ToString("HH:00");
                        // now is taken fresh on each iteration. With the clock at 14:35, i = 2
                        // gives the window 12:00 to 13:00.
                        DateTime now = DateTime.Now;
                        string sdate = now.AddHours(-i).ToString("yyyy-MM-dd HH:00:00");
                        string edate = now.AddHours(-i + 1).ToString("yyyy-MM-dd HH:00:00");
                        // total sums across every matching device for the hour. model.P is
                        // reassigned after each device, so it ends at the hour's grand total. If
                        // roomList is empty, P is never assigned.
                        decimal? total = 0;
                        foreach (var aitem in roomList)
                        {
                            var zhs = bll.GetModelListDate("", Convert.ToDateTime(sdate).ToString("yyyyMM")).Where(x => x.DeviceId == aitem.DeviceId && x.EntireTime >= Convert.ToDateTime(sdate) && x.EntireTime < Convert.ToDateTime(edate));
                            foreach (var item in zhs)
                            {
                                total = total + item.P;
                            }
                            model.P = total;
                        }
                        list.Add(model);
                    }
                    result.code = 200;
                    result.msg = "成功";
                    result.data = list;
                }
                else
                {
                    result.code = 201;
                    result.msg = "参数为空";
                }
            }
            catch (Exception ex)
            {
                result.code = 500;
                result.msg = "失败，" + ex.Message;
            }
            // The HTTP status stays at HttpResponseMessage's default, and success or failure is
            // signaled only by result.code.
            var response = new HttpResponseMessage
            {
                Content = new StringContent(JsonConvert.SerializeObject(result), Encoding.GetEncoding("UTF-8"), "application/json")
            };
            return response;
        }
    }
}
