/*
 * Serves an HTTP GET that reports lighting energy use for six recent periods, each beside a
 * comparison period, as JSON. Before any read it checks the month-suffixed electricity_data tables
 * for this month, the two months before it and the Decembers of the last two years, and creates
 * any that are missing. It then takes the devices whose DeviceName contains 照明. For the date mode
 * 日, 月 or 年 it walks six hours, days or months back from now, summing the P field of those
 * devices' records inside each window and inside its comparison window. Results go newest first
 * into result.data, and any exception turns the body into code 500 with the exception message.
 */
using System;
using System.Collections.Generic;
using System.Configuration;
using System.Linq;
using System.Net.Http;
using System.Web;
using System.Web.Http;

namespace MelbeVel.Controllers.api
{
    public class GetIlluminationLoadController : ApiController
    {
        /// <summary>
        /// Data access for the monthly electricity_data tables: existence checks, creation, and
        /// reads selected by a yyyyMM suffix.
        /// </summary>
        DataServer.BLL.electricity_data bll = new DataServer.BLL.electricity_data();
        /// <summary>
        /// Source of the device list, which is filtered by name to find the lighting devices.
        /// </summary>
        DataServer.BLL.device_info bll_info = new DataServer.BLL.device_info();
        /// <summary>
        /// date selects the mode: 日 gives hourly windows, 月 daily and 年 monthly. The default empty
        /// string or any other value skips all three branches, still runs the table checks, and
        /// returns code 200 with an empty list.
        /// </summary>
        public HttpResponseMessage Get(string date = "")
        {
            //实例化返回对象
            DataServer.api.get_illumination_load result = new DataServer.api.get_illumination_load();
            try
            {
                //实例化动态数组
                List<DataServer.api.illumination_loadData> listData = new List<DataServer.api.illumination_loadData>();

                //获取年月
                string date_ = DateTime.Now.ToString("yyyyMM");
                // Schema name from the MySQLDataBase app setting, passed to every existence check.
                // A missing setting makes ToString throw, which the catch turns into code 500.
                String database = ConfigurationManager.AppSettings["MySQLDataBase"].ToString();
                //判断本月是否建表
                string date_table_date = DateTime.Now.ToString("yyyyMM");

                // The existence check is given the full table name, but CreateTable is given only
                // the yyyyMM suffix.
                bool date_table_date_ = bll.IsExistsTable(database, "electricity_data_" + date_);
                if (!date_table_date_)
                {
                    //没有表，建表
                    bll.CreateTable(date_table_date);
                }
                //判断上个月是否建表
                string date_table_date1 = DateTime.Now.AddMonths(-1).ToString("yyyyMM");

                // The previous month's table is read by the hourly mode in the first hours of the
                // 1st, and by the daily mode in the first days of a month.
                bool date_table_date_1 = bll.IsExistsTable(database, "electricity_data_" + date_table_date1);
                if (!date_table_date_1)
                {
                    //没有表，建表
                    bll.CreateTable(date_table_date1);
                }

                //判断上上个月是否建表
                string date_table_date2 = DateTime.Now.AddMonths(-2).ToString("yyyyMM");

                // Two months back is reached by the daily mode's comparison. For example, on the
                // 3rd the window five days back lies in last month, and its AddMonths(-1)
                // counterpart lies in the month before.
                bool date_table_date_2 = bll.IsExistsTable(database, "electricity_data_" + date_table_date2);
                if (!date_table_date_2)
                {
                    //没有表，建表
                    bll.CreateTable(date_table_date2);
                }

                //判断去年12月是否建表
                string date_table_date3 = DateTime.Now.AddYears(-1).ToString("yyyy12");

                // In the format yyyy12 the digits 12 are copied literally, so this names December
                // of last year whatever the current month is.
                bool date_table_date_3 = bll.IsExistsTable(database, "electricity_data_" + date_table_date3);
                if (!date_table_date_3)
                {
                    //没有表，建表
                    bll.CreateTable(date_table_date3);
                }
                //判断前年12月是否建表
                string date_table_date4 = DateTime.Now.AddYears(-2).ToString("yyyy12");

                // Same literal-12 format, one year further back.
                bool date_table_date_4 = bll.IsExistsTable(database, "electricity_data_" + date_table_date4);
                if (!date_table_date_4)
                {
                    //没有表，建表
                    bll.CreateTable(date_table_date4);
                }

                // The whole device list is loaded and narrowed in memory, so any DeviceName
                // containing 照明 counts. A null DeviceName would make Contains throw and end in
                // code 500.
                List<DataServer.Model.device_info> Lighting = bll_info.GetModelList("").Where(x=>x.DeviceName.Contains("照明")).ToList();

                // Hourly mode: six one-hour windows ending with the current, still-running hour,
                // each compared with the same hour yesterday.
                if (date=="日")
                {
                    for (int i = 0; i < 6; i++)
                    {

                        DataServer.api.illumination_loadData time_data = new DataServer.api.illumination_loadData();
                        int min = i * 60;

                        string date_date = "";
                        // The label matches sdate's hour. Subtracting i*60 minutes from now and
                        // printing HH:00 gives the same hour as truncating first and then
                        // subtracting i hours.
                        time_data.time = DateTime.Now.AddMinutes(-min).ToString("HH:00");

                        // Now is truncated to the whole hour by formatting it with :00:00 and
                        // parsing it back, so 14:37 becomes 14:00.
                        date_date = DateTime.Now.ToString("yyyy-MM-dd HH:00:00");
                        DateTime date_date1 = Convert.ToDateTime(date_date);
                        // With now at 14:37, i = 0 covers [14:00, 15:00) and i = 5 covers [09:00,
                        // 10:00). The end is exclusive, so a record stamped exactly on the hour
                        // falls in one window only.
                        DateTime sdate = date_date1.AddHours(-i);
                        DateTime edate = date_date1.AddHours(-i + 1);

                        //昨日时间
                        DateTime sdate1 = date_date1.AddDays(-1).AddHours(-i);
                        // This is the same hour one day earlier, read from the month table it falls
                        // in.
                        DateTime edate1 = date_date1.AddDays(-1).AddHours(-i + 1);
                        // Totals start at zero once per window and grow across the device loop.
                        // After the loop they hold the sum over all lighting devices, not the last
                        // device alone.
                        decimal? ToDay = 0;
                        decimal? YearDay = 0;
                        // For each device, the whole month table named by the window start's
                        // yyyyMM is read and filtered in memory to that device and window.
                        // Yesterday's window may sit in a different month table than today's.
                        foreach (var item in Lighting)
                        {


                            //今日数据
                            List<DataServer.Model.electricity_data> a = bll.GetModelListDate("", sdate.ToString("yyyyMM")).Where(x => x.DeviceId == item.DeviceId && x.EntireTime >= sdate && x.EntireTime < edate).ToList();

                            //昨日数据
                            List<DataServer.Model.electricity_data> a1 = bll.GetModelListDate("", sdate1.ToString("yyyyMM")).Where(x => x.DeviceId == item.DeviceId && x.EntireTime >= sdate1 && x.EntireTime < edate1).ToList();

                            foreach (var t in a)
                            {

                                // P is nullable. One null P makes the running total null from then
                                // on, and a null total never compares greater.
                                ToDay = ToDay + t.P;
                            }
                            foreach (var t1 in a1)
                            {

                                YearDay = YearDay + t1.P;
                            }
                            //今日耗电量
                            time_data.ToDay = ToDay;
                            //昨日耗电量
                            time_data.YearDay = YearDay;
                            //趋势
                            if (time_data.ToDay > time_data.YearDay)
                            {
                                // Tendency is rewritten after every device from the running
                                // totals, so only the value set after the last device stands.
                                time_data.Tendency = "上升";
                            }
                            else
                            {
                                // Reached on a tie as well, so equal totals report 下降.
                                time_data.Tendency = "下降";
                            }
                        }



                        // With no lighting devices the loop body never runs, and the entry carries
                        // only its time label.
                        listData.Add(time_data);
                    }

                }
              
                else if (date == "月")
                {

                    // Daily mode: six calendar days back from today, today still partial, each
                    // compared with the same day number one month earlier.
                    for (int i = 0; i < 6; i++)
                    {

                        DataServer.api.illumination_loadData time_data = new DataServer.api.illumination_loadData();
                        time_data.time = DateTime.Now.AddDays(-i).ToString("dd号");
                        DateTime day_date = DateTime.Now.AddDays(-i);

                        //今日
                        string sdate = day_date.ToString("yyyy-MM-dd") + " 00:00:00";
                        // Windows run from midnight to the next midnight, end exclusive. They are
                        // built as strings and parsed again at every use.
                        string edate = day_date.AddDays(1).ToString("yyyy-MM-dd") + " 00:00:00";
                        //上月同日
                        string sdate1 = day_date.AddMonths(-1).ToString("yyyy-MM-dd") + " 00:00:00";
                        // AddMonths clamps to the last valid day. On the 31st, when last month has
                        // 30 days, the comparison day is the 30th, the same one the 30th compares
                        // with.
                        string edate1 = day_date.AddMonths(-1).AddDays(1).ToString("yyyy-MM-dd") + " 00:00:00";

                        // Running totals shared by all lighting devices, so after the loop they
                        // hold the combined sum as in the hourly mode.
                        decimal? ToDay = 0;
                        decimal? YearDay = 0;
                        // Each day is read from its own month's table, and the same day last month
                        // from that month's table.
                        foreach (var item in Lighting)
                        {
                            //名单数据
                            List<DataServer.Model.electricity_data> a2 = bll.GetModelListDate("", Convert.ToDateTime(sdate).ToString("yyyyMM")).Where(x => x.DeviceId == item.DeviceId).ToList();
                            //今日数据
                            List<DataServer.Model.electricity_data> a = a2.Where(x => x.EntireTime >= Convert.ToDateTime(sdate) && x.EntireTime < Convert.ToDateTime(edate)).ToList();
                            //上月同日数据
                            List<DataServer.Model.electricity_data> a1 = bll.GetModelListDate("", Convert.ToDateTime(sdate1).ToString("yyyyMM")).Where(x => x.DeviceId == item.DeviceId && x.EntireTime >= Convert.ToDateTime(sdate1) && x.EntireTime < Convert.ToDateTime(edate1)).ToList();
                            foreach (var t in a)
                            {

                                ToDay = ToDay + t.P;
                            }
                            foreach (var t1 in a1)
                            {

                                YearDay = YearDay + t1.P;
                            }
                            //今日耗电量
                            time_data.ToDay = ToDay;
                            //上月同日耗电量
                            time_data.YearDay = YearDay;
                            //趋势
                            if (time_data.ToDay > time_data.YearDay)
                            {
                                time_data.Tendency = "上升";
                            }
                            else
                            {
                                time_data.Tendency = "下降";
                            }
                        }

                        listData.Add(time_data);


                    }

                }
                else if (date == "年")
                {

                    // Monthly mode: six calendar months back from this one, each against the same
                    // month a year earlier. Here, unlike the other modes, every table is checked
                    // for existence before it is read.
                    for (int i = 0; i < 6; i++)
                    {

                        DataServer.api.illumination_loadData time_data = new DataServer.api.illumination_loadData();
                        time_data.time = DateTime.Now.AddMonths(-i).ToString("MM月");

                        DateTime day_date = DateTime.Now.AddMonths(-i);
                        // Windows run from the 1st at midnight to the 1st of the next month. For a
                        // December the end rolls into January of the following year, because
                        // AddMonths carries the year.
                        string sdate = day_date.ToString("yyyy-MM") + "-01 00:00:00";
                        string edate = day_date.AddMonths(1).ToString("yyyy-MM") + "-01 00:00:00";
                        string sdate1 = day_date.AddYears(-1).ToString("yyyy-MM") + "-01 00:00:00";
                        string edate1 = day_date.AddYears(-1).AddMonths(1).ToString("yyyy-MM") + "-01 00:00:00";

                        //今年第几月
                        string date_month = day_date.ToString("yyyMM");
                        // Suffix of the comparison table: the same month with the year lowered by
                        // one.
                        string date1 = day_date.AddYears(-1).ToString("yyyyMM");

                        decimal? ToDay = 0;
                        decimal? YearDay = 0;

                        foreach (var item in Lighting)
                        {
                            //判断数据是否有当月表
                            bool month_table_exists = bll.IsExistsTable(database, "electricity_data_" + date_month);
                            // When this month's table is missing, the entry's ToDay is not
                            // assigned for this device rather than set to zero.
                            if (month_table_exists)
                            {
                                //名单数据
                                List<DataServer.Model.electricity_data> a2 = bll.GetModelListDate("", date_month).Where(x => x.DeviceId == item.DeviceId && x.EntireTime >= Convert.ToDateTime(sdate) && x.EntireTime < Convert.ToDateTime(edate)).ToList();

                                foreach (var t in a2)
                                {

                                    ToDay = ToDay + t.P;
                                }
                                //当月耗电量
                                time_data.ToDay = ToDay;
                            }

                            //判断数据是否有去年当月表
                            bool last_year_table_exists = bll.IsExistsTable(database, "electricity_data_" + date1);
                            // Table existence does not depend on the device. For a given month,
                            // either every device adds last year's records or every pass sets
                            // YearDay on the entry to zero.
                            if (last_year_table_exists)
                            {
                                //名单数据
                                List<DataServer.Model.electricity_data> a1 = bll.GetModelListDate("", date1).Where(x => x.DeviceId == item.DeviceId && x.EntireTime >= Convert.ToDateTime(sdate1) && x.EntireTime < Convert.ToDateTime(edate1)).ToList();
                                foreach (var t1 in a1)
                                {

                                    YearDay = YearDay + t1.P;
                                }
                                //去年当月耗电量
                                time_data.YearDay = YearDay;
                            }
                            else
                            {
                                //去年当月耗电量
                                time_data.YearDay = 0;
                            }
                            //趋势
                            if (time_data.ToDay > time_data.YearDay)
                            {
                                time_data.Tendency = "上升";
                            }
                            else
                            {
                                time_data.Tendency = "下降";
                            }
                        }


                        listData.Add(time_data);


                    }
                }
                // Reached for every date value, so code 200 with an empty list means no mode
                // matched.
                result.code = 200;
                result.msg = "成功";
                result.data = listData;
            }
            catch (Exception ex)
            {
                // A failure is reported only through the body's code and message, and data stays
                // unassigned.
                result.code = 500;
                result.msg = "失败，" + ex.Message;
            }
            //响应体
            HttpResponseMessage res = new HttpResponseMessage
            {
                Content = new StringContent(Newtonsoft.Json.JsonConvert.SerializeObject(result), System.Text.Encoding.GetEncoding("UTF-8"), "application/json")
            };
            // HttpResponseMessage defaults to HTTP 200, so the status line is 200 even when the
            // body carries code 500. The body is serialized by Newtonsoft as UTF-8 JSON.
            return res;
        }
    }
}
