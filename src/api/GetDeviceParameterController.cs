/*
 * Lists the devices on floor "科技馆负一层地源热泵", each paired with the fixed Parameter text "固定". No
 * readings are queried. The list, or the message of any exception, is returned in a JSON body with
 * code and msg.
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
    /// 设备能效
    /// </summary>
    public class GetDeviceParameterController : ApiController
    {
        device_info bll_info = new device_info();
        public HttpResponseMessage Get()
        {
            get_device_parameter result = new get_device_parameter();
            try
            {
                List<device_parameterData> list = new List<device_parameterData>();
                // The match on FloorName is exact and runs in memory on the list returned by
                // GetModelList("").
                var allList = bll_info.GetModelList("").Where(x => x.FloorName == "科技馆负一层地源热泵").ToList();
                foreach (var item in allList)
                {
                    device_parameterData model = new device_parameterData();
                    model.DeviceName = item.DeviceName;
                    model.Parameter = "固定";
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
