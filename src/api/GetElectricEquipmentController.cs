/*
 * Ranks every device by its EH reading at the start of the current hour minus its reading at
 * midnight yesterday, largest first. Readings come from monthly tables named electricity_data_
 * plus yyyyMM. The tables for this month and for yesterday's month are checked, and created when
 * missing, before any reading is fetched. The list is returned as JSON together with a code and a
 * message.
 */
using System;
using System.Collections.Generic;
using System.Configuration;
using System.Linq;
using System.Net.Http;
using System.Text;
using System.Web;
using System.Web.Http;
using DataServer.api;
using DataServer.Model;
using Newtonsoft.Json;

namespace MelbeVel.Controllers.api
{
    public class GetElectricEquipmentController : ApiController
    {
        DataServer.BLL.electricity_data bll = new DataServer.BLL.electricity_data();

        DataServer.BLL.device_info bll_info = new DataServer.BLL.device_info();

        [HttpGet]
        public HttpResponseMessage Get()
        {
            get_electrical_ranking gtc = new get_electrical_ranking();
            try
            {
                List<electrical_rankingData> re = new List<electrical_rankingData>();
                string dataServerName = ConfigurationManager.AppSettings["MySQLDataBase"].ToString();
                DateTime dateTime = DateTime.Now;
                string tableName = dateTime.ToString("yyyyMM");
                bool isTrue = bll.IsExistsTable(dataServerName, "electricity_data_" + tableName);
                if (isTrue == false)
                {
                    bll.CreateTable(tableName);
                }

                // Truncated to the hour, so a call at 14:37 matches only rows whose EntireTime is
                // 14:00:00 today.
                string jdate = DateTime.Now.ToString("yyyy-MM-dd HH:00:00");

                dateTime = DateTime.Now;
                dateTime = dateTime.AddDays(-1);
                string zdate = dateTime.ToString("yyyy-MM-dd 00:00:00");
                dateTime = DateTime.Now;
                // Differs from tableName only on the first of a month; for example, on 1 March it
                // names the February table.
                string tableName1 = dateTime.AddDays(-1).ToString("yyyyMM");
                bool isTrue1 = bll.IsExistsTable(dataServerName, "electricity_data_" + tableName1);
                if (isTrue1 == false)
                {
                    bll.CreateTable(tableName1);
                }

                List<device_info> lst = bll_info.GetModelList("");
                foreach (device_info item in lst)
                {
                    // Declared for each device, so a device with no matching row gets a null
                    // value rather than the previous device's reading.
                    decimal? tadev = null;
                    decimal? ydev = null;
                    electrical_rankingData data = new electrical_rankingData();
                    data.ElectricaName = item.DeviceName;
                    // The month table is fetched again for each device and then narrowed to this
                    // device and this hour.
                    List<electricity_data> emL = bll.GetModelListDate("", tableName).Where(x => x.DeviceId == item.DeviceId && x.EntireTime == Convert.ToDateTime(jdate)).ToList();
                    List<electricity_data> emL1 = bll.GetModelListDate("", tableName1).Where(x => x.DeviceId == item.DeviceId && x.EntireTime == Convert.ToDateTime(zdate)).ToList();
                    // If several rows match, the EH of the last one is kept.
                    foreach (electricity_data item1 in emL)
                    {
                        tadev = item1.EH;
                    }
                    foreach (electricity_data item1 in emL1)
                    {
                        ydev = item1.EH;
                    }
                    // Lifted decimal? subtraction gives null when either side is null; otherwise,
                    // for example, 1250 now and 1000 at midnight yesterday gives 250.
                    data.ElectricaValue = tadev - ydev;
                    re.Add(data);
                    
                }


                // Nullable comparison treats null as smallest, so devices without a value come
                // last.
                List<electrical_rankingData> dataS = re.OrderByDescending(x => x.ElectricaValue).ToList();
                gtc.code = 200;
                gtc.msg = "成功";
                gtc.data = dataS;
            }
            catch (Exception ex)
            {
                // Any exception here, including a missing MySQLDataBase setting, gives code 500
                // with the message appended and leaves data unset.
                gtc.code = 500;
                gtc.msg = "失败，" + ex.Message;
            }
            // The HTTP status stays at its default of 200 OK; success or failure shows only in
            // gtc.code in the body.
            var result = new HttpResponseMessage { Content = new StringContent(JsonConvert.SerializeObject(gtc), Encoding.GetEncoding("UTF-8"), "application/json") };
            return result;

        }
    }
}
