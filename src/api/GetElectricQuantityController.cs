/*
 * Serves six-bucket electricity consumption totals over all devices, by hour, day or month
 * depending on the date argument. For each bucket it takes an end point and a start point and
 * ensures the electricity_data_yyyyMM table exists for each point's month. It then sums EH over
 * every row stamped exactly at that point and reports the end sum minus the start sum. The result,
 * or an error code and message, is serialised into a JSON body of a get_electric_quantity object.
 */
using System;
using System.Collections.Generic;
using System.Configuration;
using System.Linq;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Text;
using System.Web.Http;
using DataServer;
using BLL = DataServer.BLL;
using DataServer.api;
using DataServer.Model;
using log4net;
using Newtonsoft.Json;

namespace MelbeVel.Controllers.api
{
    /// <summary>
    /// Web API controller whose single GET action builds the consumption series; it holds no state
    /// between requests apart from the two business-layer objects.
    /// </summary>
    public class GetElectricQuantityController : ApiController
    {
        /// <summary>
        /// Business-layer access to the monthly electricity tables: existence check, table creation
        /// and loading a month's rows.
        /// </summary>
        BLL.electricity_data bll = new BLL.electricity_data();

        BLL.device_info bll_info=new BLL.device_info();
    
        /// <summary>
        /// The date argument selects the bucket size: "日" gives six hourly buckets, "月" six daily
        /// buckets and "年" six monthly buckets, each newest first.
        /// </summary>
        public HttpResponseMessage Get(string date="")
        {
            get_electric_quantity entity = new get_electric_quantity();

            // This read sits outside the try, so an exception here does not become a code-500
            // body.
            var _dataBase = ConfigurationManager.AppSettings["MySQLDataBase"].ToString();

            try
            {
               // An empty argument yields code 201 with no data. A non-empty value matching none
               // of the three options still yields code 200 with an empty list.
               if (!string.IsNullOrEmpty(date))
                {
                    List<electric_quantityData> _list=new List<electric_quantityData>();

                    // The clock is read once so all six buckets are measured from the same
                    // instant, even if the loop runs past an hour boundary.
                    DateTime dt = DateTime.Now;

                    if (date == "日")
                    {
                        // i counts back from the current bucket, so the list runs from the current
                        // bucket first to the oldest last.
                        for (int i = 0; i < 6; i++)
                        {
                            // End point of hourly bucket i: at 14:37, i=0 gives today's 14:00:00
                            // and i=1 gives 13:00:00.
                            string jdate = dt.AddHours(-i).ToString("yyyy-MM-dd HH:00:00");

                            // The end and start can fall in different monthly tables. At 00:30 on
                            // the 1st, i=0 ends at 00:00 in this month's table but starts at 23:00
                            // in last month's.
                            string jindex = dt.AddHours(-i).ToString("yyyyMM");
                            var table1 = bll.IsExistsTable(_dataBase, "electricity_data_" + jindex);
                            if (!table1)
                            {
                                // Creating the table first lets the following query run for a
                                // month with no data, in which case that point sums to 0.
                                bll.CreateTable(jindex);
                            }

                            // Start point of hourly bucket i is one hour earlier than its end:
                            // 13:00:00 for i=0 at 14:37.
                            string sdate = dt.AddHours(-(i+1)).ToString("yyyy-MM-dd HH:00:00");

                            string sindex = dt.AddHours(-(i+1)).ToString("yyyyMM");
                            var table2 = bll.IsExistsTable(_dataBase, "electricity_data_" + sindex);
                            if (!table2)
                            {
                                bll.CreateTable(sindex);
                            }


                            // The whole month table is loaded and filtered in memory by exact
                            // timestamp equality, so only rows stamped exactly on the point count.
                            List<electricity_data> jlist = bll.GetModelListDate("", jindex).Where(x => x.EntireTime == Convert.ToDateTime(jdate)).ToList();

                            List<electricity_data> slist = bll.GetModelListDate("", sindex).Where(x => x.EntireTime == Convert.ToDateTime(sdate)).ToList();


                            // The sums are nullable. One row with a null EH makes that sum null,
                            // and the reported value then becomes null too.
                            decimal? jsum = 0;
                            decimal? ssum = 0;
                            
                            foreach (var item in jlist)
                            {
                                jsum = jsum + item.EH;
                            }

                            foreach (var item in slist)
                            {
                                ssum = ssum + item.EH;
                            }



                            electric_quantityData _data = new electric_quantityData();
                            // The label is taken from dt, so it names the hour of jdate.
                            _data.time = dt.AddHours(-i).ToString("HH:00");
                            // The bucket's value is the end total minus the start total. If no
                            // rows match either point, both sums stay 0 and the value is 0.
                            _data.EH = jsum-ssum;

                            _list.Add(_data);

                        }
                    }
                    else if (date == "月")
                    {
                        for (int i = 0; i < 6; i++)
                        {
                            string jdate=string.Empty;
                            // The current day ends at the current whole hour, so today's bucket
                            // covers consumption so far. Earlier days end at the next midnight.
                            if (i == 0)
                            {
                                jdate=dt.AddDays(-i).ToString("yyyy-MM-dd HH:00:00");
                            }
                            else
                            {
                                // For i=1 this gives today's 00:00:00, the moment yesterday ends.
                                // For i=2 it gives yesterday's 00:00:00.
                                jdate=dt.AddDays(-i + 1).ToString("yyyy-MM-dd 00:00:00");
                            }


                            // The table index is taken from the parsed end point. On the 1st of a
                            // month, i=1 ends today in this month's table but starts yesterday in
                            // last month's.
                            string jindex = Convert.ToDateTime(jdate).ToString("yyyyMM");
                            var table1 = bll.IsExistsTable(_dataBase, "electricity_data_" + jindex);
                            if (!table1)
                            {
                                bll.CreateTable(jindex);
                            }

                            // The subtracted point is midnight at the start of day i. Day i=0
                            // therefore runs from today 00:00 to the current hour.
                            string sdate = dt.AddDays(-i).ToString("yyyy-MM-dd 00:00:00");

                            string sindex = dt.AddDays(-i).ToString("yyyyMM");
                            var table2 = bll.IsExistsTable(_dataBase, "electricity_data_" + sindex);
                            if (!table2)
                            {
                                bll.CreateTable(sindex);
                            }


                            List<electricity_data> jlist = bll.GetModelListDate("", jindex).Where(x => x.EntireTime == Convert.ToDateTime(jdate)).ToList();

                            List<electricity_data> slist = bll.GetModelListDate("", sindex).Where(x => x.EntireTime == Convert.ToDateTime(sdate)).ToList();


                            decimal? jsum = 0;
                            decimal? ssum = 0;

                            foreach (var item in jlist)
                            {
                                jsum = jsum + item.EH;
                            }

                            foreach (var item in slist)
                            {
                                ssum = ssum + item.EH;
                            }



                            electric_quantityData _data = new electric_quantityData();
                            // Daily buckets are labelled with the day of the month of their start
                            // point.
                            _data.time = dt.AddDays(-i).ToString("dd号");
                            _data.EH = jsum - ssum;

                            _list.Add(_data);

                        }
                    }
                    else if (date == "年")
                    {
                        // Each monthly bucket ends at the 1st of the month i-1 back, at 00:00.
                        // It starts at the 1st of the month i back, at 00:00. For i=0 the end is
                        // the current whole hour instead.
                        for (int i = 0; i < 6; i++)
                        {

                            DateTime jdate;
                            if (i == 0)
                            {
                                // With i=0 both AddMonths and AddDays leave the time unchanged, so
                                // this is the current whole hour.
                                jdate = Convert.ToDateTime(dt.AddMonths(-i).ToString("yyyy-MM-dd HH:00:00")).AddDays(-i);
                            }
                            else
                            {
                                // Moving forward i-1 months and going to the 1st gives the end of
                                // the month i back. For i=1, that is the 1st of this month.
                                jdate = Convert.ToDateTime(dt.AddMonths(-i+1).ToString("yyyy-MM-01 00:00:00"));
                            }
                            // For i=0 this is the current month; for i>0 it is the month after the
                            // bucket's own month.
                            var jindex = jdate.ToString("yyyyMM");
                            var table1 = bll.IsExistsTable(_dataBase, "electricity_data_" + jindex);
                            if (!table1)
                            {
                                bll.CreateTable(jindex);
                            }
                            // Start of monthly bucket i: for i=0 the 1st of the current month, and
                            // for i=2 the 1st of the month two back.
                            var sdate = Convert.ToDateTime(dt.AddMonths(-i).ToString("yyyy-MM-01 00:00:00"));
                            var sindex = sdate.ToString("yyyyMM");
                            var table2 = bll.IsExistsTable(_dataBase, "electricity_data_" + sindex);
                            if (!table2)
                            {
                                bll.CreateTable(sindex);
                            }

                            // jdate is already a DateTime here, so Convert.ToDateTime returns it
                            // as is rather than parsing a string.
                            List<electricity_data> jlist = bll.GetModelListDate("", jindex).Where(x => x.EntireTime == Convert.ToDateTime(jdate)).ToList();

                            List<electricity_data> slist = bll.GetModelListDate("", sindex).Where(x => x.EntireTime == Convert.ToDateTime(sdate)).ToList();


                            decimal? jsum = 0;
                            decimal? ssum = 0;

                            foreach (var item in jlist)
                            {
                                jsum = jsum + item.EH;
                            }

                            foreach (var item in slist)
                            {
                                ssum = ssum + item.EH;
                            }



                            electric_quantityData _data = new electric_quantityData();
                            // The label comes from sdate, the month the bucket covers.
                            _data.time = sdate.ToString("MM月");
                            _data.EH = jsum - ssum;

                            _list.Add(_data);

                        }
                    }

                    // Success is reported whenever no exception occurred, whatever the option.
                    entity.code = 200;
                    entity.msg = "成功";
                    entity.data = _list;
                }
                else
                {
                    entity.code = 201;
                    entity.msg = "参数为空";
                }
            }
            catch (Exception e)
            {
                // Any exception from the table checks, queries or arithmetic ends the request with
                // code 500 and the exception message; rows already built are not returned.
                entity.code = 500;
                entity.msg = "失败，" + e.Message;
            }

            // The HTTP status stays the default, so callers must read code in the JSON body to
            // learn the outcome.
            HttpResponseMessage result = new HttpResponseMessage { Content = new StringContent(JsonConvert.SerializeObject(entity), Encoding.GetEncoding("UTF-8"), "application/json") };

            return result;
           
        }


     
    }
}
