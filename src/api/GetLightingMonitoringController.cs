/*
 * Serves an HTTP GET that returns one lighting-status record, wrapped as code 200 JSON, whose
 * counts are constants in the code: 22 devices, 22 lit, none off and none without power. Nothing
 * is read from storage, so the figures do not follow the device table.
 */
using System;
using System.Collections.Generic;
using System.Net.Http;
using System.Web;
using System.Web.Http;

namespace MelbeVel.Controllers.api
{
    public class GetLightingMonitoringController : ApiController
    {
        public HttpResponseMessage Get()
        {
            //实例化返回对象
            DataServer.api.get_lighting_monitoring result = new DataServer.api.get_lighting_monitoring();
            try
            {
                //实例化动态数组
                List<DataServer.api.lighting_monitoringData> listData = new List<DataServer.api.lighting_monitoringData>();
                // The list always holds exactly this one record.
                DataServer.api.lighting_monitoringData data = new DataServer.api.lighting_monitoringData();
                //设备数量
                data.DeviceNumber = 22;
                //断电设备数量
                data.BlackoutNumber = 0;
                //开灯数量
                data.LightNumber = 22;
                //关灯数量
                data.OffNumber = 0;
                listData.Add(data);

                result.code = 200;
                result.msg = "成功";
                result.data = listData;
            }
            catch (Exception ex)
            {
                // Reached only if building the record or the list throws.
                result.code = 500;
                result.msg = "失败，" + ex.Message;
            }
            //响应体
            HttpResponseMessage res = new HttpResponseMessage
            {
                Content = new StringContent(Newtonsoft.Json.JsonConvert.SerializeObject(result), System.Text.Encoding.GetEncoding("UTF-8"), "application/json")
            };
            // HTTP status is 200 whatever the body's code says.
            return res;
        }
    }
}
