/*
 * Builds a six-point gas consumption series for a chart, wrapped in get_gas_consumption as JSON.
 * The date argument picks the granularity: hours for "日", days for "月" and months for "年". Each
 * point runs backwards from now. Every value is a constant, so only the time labels change from
 * call to call.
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
    public class GetGasConsumptionController : ApiController
    {
        /// <summary>
        /// dayValue is the constant used for each daily point, and monthValue for each monthly
        /// point. A date that matches none of the three texts, including the empty default, returns
        /// an empty list with code 200.
        /// </summary>
        public HttpResponseMessage Get(string date = "")
        {
            int dayValue = 11;
            int monthValue = 366;
            get_gas_consumption jg = new get_gas_consumption();
            try
            {
                List<gas_consumptionData> Data = new List<gas_consumptionData>();
                if (date == "日")
                {
                    // i runs from 0 to 5, so the first point is the current period and the last is
                    // five periods back.
                    for (int i = 0; i < 6; i++)
                    {
                        // DateTime.Now is read again on each iteration. If an hour, day or month
                        // boundary passes during the loop, later labels shift with it.
                        DateTime time = DateTime.Now;
                        string time1 = time.AddHours(-i).ToString("HH:00");
                        gas_consumptionData model = new gas_consumptionData();
                        model.time = time1;
                        // Rounding to three places turns the constant into 0.493 for every hourly
                        // point.
                        model.GasValue = Math.Round(Convert.ToDecimal(0.492831541218638), 3);
                        Data.Add(model);
                    }
                }

                if (date == "月")
                {
                    for (int i = 0; i < 6; i++)
                    {
                        DateTime time = DateTime.Now;
                        // Labels keep only the day of the month followed by 号, for example "07号".
                        // Points in different months can therefore share a label.
                        string time1 = time.AddDays(-i).ToString("dd号");
                        gas_consumptionData model = new gas_consumptionData();
                        model.time = time1;
                        model.GasValue = dayValue;
                        Data.Add(model);
                    }
                }

                if (date == "年")
                {
                    for (int i = 0; i < 6; i++)
                    {
                        DateTime time = DateTime.Now;
                        // Labels keep only the month number followed by 月, so six months back from
                        // early in a year reaches last year's months without showing the year.
                        string time1 = time.AddMonths(-i).ToString("MM月");
                        gas_consumptionData model = new gas_consumptionData();
                        model.time = time1;
                        model.GasValue = monthValue;
                        Data.Add(model);
                    }
                }
                jg.code = 200;
                jg.msg = "成功";
                jg.data = Data;
            }
            catch (Exception e)
            {
                jg.code = 500;
                jg.msg = "失败，" + e.Message;
            }

            // The HTTP status is always 200 OK, and jg.code carries the outcome.
            HttpResponseMessage result = new HttpResponseMessage { Content = new StringContent(JsonConvert.SerializeObject(jg), Encoding.GetEncoding("UTF-8"), "application/json") };
            return result;
        }
    }
}
