/*
 * Returns the stored electricity price settings as JSON: every electricity_price row in ascending
 * Month order, with Cost and UnitPrice copied and Month turned into a label ending in 月, so 3
 * becomes 3月. Failures give code 500 with the exception message.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Web.Http;

namespace MelbeVel.Controllers.api.EnergyEfficiency
{ 
    /// <summary>
    /// 获取电价配置接口
    /// </summary>
    public class GetElectricityPriceController : ApiController
    {
        private DataServer.BLL.electricity_price bll = new DataServer.BLL.electricity_price();
        
        /// <summary>
        /// 获取电价配置接口
        /// 2020-10-21
        /// </summary>
        public System.Net.Http.HttpResponseMessage Get()
        {
            var response = new DataServer.api.EnergyEfficiency.get_electricity_price_response();
            
            System.Net.Http.HttpResponseMessage httpResponse;
            try
            {
                var list = new List<DataServer.api.EnergyEfficiency.electricity_price>();

                // Ordering uses the stored Month values, before the label text is built.
                var all = bll.GetModelList("").OrderBy(x => x.Month);
                foreach (var item in all)
                {
                    var res = new DataServer.api.EnergyEfficiency.electricity_price();
                    res.Cost = item.Cost;
                    res.UnitPrice = item.UnitPrice;
                    res.Month = item.Month.ToString()+"月";
                    list.Add(res);
                }

                response.code = 200;
                response.msg = "成功";
                response.data = list;
            }
            catch (Exception ex)
            {
                response.code = 500;
                response.msg = "失败，" + ex.Message;
            }
            // The HTTP status stays 200 OK; only the body's code distinguishes success from
            // failure.
            httpResponse = new System.Net.Http.HttpResponseMessage
            {
                Content = new System.Net.Http.StringContent(Newtonsoft.Json.JsonConvert.SerializeObject(response), System.Text.Encoding.GetEncoding("UTF-8"), "application/json")
            };
            return httpResponse;
        }
    }
}
