/*
 * Returns one entry per electricity record created today for each device whose DeviceName equals
 * the posted name. Each entry carries the record's power, its share of the month's total power as
 * a load rate, and a conversion rate derived from EH. The response is JSON with code 200, code 201
 * for an empty name, or code 500 on any exception.
 */
using DataServer.api;
using DataServer.Model;
using DataServer;
using Microsoft.Ajax.Utilities;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Text;
using System.Web.Http;

namespace MelbeVel.Controllers.api
{
    public class GetRealtimeDataController : ApiController
    {
        private DataServer.BLL.electricity_data bll = new DataServer.BLL.electricity_data();
        private DataServer.BLL.device_info bll_info = new DataServer.BLL.device_info();
        /// <summary>
        /// 获取实时数据
        /// </summary>
        /// <param name="room">配电柜名称对象类</param>
        /// <returns></returns>
        public HttpResponseMessage Get([FromBody]select_switching_name room)
        {
            //声明一个接口实体类
            get_realtime_data returndata = new get_realtime_data();
            try
            {
                // A request with no body leaves room null, so reading room.name throws and the
                // catch answers with code 500 rather than 201.
                if (!string.IsNullOrEmpty(room.name))
                {
                    List<realtime_dataData> list = new List<realtime_dataData>();
                    DateTime dt = DateTime.Now;
                    string currDate = DateTime.Now.ToString("yyyyMM");
                    //设定时间区域
                    string sdate = DateTime.Now.ToString("yyyy-MM-dd 00:00:00");
                    string edate = DateTime.Now.AddDays(1).ToString("yyyy-MM-dd 00:00:00");
                    DateTime sdate2 = Convert.ToDateTime(sdate);
                    DateTime edate2 = Convert.ToDateTime(edate);
                    //获取柜体名称
                    List<device_info> device_Info = bll_info.GetModelList("").Where(x => x.DeviceName == room.name).ToList();
                    foreach (var item in device_Info)
                    {
                        //获取柜体数据
                        var dataNum = bll.GetModelListDate("", currDate).ToList()
                            .Where(x => x.DeviceId == item.DeviceId && x.CreateTime >= sdate2 && x.CreateTime < edate2).ToList();
                        //统计总负载率
                        var allNum = bll.GetModelListDate("", currDate).ToList();
                        // allNum is the whole current-month table, not limited to this device or
                        // to today, so the load rate divides one record's P by the month total
                        // over all devices.
                        foreach (var bitem in dataNum)
                        {
                            realtime_dataData electricity = new realtime_dataData();
                            electricity.P = bitem.P;
                            decimal? daynum = 0;
                            foreach (var item1 in allNum)
                            {
                                daynum = daynum + item1.P;
                            }
                            // The ratio is rounded to three decimals before scaling, giving a
                            // percentage with one decimal: P 12 against a total of 400 gives 0.03,
                            // stored as 3.0. A zero total makes the double division infinite or
                            // NaN, and the decimal conversion then throws, ending in code 500.
                            double loadRate = Math.Round(Convert.ToDouble(bitem.P) / Convert.ToDouble(daynum), 3);
                            electricity.LoadRate = Convert.ToDecimal(loadRate) * 100;
                            // The constant 5.5 is divided by EH and scaled the same way: EH 11
                            // gives 0.5, stored as 50.0; an EH of zero throws and ends in code
                            // 500.
                            electricity.ConversionRate = Math.Round(Convert.ToDecimal(5.5) / Convert.ToDecimal(bitem.EH), 3) * 100;
                            electricity.DeviceState = 1;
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
                returndata.code = 500;
                returndata.msg = "失败，" + ex.Message;
            }
            //定义一个Http的请求结果
            var result = new HttpResponseMessage { Content = new StringContent(JsonConvert.SerializeObject(returndata), Encoding.GetEncoding("UTF-8"), "application/json") };
            return result;
        }
    }
}
