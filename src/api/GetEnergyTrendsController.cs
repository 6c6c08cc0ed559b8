/*
 * Serves a six-bucket energy trend for the devices whose FloorName equals one fixed value, by
 * hour, day or month depending on the date argument. It first loads that device list, then for
 * each bucket computes an end point and a start point and ensures both monthly electricity tables
 * exist. For every device it sums EH over rows at the end point and at the start point. It reports
 * the end total minus the start total per bucket. The result, or an error code and message, is
 * serialised as a get_energy_trend object in a JSON body.
 */
using System;
using System.Collections.Generic;
using System.Configuration;
using System.Linq;
using System.Net.Http;
using System.Text;
using System.Web.Http;
using DataServer;
using BLL = DataServer.BLL;
using DataServer.api;
using DataServer.Model;
using Newtonsoft.Json;

namespace MelbeVel.Controllers.api
{
    /// <summary>
    /// Web API controller with one GET action; the two business-layer objects are its only fields.
    /// </summary>
    public class GetEnergyTrendsController : ApiController
    {
        /// <summary>
        /// Used to check for, create and load the monthly electricity_data_yyyyMM tables.
        /// </summary>
        BLL.electricity_data bll = new BLL.electricity_data();

        /// <summary>
        /// Used to fetch the device list whose IDs restrict which electricity rows are summed.
        /// </summary>
        BLL.device_info bll_info = new BLL.device_info();
        /// <summary>
        /// "日" selects hourly, "月" daily and "年" monthly buckets, six of each, with the current
        /// bucket first.
        /// </summary>
        public HttpResponseMessage Get(string date="")
        {
            get_energy_trend entity = new get_energy_trend();

            // Read before the try block, so a failure here is not turned into a code-500 body.
            var _dataBase = ConfigurationManager.AppSettings["MySQLDataBase"].ToString();

            try
            {
                // An empty argument gives code 201. An unmatched non-empty value gives code 200
                // with an empty list.
                if (!string.IsNullOrEmpty(date))
                {
                    List<energy_trendData> _list =new List<energy_trendData>();

                    // Only devices with this exact FloorName count; if none match, every bucket's
                    // sums stay 0 and every value is 0.
                    var list = bll_info.GetModelList("").Where(x => x.FloorName == "科技馆负一层地源热泵").ToList();

                    // One clock reading anchors all buckets so they line up even if processing
                    // crosses an hour.
                    DateTime dt = DateTime.Now;

                    if (date == "日")
                    {
                        for (int i = 0; i < 6; i++)
                        {
                            // End of hourly bucket i, e.g. at 09:20, i=0 gives 09:00:00 and i=5
                            // gives 04:00:00.
                            string jdate = dt.AddHours(-i).ToString("yyyy-MM-dd HH:00:00");

                            // End and start may lie in different monthly tables when the hour
                            // straddles midnight on the 1st, so each gets its own index and
                            // existence check.
                            string jindex = dt.AddHours(-i).ToString("yyyyMM");
                            var table1 = bll.IsExistsTable(_dataBase, "electricity_data_" + jindex);
                            if (!table1)
                            {
                                // Creating a missing table lets the later query run for a month
                                // with no rows, so that point sums to 0.
                                bll.CreateTable(jindex);
                            }

                            // Start of hourly bucket i, one hour before its end: 08:00:00 for i=0
                            // at 09:20.
                            string sdate = dt.AddHours(-(i + 1)).ToString("yyyy-MM-dd HH:00:00");

                            string sindex = dt.AddHours(-(i + 1)).ToString("yyyyMM");
                            var table2 = bll.IsExistsTable(_dataBase, "electricity_data_" + sindex);
                            if (!table2)
                            {
                                bll.CreateTable(sindex);
                            }


                            // Nullable sums: a single null EH from any device turns the total
                            // null, and the bucket value with it.
                            decimal? jsum = 0;
                            decimal? ssum = 0;

                            // For every device in the filtered list, both points' rows are loaded
                            // and added into the shared end and start totals for this bucket.
                            foreach (var item in list)
                            {
                                // The month table is fetched again for each device, then filtered
                                // in memory by device ID and exact timestamp.
                                List<electricity_data> jlist = bll.GetModelListDate("", jindex).Where(x => x.DeviceId == item.DeviceId&&x.EntireTime == Convert.ToDateTime(jdate)).ToList();

                                List<electricity_data> slist = bll.GetModelListDate("", sindex).Where(x => x.DeviceId==item.DeviceId&& x.EntireTime == Convert.ToDateTime(sdate)).ToList();

                           
                                foreach (var item1 in jlist)
                                {
                                    jsum = jsum + item1.EH;
                                }

                                foreach (var item2 in slist)
                                {
                                    ssum = ssum + item2.EH;
                                }

                            }


                            energy_trendData _data = new energy_trendData();
                            // The label uses dt, so it names the hour of jdate.
                            _data.time = dt.AddHours(-i).ToString("HH:00");
                            // Value is total at the end point minus total at the start point
                            // across all listed devices.
                            _data.EH = jsum - ssum;

                            _list.Add(_data);

                        }
                    }
                    else if (date == "月")
                    {
                        for (int i = 0; i < 6; i++)
                        {
                            string jdate = string.Empty;
                            // Today's bucket ends at the current whole hour. Earlier days end at
                            // the next midnight.
                            if (i == 0)
                            {
                                jdate = dt.AddDays(-i).ToString("yyyy-MM-dd HH:00:00");
                            }
                            else
                            {
                                // For earlier days the end is the following midnight: i=1 gives
                                // today's 00:00:00, the end of yesterday.
                                jdate = dt.AddDays(-i + 1).ToString("yyyy-MM-dd 00:00:00");
                            }

                            // The end point's month picks the table; at i=1 on the 1st of a month
                            // this is the current month, while the start is in the previous one.
                            string jindex = Convert.ToDateTime(jdate).ToString("yyyyMM");
                            var table1 = bll.IsExistsTable(_dataBase, "electricity_data_" + jindex);
                            if (!table1)
                            {
                                bll.CreateTable(jindex);
                            }

                            // The start point is midnight at the start of day i. For i=0 the
                            // bucket spans today 00:00 to the current hour.
                            string sdate = dt.AddDays(-i).ToString("yyyy-MM-dd 00:00:00");

                            // Start point's month, which for daily buckets is the month of day i
                            // itself.
                            string sindex = dt.AddDays(-i).ToString("yyyyMM");
                            var table2 = bll.IsExistsTable(_dataBase, "electricity_data_" + sindex);
                            if (!table2)
                            {
                                bll.CreateTable(sindex);
                            }


                     

                            decimal? jsum = 0;
                            decimal? ssum = 0;


                            foreach (var item in list)
                            {
                                // Matches rows for this device at the bucket's end; duplicate rows
                                // at the same stamp would each be added.
                                List<electricity_data> jlist = bll.GetModelListDate("", jindex).Where(x => x.DeviceId == item.DeviceId && x.EntireTime == Convert.ToDateTime(jdate)).ToList();

                                List<electricity_data> slist = bll.GetModelListDate("", sindex).Where(x => x.DeviceId == item.DeviceId && x.EntireTime == Convert.ToDateTime(sdate)).ToList();




                                foreach (var item1 in jlist)
                                {
                                    jsum = jsum + item1.EH;
                                }

                                foreach (var item2 in slist)
                                {
                                    ssum = ssum + item2.EH;
                                }

                            }




                            energy_trendData _data = new energy_trendData();
                            // Daily labels show the day of the month of the bucket's start date.
                            _data.time = dt.AddDays(-i).ToString("dd号");
                            _data.EH = jsum - ssum;

                            _list.Add(_data);

                        }
                    }
                    else if (date == "年")
                    {
                        // Each monthly bucket runs from the 1st of the month i back at 00:00 to
                        // the 1st of the month i-1 back at 00:00. For i=0 it runs to the current
                        // whole hour instead.
                        for (int i = 0; i < 6; i++)
                        {
                            DateTime jdate;
                            if (i == 0)
                            {
                                // For i=0, AddMonths(0) leaves dt unchanged, so the end point is
                                // the current whole hour.
                                var temp = dt.AddMonths(-i).ToString("yyyy-MM-dd HH:00:00");

                                jdate = Convert.ToDateTime(temp);
                            }
                            else 
                            {
                                // First of the month i-1 ahead of the target. For i=2, this is the
                                // 1st of last month, where the month two back ends.
                                var temp = dt.AddMonths(-i + 1).ToString("yyyy-MM-01 00:00:00");

                                jdate =Convert.ToDateTime(temp);
                            }
                            // For i>0 the end point's month is the one after the bucket's own
                            // month, so jindex and sindex differ.
                            var jindex =jdate.ToString("yyyyMM");

                            var table1 = bll.IsExistsTable(_dataBase, "electricity_data_" + jindex);
                            if (!table1)
                            {
                                bll.CreateTable(jindex);
                            }
                            // The start of each monthly bucket is the 1st of the month i back, at
                            // 00:00.
                            var temp1 = dt.AddMonths(-i).ToString("yyyy-MM-01 00:00:00");

                            // sdate is the 1st of the month i back at 00:00; for i=1 that is the
                            // 1st of last month.
                            var sdate =Convert.ToDateTime(temp1);

                            var sindex = sdate.ToString("yyyyMM");
                            var table2 = bll.IsExistsTable(_dataBase, "electricity_data_" + sindex);
                            if (!table2)
                            {
                                bll.CreateTable(sindex);
                            }


                            decimal? jsum = 0;
                            decimal? ssum = 0;
                            foreach (var item in list)
                            {
                                // jdate and sdate are DateTime values here, so Convert.ToDateTime
                                // hands them back unchanged.
                                List<electricity_data> jlist = bll.GetModelListDate("", jindex).Where(x => x.DeviceId == item.DeviceId && x.EntireTime == Convert.ToDateTime(jdate)).ToList();

                                List<electricity_data> slist = bll.GetModelListDate("", sindex).Where(x => x.DeviceId == item.DeviceId && x.EntireTime == Convert.ToDateTime(sdate)).ToList();


                                foreach (var item1 in jlist)
                                {
                                    jsum = jsum + item1.EH;
                                }

                                foreach (var item2 in slist)
                                {
                                    ssum = ssum + item2.EH;
                                }
                            }



                            energy_trendData _data = new energy_trendData();
                            // The label comes from sdate, the month the bucket covers.
                            _data.time = sdate.ToString("MM月");
                            // Monthly value: end total minus start total summed over the listed
                            // devices.
                            _data.EH = jsum - ssum;

                            _list.Add(_data);

                        }
                    }

                    // Code 200 is set whenever the loops finish without an exception, including
                    // for an unrecognised option.
                    entity.code = 200;
                    entity.msg = "成功";
                    entity.data = _list;
                }
                else
                {
                    entity.code = 201;
                    entity.msg = "参数不能为空";
                }
            }
            catch (Exception e)
            {
                // Any exception from the device query, table handling or summing yields code 500
                // and the exception message, with no partial data.
                entity.code = 500;
                entity.msg = "失败，" + e.Message;
            }

            // The response keeps the default HTTP status; success or failure is carried only by
            // code and msg in the serialised entity.
            HttpResponseMessage result = new HttpResponseMessage { Content = new StringContent(JsonConvert.SerializeObject(entity), Encoding.GetEncoding("UTF-8"), "application/json") };

            return result;
        }
    }
}
