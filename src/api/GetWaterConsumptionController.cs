/*
 * Returns six water consumption values, newest first, for the period chosen by the date query
 * value: hourly, daily or monthly. All water_data rows are loaded once and then searched in memory
 * by exact EntireTime; each value is the WaterYield at a period's end minus the WaterYield at its
 * start. A missing reading counts as 0, and a date value matching none of the three branches
 * returns an empty list with code 200.
 */
using DataServer;
using DataServer.api;
using BLL = DataServer.BLL;
using DataServer.Model;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Text;
using System.Web.Http;

namespace MelbeVel.Controllers.api
{
    public class GetWaterConsumptionController : ApiController
    {
        BLL.water_data bll = new BLL.water_data();
        // GET api/<controller>
        public HttpResponseMessage Get(string date = "")
        {
            //返回实体
            get_water_consumption entity = new get_water_consumption();
            try
            {
                List<water_consumptionData> list = new List<water_consumptionData>();

                // Loaded once; every branch below filters this list instead of querying again.
                var dt = bll.GetModelList("");                
                if (date == "日")
                {
                    // Hourly branch: at 14:25, i=0 gives the label 14:00 and compares 14:00:00
                    // with 13:00:00; i=5 compares 09:00:00 with 08:00:00.
                    for (int i = 0; i < 6; i++)
                    {
                        var datestart = DateTime.Now;
                        string time = datestart.AddHours(-i).ToString("HH:00");

                        var zs = datestart.AddHours(-i).ToString("yyyy-MM-dd HH:00:00");//整数
                        var ds = datestart.AddHours(-(i + 1)).ToString("yyyy-MM-dd HH:00:00");//跑数
                        // When several rows share a timestamp, the loop keeps the last WaterYield.
                        List<water_data> zdt = dt.Where(x => x.EntireTime == Convert.ToDateTime(zs)).ToList();
                        decimal? zz = 0;
                        foreach (var item in zdt)
                        {
                            zz = item.WaterYield;
                        }
                        List<water_data> ddt = dt.Where(x => x.EntireTime == Convert.ToDateTime(ds)).ToList();
                        decimal? dd = 0;
                        foreach (var item in ddt)
                        {
                            dd = item.WaterYield;
                        }
                        water_consumptionData aitem = new water_consumptionData();
                        aitem.time = time;
                        // The difference passes through unchanged, so a smaller or missing end
                        // reading yields a negative value.
                        aitem.WaterValue = zz - dd;                              
                        list.Add(aitem);
                    }                    
                }
                // Daily branch, labelled by day of month; each entry spans from midnight of the
                // previous day to midnight of the labelled day, except i=0, which ends at the
                // current hour.
                if (date == "月")
                {
                    for (int i = 0; i < 6; i++)
                    {
                        var datestart = DateTime.Now;

                        string time = datestart.AddDays(-i).ToString("dd号");
                        string zs = "";
                        // At 14:25, i=0 compares today 14:00:00 with yesterday 00:00:00; i=1
                        // compares yesterday 00:00:00 with the day before's 00:00:00.
                        if (i == 0)
                        {
                            zs = datestart.AddDays(-i).ToString("yyyy-MM-dd HH:00:00");//整数
                        }
                        else
                        {
                            zs = datestart.AddDays(-i).ToString("yyyy-MM-dd 00:00:00");//整数
                        }
                        var ds = datestart.AddDays(-(i + 1)).ToString("yyyy-MM-dd 00:00:00");//跑数

                        List<water_data> zdt = dt.Where(x => x.EntireTime == Convert.ToDateTime(zs)).ToList();
                        decimal? zz = 0;
                        foreach (var item in zdt)
                        {
                            zz = item.WaterYield;
                        }
                        List<water_data> ddt = dt.Where(x => x.EntireTime == Convert.ToDateTime(ds)).ToList();
                        decimal? dd = 0;
                        foreach (var item in ddt)
                        {
                            dd = item.WaterYield;
                        }
                        water_consumptionData aitem = new water_consumptionData();
                        aitem.time = time;
                        aitem.WaterValue = zz - dd;
                        list.Add(aitem);
                    }

                }
                // Monthly branch, labelled by month number; each entry compares the last day of
                // the labelled month at 00:00 with the last day of the month before it at 00:00.
                if (date == "年")
                {
                    for (int i = 0; i < 6; i++)
                    {
                        var datestart = DateTime.Now;

                        string time = datestart.AddMonths(-i).ToString("MM月");
                        string zs = "";

                        DateTime ztime;
                        // The newest month has no finished last day yet, so its end point is the
                        // current hour instead.
                        if (i == 0)
                        {
                            zs = datestart.AddMonths(-i).ToString("yyyy-MM-dd HH:00:00");//整数
                            ztime = Convert.ToDateTime(zs);
                        }
                        else
                        {
                            // The first day of the month after the labelled one, minus one day,
                            // gives the labelled month's last day at 00:00.
                            zs = datestart.AddMonths(-i + 1).ToString("yyyy-MM-01 00:00:00");//整数
                            var ztimes = Convert.ToDateTime(zs);
                            ztime = ztimes.AddDays(-1);
                        }
                                                
                        
                        var ds = datestart.AddMonths(-i).ToString("yyyy-MM-01 00:00:00");//跑数                      
                        var dss = Convert.ToDateTime(ds);
                        // The first day of the labelled month minus one day is the previous
                        // month's last day, used as the start reading.
                        var stime = dss.AddDays(-1);//上个月跑数

                        List<water_data> zdt = dt.Where(x => x.EntireTime == Convert.ToDateTime(ztime)).ToList();
                        decimal? zz = 0;
                        foreach (var item in zdt)
                        {
                            zz = item.WaterYield;
                        }
                        List<water_data> ddt = dt.Where(x => x.EntireTime == stime).ToList();
                        decimal? dd = 0;
                        foreach (var item in ddt)
                        {
                            dd = item.WaterYield;
                        }
                        water_consumptionData aitem = new water_consumptionData();
                        aitem.time = time;
                        aitem.WaterValue = zz - dd;
                        list.Add(aitem);
                    }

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
            // Code 500 only changes the body; the HTTP status stays 200.
            HttpResponseMessage result = new HttpResponseMessage { Content = new StringContent(JsonConvert.SerializeObject(entity), Encoding.GetEncoding("UTF-8"), "application/json") };
            return result;
        }
        

}
}
