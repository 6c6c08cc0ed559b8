/*
 * Answers a carbon offset query in the get_carbon_offset JSON envelope, keyed only on the date
 * text; no data store is read, and every entry it returns has CarbonOffse 0.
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
    public class GetCarbonOffsetController : ApiController
    {
        public HttpResponseMessage Get(string date = "")
        {
            get_carbon_offset ss = new get_carbon_offset();
            try
            {
                // A missing query value binds to the default empty string and gets code 201 with
                // no data assigned.
                if (!string.IsNullOrEmpty(date))
                {
                    List<carbon_offsetData> list = new List<carbon_offsetData>();
                    // Only the exact strings 年 and 月 add an entry, one each; any other non-empty
                    // value still returns code 200 with an empty list.
                    if (date == "年")
                    {
                        carbon_offsetData model = new carbon_offsetData();
                        model.CarbonOffse = 0;
                        list.Add(model);
                    }
                    else if (date == "月")
                    {
                        carbon_offsetData model = new carbon_offsetData();
                        model.CarbonOffse = 0;
                        list.Add(model);
                    }
                    ss.code = 200;
                    ss.msg = "成功";
                    ss.data = list;
                }
                else
                {
                    ss.code = 201;
                    ss.msg = "参数不能为空";
                }
            }
            catch (Exception ex)
            {
                ss.code = 500;
                ss.msg = "失败，" + ex.Message;
            }
            // The outcome lives in the JSON code field; the HTTP status itself is never set and
            // keeps its default.
            HttpResponseMessage response = new HttpResponseMessage
            {
                Content = new StringContent(JsonConvert.SerializeObject(ss), Encoding.GetEncoding("UTF-8"), "application/json")
            };

            return response;
        }

    }
}
