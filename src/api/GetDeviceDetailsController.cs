/*
 * Lists every device whose name contains "照明", together with its total P for today. DeviceState
 * and Illuminance are fixed values and are not read from data. P sums the device's rows in the
 * current month's table from today's 00:00 up to, but not including, tomorrow's 00:00. The result
 * goes back in the usual JSON body with code, msg and data.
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
    /// 设备状态/照度
    /// </summary>
    public class GetDeviceDetailsController : ApiController
    {
        device_info bll_info = new device_info();
        electricity_data bll = new electricity_data();
        public HttpResponseMessage Get()
        {
            get_device_details result = new get_device_details();
            try
            {
                List<device_detailsData> list = new List<device_detailsData>();
                string month = DateTime.Now.ToString("yyyyMM");
                string database = ConfigurationManager.AppSettings["MySQLDataBase"].ToString();
                // lastmonth holds the same yyyyMM value as month here, so the table created below
                // is the current month's table.
                string lastmonth = DateTime.Now.ToString("yyyyMM");
                bool isExist = bll.IsExistsTable(database, "electricity_data_" + month);
                if (isExist == false)
                {
                    bll.CreateTable(lastmonth);
                }
                var allList = bll_info.GetModelList("").Where(x => x.DeviceName.Contains("照明")).ToList();
                foreach (var item in allList)
                {
                    device_detailsData model = new device_detailsData();
                    model.DeviceName = item.DeviceName;
                    model.DeviceState = 1;
                    // The window [today 00:00, tomorrow 00:00) covers the whole calendar day,
                    // including hours that have not arrived yet.
                    string date = DateTime.Now.ToString("yyyy-MM-dd 00:00:00");
                    string dates = DateTime.Now.AddDays(1).ToString("yyyy-MM-dd 00:00:00");
                    var zhs = bll.GetModelListDate("", month).Where(x => x.DeviceId == item.DeviceId && x.EntireTime >= Convert.ToDateTime(date) && x.EntireTime < Convert.ToDateTime(dates));
                    // The sum starts at 0 for each device, so a device with no rows today reports
                    // P as 0.
                    decimal? total = 0;
                    foreach (var items in zhs)
                    {
                        total = total + items.P;
                    }
                    model.P = total;
                    model.Illuminance = "30%";
                    list.Add(model);
                }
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
