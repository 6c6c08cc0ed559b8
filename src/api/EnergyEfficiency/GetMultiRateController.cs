/*
 * Returns every electricity_quantity record as a multi-rate entry. Its five tariff measures are
 * converted to decimals, and its Remark1 value becomes the time label; the entries are sorted by
 * that label as text.
 */
using DataServer.api.EnergyEfficiency;
using DataServer.Model;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Text;
using System.Web.Http;
using Newtonsoft.Json;

namespace MelbeVel.Controllers.api.EnergyEfficiency
{
    public class GetMultiRateController : ApiController
    {
        private DataServer.BLL.electricity_quantity bll = new DataServer.BLL.electricity_quantity();
        public HttpResponseMessage Get()
        {
            get_multi_rate_response model = new get_multi_rate_response();
            try
            {
                // Success is set up front; an exception overwrites code and msg while data stays
                // unset.
                model.code = 200;
                model.msg = "成功";

                // An empty filter loads all rows, and the deferred OrderBy runs when the loop
                // enumerates it.
                var list = bll.GetModelList("").OrderBy(x => x.Remark1);
                List<multi_rate> dataList = new List<multi_rate>();
                foreach (var item in list)
                {
                    multi_rate item_model = new multi_rate();
                    // Convert.ToDecimal turns a null measure into 0 rather than failing.
                    item_model.PointedMeasure = Convert.ToDecimal(item.PointedMeasure);
                    item_model.PeakMeasure = Convert.ToDecimal(item.PeakMeasure);
                    item_model.FlatMeasure = Convert.ToDecimal(item.FlatMeasure);
                    item_model.ValleyMeasure = Convert.ToDecimal(item.ValleyMeasure);
                    item_model.DeepValleyMeasure = Convert.ToDecimal(item.DeepValleyMeasure);
                    item_model.Time = item.Remark1;

                    dataList.Add(item_model);
                }
                model.data = dataList;
            }
            catch (Exception ex)
            {
                model.code = 500;
                model.msg = "失败，" + ex.Message;
            }

            var result = new HttpResponseMessage()
            {
                Content = new StringContent(JsonConvert.SerializeObject(model), Encoding.GetEncoding("UTF-8"), "application/json")
            };

            return result;
        }

    }
}
