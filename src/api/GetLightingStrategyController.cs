/*
 * Serves an HTTP GET that lists every lighting strategy row with its name and a numeric state, as
 * JSON, in the order GetModelList returns them.
 */
using System;
using System.Collections.Generic;
using System.Net.Http;
using System.Web;
using System.Web.Http;

namespace MelbeVel.Controllers.api
{
    public class GetLightingStrategyController : ApiController
    {
        /// <summary>
        /// Data access for the lighting_strategy rows. Listing passes an empty filter string.
        /// </summary>
        DataServer.BLL.lighting_strategy bll = new DataServer.BLL.lighting_strategy();
        public HttpResponseMessage Get()
        {
            //实例化返回对象
            DataServer.api.get_lighting_strategy result = new DataServer.api.get_lighting_strategy();
            try
            {
                //实例化动态数组
                List<DataServer.api.lighting_strategyData> listData = new List<DataServer.api.lighting_strategyData>();

                List<DataServer.Model.lighting_strategy> list = bll.GetModelList("");
                foreach (var item in list)
                {
                    DataServer.api.lighting_strategyData data = new DataServer.api.lighting_strategyData();
                    data.StrategyName = item.StrategyName;
                    // State text maps to numbers: 正常 gives 1 and 异常 gives 0. Any other text, or
                    // null, matches neither test and leaves StrategyState unassigned.
                    if (item.StrategyState== "正常")
                    {
                        data.StrategyState = 1;
                    }
                    if(item.StrategyState == "异常")
                    {
                        data.StrategyState = 0;
                    }
                    // Each row yields one entry whatever its state, so the output count equals the
                    // row count.
                    listData.Add(data);

                }
                result.code = 200;
                result.msg = "成功";
                result.data = listData;
            }
            catch (Exception ex)
            {
                // A failure while reading or mapping drops the partial list, because data is not
                // assigned here.
                result.code = 500;
                result.msg = "失败，" + ex.Message;
            }
            //响应体
            HttpResponseMessage res = new HttpResponseMessage
            {
                Content = new StringContent(Newtonsoft.Json.JsonConvert.SerializeObject(result), System.Text.Encoding.GetEncoding("UTF-8"), "application/json")
            };
            // HttpResponseMessage defaults to HTTP 200, so callers must read the body's code to
            // tell success from failure.
            return res;
        }
    }
}
