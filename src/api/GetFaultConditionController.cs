/*
 * Returns a fault summary with fixed counts, wrapped in get_fault_condition as JSON. It takes no
 * input and reads no data source, so every call yields the same single item with code 200.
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

namespace MelbeVel.Controllers.api
{
    public class GetFaultConditionController : ApiController
    {
        public HttpResponseMessage Get()
        {
            get_fault_condition jg = new get_fault_condition();

            try
            {
                List<fault_conditionData> questionData = new List<fault_conditionData>();
                fault_conditionData model = new fault_conditionData();
                // The counts are constants: 22 devices, all 22 normal, and 0 abnormal. They do not
                // change when devices change.
                model.DeviceNumber = 22;
                model.NormalNumber = 22;
                model.AbnormalNumber = 0;
                questionData.Add(model);
                jg.code = 200;
                jg.msg = "成功";
                jg.data = questionData;
            }
            catch (Exception e)
            {
                jg.code = 500;
                jg.msg = "失败，" + e.Message;
            }

            // The response is always 200 OK with a UTF-8 JSON body, and the outcome is given by
            // jg.code.
            HttpResponseMessage result = new HttpResponseMessage { Content = new StringContent(JsonConvert.SerializeObject(jg), Encoding.GetEncoding("UTF-8"), "application/json") };
            return result;
        }
    }
}
