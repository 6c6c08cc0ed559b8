/*
 * Returns fixed carbon reduction figures, a total in Aount and one breakdown into AirConditioner,
 * Illumination and Other, inside a get_carbon_reduction JSON envelope.
 */
using System;
using System.Web;
using System.Web.Mvc;
using System.Collections.Generic;
using System.Web.Http;
using Newtonsoft.Json;
using System.Net.Http;
using System.Text;
using DataServer.Model;
using DataServer.api;

namespace MelbeVel.Controllers.api
{
    public class GetCarbonReductionController : ApiController
    {
        public HttpResponseMessage Get()
        {
            get_carbon_reduction ss = new get_carbon_reduction();
            try
            {
                List<carbon_reductionData> list = new List<carbon_reductionData>();
                carbon_reductionData model = new carbon_reductionData();
                // These values are constants in code, not read from any store, so every call
                // returns the same numbers and changing them means editing this method.
                model.Aount = 742.81;
                List<carbon_reduction> list1 = new List<carbon_reduction>();
                carbon_reduction model1 = new carbon_reduction();
                model1.AirConditioner = 334.190219;
                model1.Illumination = 101.61640799999999;
                model1.Other = 321.78529199999997;
                list1.Add(model1);
                // The single breakdown is wrapped in a one-element list, and the total in another,
                // to fit the list-typed list and data fields.
                model.list = list1;
                list.Add(model);
                ss.code = 200;
                ss.msg = "成功";
                ss.data = list;
            }
            catch (Exception ex)
            {
                ss.code = 500;
                ss.msg = "失败，" + ex.Message;
            }
            HttpResponseMessage response = new HttpResponseMessage
            {
                Content = new StringContent(JsonConvert.SerializeObject(ss), Encoding.GetEncoding("UTF-8"), "application/json")
            };

            return response;
        }

    }
}
