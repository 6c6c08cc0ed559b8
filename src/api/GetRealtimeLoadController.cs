/*
 * Returns a single entry holding today's total power across all electricity records of the current
 * month table and the number of distinct floor names among the devices. The result is sent as JSON
 * with code 200, or code 500 with the exception message.
 */
using DataServer;
using DataServer.api;
using DataServer.Model;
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
    public class GetRealtimeLoadController : ApiController
    {
        private DataServer.BLL.electricity_data bll = new DataServer.BLL.electricity_data();
        private DataServer.BLL.device_info bll_info = new DataServer.BLL.device_info();

        /// <summary>
        /// 获取实时负载功率
        /// </summary>
        /// <returns></returns>
        public HttpResponseMessage Get()
        {
            //声明一个接口实体类
            get_realtime_load returndata = new get_realtime_load();
            try
            {
                List<realtime_loadData> list = new List<realtime_loadData>();
                string currDate = DateTime.Now.ToString("yyyyMM");

                realtime_loadData electricity = new realtime_loadData();
                DateTime tDateTime = DateTime.Now;
                // Records are kept by EntireTime from midnight today up to midnight tomorrow,
                // regardless of device.
                DateTime sdate = Convert.ToDateTime(tDateTime.ToString("yyyy-MM-dd 00:00:00"));
                DateTime edate = Convert.ToDateTime(tDateTime.AddDays(1).ToString("yyyy-MM-dd 00:00:00"));
                //获取柜体数据
                var electric = bll.GetModelListDate("", currDate).ToList()
                    .Where(x => x.EntireTime >= sdate && x.EntireTime < edate).ToList();

                //获取小区总数
                //电柜总数、配电总数
                var device_Infos = bll_info.GetModelList("").DistinctBy(x => x.FloorName).ToList();
                // DistinctBy keeps one device per FloorName, so LoadCount counts floors, not
                // devices: three devices on two floors give 2.
                electricity.LoadCount = device_Infos.Count;
                // The sum starts at zero and stays zero when there are no records today; a record
                // with a null P makes the nullable total null.
                decimal? daynum1 = 0;
                foreach (var item in electric)
                {
                    daynum1 = daynum1 + item.P;
                }
                electricity.P = daynum1;
                list.Add(electricity);
                returndata.code = 200;
                returndata.msg = "成功";
                returndata.data = list;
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
