/*
 * Reports, for each device on one fixed floor, how much its EH reading rose from yesterday's
 * midnight to the start of the current hour. Readings come from monthly electricity_data_yyyyMM
 * tables, which are created when absent so the later queries have a table to read. Each result row
 * carries the device name, a constant state of 1 and the difference; an exception inside the try
 * block makes the reply code 500 without data.
 */
using DataServer;
using BLL = DataServer.BLL;
using DataServer.api;
using DataServer.Model;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Configuration;
using System.Linq;
using System.Net.Http;
using System.Text;
using System.Web.Http;

namespace MelbeVel.Controllers.api
{
    public class GetRunningStatusController : ApiController
    {
        BLL.electricity_data bll = new BLL.electricity_data();
        BLL.device_info bll_info = new BLL.device_info();
        // GET api/<controller>
        public HttpResponseMessage Get()
        {
            //返回实体
            get_running_status entity = new get_running_status();
            string MySQLDataBase = ConfigurationManager.AppSettings["MySQLDataBase"].ToString();
            try
            {
                List<running_statusData> list = new List<running_statusData>();
                string NowTable = DateTime.Now.ToString("yyyyMM");

                var dt = DateTime.Now;
                  

                // All devices are loaded and then filtered in memory by exact floor name; no match
                // yields an empty data list with code 200.
                var device = bll_info.GetModelList("").Where(x=>x.FloorName== "科技馆负一层地源热泵").ToList();
                // Truncated to the hour so it can equal a stored EntireTime; at 14:25 this is
                // today 14:00:00, and sdate below is yesterday 00:00:00.
                string jdate = dt.ToString("yyyy-MM-dd HH:00:00");
                // 获取当前月份的表
                var jtableName = dt.ToString("yyyyMM");
                bool jflag = bll.IsExistsTable(MySQLDataBase, "electricity_data_" + jtableName);
                if (!jflag)
                {
                    bll.CreateTable(jtableName);
                }
                string sdate = dt.AddDays(-1).ToString("yyyy-MM-dd 00:00:00");
                // On the 1st of a month yesterday belongs to the previous month, so its table name
                // is computed and checked separately from the current one.
                var stableName = dt.AddDays(-1).ToString("yyyyMM");
                bool sflag = bll.IsExistsTable(MySQLDataBase, "electricity_data_" + stableName);
                if (!sflag)
                {
                    bll.CreateTable(stableName);
                }

                decimal? jbegin = 0;
                decimal? sbegin = 0;

                foreach (device_info aitem in device)
                {
                    jbegin = 0;
                    sbegin = 0;
                    running_statusData sdata = new running_statusData();
                    sdata.DeviceName = aitem.DeviceName;
                    sdata.DeviceState = 1;
                    List<electricity_data> njlist = bll.GetModelListDate("", jtableName).Where(x => x.DeviceId == aitem.DeviceId && x.EntireTime == Convert.ToDateTime(jdate)).ToList();
                    List<electricity_data> nslist = bll.GetModelListDate("", stableName).Where(x => x.DeviceId == aitem.DeviceId && x.EntireTime == Convert.ToDateTime(sdate)).ToList();

                    // If several rows match, the last one wins; if none match, the reading stays 0
                    // from the reset at the top of the loop.
                    foreach (var item in njlist)
                    {
                        jbegin = item.EH;

                    }
                    foreach (var item in nslist)
                    {
                        sbegin = item.EH;
                    }
                    // Example: readings of 1520 now and 1400 at yesterday's midnight give EH 120.
                    sdata.EH = jbegin - sbegin;
                    list.Add(sdata);
                }

                entity.code = 200;
                entity.msg = "成功";
                entity.data = list;
                
            }
            catch (Exception ex)
            {
                entity.code = 500;
                entity.msg = "失败，" + ex.Message;
            }
            HttpResponseMessage result = new HttpResponseMessage { Content = new StringContent(JsonConvert.SerializeObject(entity), Encoding.GetEncoding("UTF-8"), "application/json") };
            return result;
        }
      
    }
}
