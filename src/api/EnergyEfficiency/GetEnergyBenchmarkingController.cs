/*
 * Returns a fixed energy-benchmarking payload with code 200 as JSON. Every field is a literal, so
 * each call yields the same figures regardless of stored data, and the catch would set code 500
 * with the exception message.
 */
using System;
using System.Web.Http;

namespace MelbeVel.Controllers.api.EnergyEfficiency
{ 
    /// <summary>
    /// 获取能效对标接口
    /// </summary>
    public class GetEnergyBenchmarkingController : ApiController
    {
        private DataServer.BLL.device_info device_bll = new DataServer.BLL.device_info();
        private DataServer.BLL.electricity_data bll = new DataServer.BLL.electricity_data();
        private DataServer.BLL.water_data water_bll = new DataServer.BLL.water_data();
        private DataServer.BLL.gas_data gas_bll = new DataServer.BLL.gas_data();
        
        /// <summary>
        /// 获取能效对标接口
        /// 2020-10-21
        /// </summary>
        public System.Net.Http.HttpResponseMessage Get()
        {
            var response = new DataServer.api.EnergyEfficiency.get_energy_benchmarking_response();
            
            System.Net.Http.HttpResponseMessage httpResponse;
            try
            {
                response.code = 200;
                response.msg = "成功";
                // The three text fields carry their units inside the string, while the numeric
                // fields are bare decimals converted from double literals with Convert.ToDecimal
                // and carry no unit.
                response.data = new DataServer.api.EnergyEfficiency.energy_benchmarking() { 
                    WateConsumption= "21.46立方米",
                    EnergyConsumption= "221.92千克标准煤",
                    BuildingArea= "9千克标准煤/平方米",
                    AvgWaterConsumption= 18,
                    AvgEnergyConsumption=Convert.ToDecimal(227.96),
                    UnitBuildingArea=Convert.ToDecimal(8.89),
                    YoyBuildingArea=Convert.ToDecimal(0.16),
                    YoyEnergyConsumption=Convert.ToDecimal(-0.03),
                    YoyWaterConsumption=Convert.ToDecimal(0.01)
                };
            }
            catch (Exception ex)
            {
                response.code = 500;
                response.msg = "失败，" + ex.Message;
            }
            // The status is the default 200 OK either way; only the body's code reflects the
            // outcome.
            httpResponse = new System.Net.Http.HttpResponseMessage
            {
                Content = new System.Net.Http.StringContent(Newtonsoft.Json.JsonConvert.SerializeObject(response), System.Text.Encoding.GetEncoding("UTF-8"), "application/json")
            };
            return httpResponse;
        }
    }
}
