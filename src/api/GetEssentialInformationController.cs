/*
 * Returns a one-item list of basic device information for a named device, wrapped in
 * get_essential_information as JSON. Only the device name comes from the request. Every other
 * field holds a fixed string that names that field.
 */
using DataServer.api;
using DataServer.BLL;
using DataServer.Model;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Net.Http;
using System.Text;
using System.Web.Http;
using static DataServer.api.tongyong;

namespace MelbeVel.Controllers.api
{
    public class GetEssentialInformationController : ApiController
    {
        /// <summary>
        /// The device name is bound from the request body even though this is a GET.
        /// </summary>
        public HttpResponseMessage Get([FromBody]select_switching_name room)
        {
            get_essential_information jg = new get_essential_information();

            try
            {
                // A missing body leaves room null, so this line throws and the request ends as
                // code 500 rather than 201. An empty name gives 201.
                if (!string.IsNullOrEmpty(room.name))
                {
                    List<essential_informationData> ss = new List<essential_informationData>();
                    essential_informationData model = new essential_informationData();
                    model.DeviceName = room.name;
                    // These are constant texts, identical for every device. Only DeviceName
                    // changes from request to request.
                    model.UnitType = "设备型号";
                    model.ManuFacturer = "生产厂家";
                    model.RatedCapacity = "额定容量";
                    model.NominalVoltage = "额定电压";
                    model.CarryDate = "投运日期";
                    model.CarryState = "投运状态";
                    ss.Add(model);
                    jg.code = 200;
                    jg.msg = "成功";
                    jg.data = ss;
                }
                else
                {
                    jg.code = 201;
                    jg.msg = "参数为空";
                }
            }
            catch (Exception e)
            {
                jg.code = 500;
                jg.msg = "失败，" + e.Message;
            }

            // The HTTP status is always 200 OK, and the outcome is carried in jg.code.
            HttpResponseMessage result = new HttpResponseMessage { Content = new StringContent(JsonConvert.SerializeObject(jg), Encoding.GetEncoding("UTF-8"), "application/json") };
            return result;
        }
    }
}
