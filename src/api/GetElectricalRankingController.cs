/*
 * Reports energy use for three device groups, chosen by DeviceName substrings: 空调, 照明, and 电梯 or
 * 货梯. For each group it sums the EH readings of the group's devices at the start of the current
 * hour and at midnight yesterday, then takes the difference. It labels each result with a group
 * name and returns the three entries as JSON, sorted largest first, with a code and a message. The
 * monthly electricity_data_yyyyMM tables are checked, and created when missing, before any read.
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
    public class GetElectricalRankingController : ApiController
    {
        DataServer.BLL.electricity_data bll = new DataServer.BLL.electricity_data();

        DataServer.BLL.device_info bll_info= new DataServer.BLL.device_info();

        [HttpGet]
        public HttpResponseMessage Get()
        {
            get_electrical_ranking gtc = new get_electrical_ranking();
            // Read outside the try block, so an exception here propagates from Get instead of
            // producing the code 500 body.
            string dataServerName = ConfigurationManager.AppSettings["MySQLDataBase"].ToString();
            try
            {
                List<electrical_rankingData> re = new List<electrical_rankingData>();
                DateTime dateTime = DateTime.Now;
                string tableName = dateTime.ToString("yyyyMM");
                bool isTrue = bll.IsExistsTable(dataServerName, "electricity_data_" + tableName);
                if (isTrue==false)
                {
                    bll.CreateTable(tableName);
                }

                // Truncated to the hour: a call at 09:15 compares against rows stamped 09:00:00
                // today.
                string jdate = DateTime.Now.ToString("yyyy-MM-dd HH:00:00");

                dateTime = DateTime.Now;
                dateTime=dateTime.AddDays(-1);
                // Midnight at the start of yesterday. On the first of a month this date falls in
                // the previous month, so it is read from yesterday's month table.
                string zdate = dateTime.ToString("yyyy-MM-dd 00:00:00");
                dateTime = DateTime.Now;
                // For example, on 1 March this names the February table while tableName names
                // March.
                string tableName1 = dateTime.AddDays(-1).ToString("yyyyMM");
                bool isTrue1 = bll.IsExistsTable(dataServerName, "electricity_data_" + tableName1);
                if (isTrue1 == false)
                {
                    bll.CreateTable(tableName1);
                }

                // The device list is reloaded for each group, so a device whose name matches
                // substrings of more than one group counts in each of them.
                List<device_info> lst = bll_info.GetModelList("").Where(x => x.DeviceName.Contains("空调")).ToList();
                electrical_rankingData data = new electrical_rankingData();
                // Totals start at zero, so a group with no devices or no matching rows reports 0.
                // A single null EH makes the running sum null for good, because lifted addition
                // with null gives null.
                decimal? tadev = 0.0M;
                decimal? ydev = 0.0M;
                foreach (device_info item in lst)
                {
                    // Each device fetches the full month table again and keeps only its own rows
                    // for that hour.
                    List<electricity_data> emL = bll.GetModelListDate("", tableName).Where(x => x.DeviceId == item.DeviceId && x.EntireTime == Convert.ToDateTime(jdate)).ToList();
                    foreach (electricity_data item1 in emL)
                    {
                        // Every matching row is added, so two rows for one device and hour both
                        // contribute.
                        tadev = tadev + item1.EH;
                    }

                    List<electricity_data> emL1 = bll.GetModelListDate("", tableName1).Where(x => x.DeviceId == item.DeviceId && x.EntireTime == Convert.ToDateTime(zdate)).ToList();
                    foreach (electricity_data item1 in emL1)
                    {
                        ydev = ydev + item1.EH;
                    }
                }
                // For example, two units reading 500 and 700 now and 400 and 600 at midnight
                // yesterday give 1200 - 1000 = 200.
                data.ElectricaValue = tadev - ydev;
                data.ElectricaName = "空调系统";
                re.Add(data);
                // Repeats the steps of the first group with fresh accumulators, so the groups do
                // not share totals.
                List<device_info> lst1 = bll_info.GetModelList("").Where(x => x.DeviceName.Contains("照明")).ToList();

                electrical_rankingData data1 = new electrical_rankingData();
                decimal? tadev1 = 0.0M;
                decimal? ydev1 = 0.0M;
                foreach (device_info item in lst1)
                {
                    List<electricity_data> emL = bll.GetModelListDate("", tableName).Where(x => x.DeviceId == item.DeviceId && x.EntireTime == Convert.ToDateTime(jdate)).ToList();
                    foreach (electricity_data item1 in emL)
                    {
                        tadev1 = tadev1 + item1.EH;
                    }

                    List<electricity_data> emL1 = bll.GetModelListDate("", tableName1).Where(x => x.DeviceId == item.DeviceId && x.EntireTime == Convert.ToDateTime(zdate)).ToList();
                    foreach (electricity_data item1 in emL1)
                    {
                        ydev1 = ydev1 + item1.EH;
                    }
                }
                data1.ElectricaValue = tadev1 - ydev1;
                data1.ElectricaName = "照明系统";
                re.Add(data1);

                // A device joins this group if its name contains either substring, and it is
                // counted once even if it contains both.
                List<device_info> lst2 = bll_info.GetModelList("").Where(x => x.DeviceName.Contains("电梯")|| x.DeviceName.Contains("货梯")).ToList();
                electrical_rankingData data2 = new electrical_rankingData();
                decimal? tadev2 = 0.0M;
                decimal? ydev2 = 0.0M;
                foreach (device_info item in lst2)
                {
                    List<electricity_data> emL = bll.GetModelListDate("", tableName).Where(x => x.DeviceId == item.DeviceId && x.EntireTime == Convert.ToDateTime(jdate)).ToList();
                    foreach (electricity_data item1 in emL)
                    {
                        tadev2 = tadev2 + item1.EH;
                    }

                    List<electricity_data> emL1 = bll.GetModelListDate("", tableName1).Where(x => x.DeviceId == item.DeviceId && x.EntireTime == Convert.ToDateTime(zdate)).ToList();
                    foreach (electricity_data item1 in emL1)
                    {
                        ydev2 = ydev2 + item1.EH;
                    }
                }
                data2.ElectricaValue = tadev2 - ydev2;
                data2.ElectricaName = "电梯系统";
                re.Add(data2);
                // Highest value first; a null value sorts after every number.
                List<electrical_rankingData> dataS = re.OrderByDescending(x => x.ElectricaValue).ToList();
                gtc.code = 200;
                gtc.msg = "成功";
                gtc.data = dataS;
            }
            catch (Exception ex)
            {
                // Any exception inside the try gives code 500 with its message appended and no
                // data.
                gtc.code = 500;
                gtc.msg = "失败，" + ex.Message;
            }
            // The HTTP status is left at the default of 200 OK, so callers must read gtc.code.
            var result = new HttpResponseMessage { Content = new StringContent(JsonConvert.SerializeObject(gtc), Encoding.GetEncoding("UTF-8"), "application/json") };
            return result;
        }

        
    }
}
