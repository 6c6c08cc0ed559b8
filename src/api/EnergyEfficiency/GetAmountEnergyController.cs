/*
 * Answers a GET with fixed energy figures in a code/msg/data envelope, serialized as UTF-8 JSON;
 * if the try block throws, the catch branch sets code 500 and puts the exception text into msg.
 */
using DataServer.api.EnergyEfficiency;
using Newtonsoft.Json;
using System;
using System.Net.Http;
using System.Text;
using System.Web.Http;

namespace MelbeVel.Controllers.api.EnergyEfficiency
{
    public class GetAmountEnergyController : ApiController
    {
        public HttpResponseMessage Get()
        {
            get_amount_energy_response entity = new get_amount_energy_response();
            try
            {                                
                entity.code = 200;
                entity.msg = "成功";                             
                // Both figures are constants, so every successful call returns the same data.
                entity.data = new amount_energy() { Energy = 840000, PowerSavingRate = 19 };

            }
            catch (Exception ex)
            {
                entity.code = 500;
                entity.msg = "失败，" + ex.Message;
            }

            // The HTTP status stays at its default 200; success or failure shows only in the code
            // field of the body.
            HttpResponseMessage result = new HttpResponseMessage { Content = new StringContent(JsonConvert.SerializeObject(entity), Encoding.GetEncoding("UTF-8"), "application/json") };
            return result;
        }

    }
}
