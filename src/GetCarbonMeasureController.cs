/*
 * Answers a carbon-measure request with six values, one for each recent day or month. For each
 * period it sums EH over all rows stamped exactly at the period's end and at its start. Each of
 * those readings comes from the monthly electricity_data_yyyyMM table of that instant. The
 * difference between them is turned into a carbon value with two fixed divisors and a factor.
 * Before the loops read them, the monthly tables for the months touched are checked and created
 * through the electricity_data BLL. The outcome travels in the code and msg fields of a JSON body:
 * 200 with data, 201 for an empty parameter, or 500 with the exception message.
 */
using DataServer.Model;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Configuration;
using System.Linq;
using System.Net.Http;
using System.Text;
using System.Web.Http;

namespace MelbeVel.Controllers
{

    /// <summary>
    /// 碳计量数据
    /// </summary>
    public class GetCarbonMeasureController : ApiController
    {
        /// <summary>
        /// Data-access object for the monthly electricity tables; it supplies the table-existence
        /// check, table creation and the per-month row reads used below.
        /// </summary>
        private DataServer.BLL.electricity_data bll = new DataServer.BLL.electricity_data();

        DataServer.BLL.device_info bll_info = new DataServer.BLL.device_info();

        /// <summary>
        /// 碳计量数据
        /// </summary>
        /// <param name="date">日 月 年</param>
        /// <returns></returns>
        public HttpResponseMessage Get(string date = "")
        {
            // Divisor applied to the EH difference before the factor 0.5703 is multiplied in, in
            // both branches.
            int xzfs = 1000;
            // Second divisor, applied after the factor; see the worked example at the CarbonValue
            // assignment.
            int fs = 100000;
            DataServer.Model.get_carbon_measure result = new DataServer.Model.get_carbon_measure();
            // The config lookup and the table check after it run before the try block, so a
            // failure here escapes the JSON error handling instead of producing code 500.
            string dataBase = ConfigurationManager.AppSettings["MySQLDataBase"].ToString();//数据库
            string StrToy = DateTime.Now.ToString("yyyyMM");//本月
            bool istable = bll.IsExistsTable(dataBase, "electricity_data_" + StrToy);//本月是否存在表
            //不存在表---创建本月表
            if (!istable)
            {
                bll.CreateTable(StrToy);
            }

            try
            {
                // A null or empty date gives code 201 and no data; a value other than 月 or 年
                // matches neither branch and still returns 200 with an empty list.
                if (!String.IsNullOrEmpty(date))
                {
                    List<DataServer.Model.carbon_measureData> all_list = new List<DataServer.Model.carbon_measureData>();

                    // Six daily entries, today first, then each earlier day back to five days ago.
                    if (date == "月")
                    {
                        for (int i = 0; i < 6; i++)
                        {
                            DateTime current = DateTime.Now;
                            // The yyy pattern pads the year to at least three digits, so for
                            // four-digit years this names the same table as yyyyMM for the day
                            // being processed.
                            string YearNum = current.AddDays(-i).ToString("yyyMM");//年份
                            bool istable1 = bll.IsExistsTable(dataBase, "electricity_data_" + YearNum);//是否存在表
                                                                                                       //不存在表---创建表
                            if (!istable1)
                            {
                                bll.CreateTable(YearNum);
                            }
                            string ztime = "";
                            // Label is the day of the month with a suffix, for example 07号.
                            string dateTime = current.AddDays(-i).ToString("dd号");
                            // Today's end point is the start of the current hour. Earlier days end
                            // at the next midnight.
                            if (i == 0)
                            {
                                // For example at 14:37, i = 0 covers today 00:00 to 14:00, and i =
                                // 1 covers yesterday 00:00 to today 00:00.
                                ztime = current.AddDays(-i).ToString("yyyy-MM-dd HH:00:00");
                            }
                            else
                            {
                                ztime = current.AddDays(-i + 1).ToString("yyyy-MM-dd 00:00:00");
                            }

                            // The start point is midnight at the start of the day. Its month's
                            // table is checked and created as well.
                            string stimes = current.AddDays(-i).ToString("yyyy-MM-dd 00:00:00");
                            string YearNums = current.AddDays(-i).ToString("yyyyMM");//前一个月份
                            bool istable2 = bll.IsExistsTable(dataBase, "electricity_data_" + YearNums);//前一个月是否存在表
                                                                                                        //不存在表---创建前一个月表
                            if (!istable2)
                            {
                                bll.CreateTable(YearNums);
                            }
                            decimal? qstotal = 0;
                            // End reading: rows of ztime's month table stamped exactly at ztime,
                            // summed across all devices; on a month's last day this is the next
                            // month's table, and if no row exists at that instant the total stays
                            // 0.
                            List<electricity_data> sum_list = bll.GetModelListDate("", Convert.ToDateTime(ztime).ToString("yyyyMM")).Where(x => x.EntireTime == Convert.ToDateTime(ztime)).ToList();
                            foreach (var item in sum_list)
                            {
                                qstotal += item.EH;//总电量相加
                            }
                            decimal? endtotal = 0;
                            // Start reading, taken the same way from the day's own month table at
                            // its midnight.
                            List<electricity_data> end_list = bll.GetModelListDate("", YearNums).Where(x => x.EntireTime == Convert.ToDateTime(stimes)).ToList();
                            foreach (var item in end_list)
                            {
                                endtotal += item.EH;//总电量相加
                            }

                            DataServer.Model.carbon_measureData listModel = new DataServer.Model.carbon_measureData();
                            listModel.time = dateTime;
                            // Difference of the totals divided by 1000, times 0.5703, divided by
                            // 100000; e.g. end 3,500,000 and start 1,500,000 give 2000 × 0.5703 =
                            // 1140.6, then 0.011406. The value is negative if the start total
                            // exceeds the end total.
                            listModel.CarbonValue = ((qstotal - endtotal) / xzfs * Convert.ToDecimal(0.5703)) / fs;

                            all_list.Add(listModel);
                        }
                    }
                    else if (date == "年")
                    {
                        // Six monthly entries, the current month first.
                        for (int i = 0; i < 6; i++)
                        {
                            DateTime current = DateTime.Now;
                            string YearNum = current.AddMonths(-i).ToString("yyyMM");//年份
                            bool istable1 = bll.IsExistsTable(dataBase, "electricity_data_" + YearNum);//是否存在表
                                                                                                       //不存在表---创建表
                            if (!istable1)
                            {
                                bll.CreateTable(YearNum);
                            }

                            // Label is the two-digit month with a suffix, for example 03月.
                            string dateTime = current.AddMonths(-i).ToString("MM月");
                            string ztime = "";
                            DateTime time;
                            // The current month ends at the start of the current hour. Each
                            // earlier month ends at the first of the following month, for example
                            // 1 April when i is 1 in April.
                            if (i == 0)
                            {
                                // The current month ends at the start of the current hour and is
                                // read from this month's table.
                                ztime = current.AddMonths(-i).ToString("yyyy-MM-dd HH:00:00");
                                time = Convert.ToDateTime(ztime);
                            }
                            else
                            {
                                ztime = current.AddMonths(-i + 1).ToString("yyyy-MM-01 00:00:00");
                                time = Convert.ToDateTime(ztime);//月底时间
                            }

                            string stime = current.AddMonths(-i).ToString("yyyy-MM-01 00:00:00");
                            // The start point is the first of the month, read from that month's
                            // table.
                            DateTime etime = Convert.ToDateTime(stime);//上月月底时间
                            // etime is midnight on the first of month i, so this names that
                            // month's own table.
                            string YearNums = etime.ToString("yyyyMM");//前一个月份
                            bool istable2 = bll.IsExistsTable(dataBase, "electricity_data_" + YearNums);//前一个月是否存在表
                                                                                                        //不存在表---创建前一个月表
                            if (!istable2)
                            {
                                bll.CreateTable(YearNums);
                            }
                            decimal? qstotal = 0;
                            // End total: rows stamped exactly at the end instant, summed over all
                            // devices.
                            List<electricity_data> sum_list = bll.GetModelListDate("", time.ToString("yyyyMM")).Where(x => x.EntireTime == Convert.ToDateTime(time)).ToList();
                            foreach (var item in sum_list)
                            {
                                qstotal += item.EH;//总电量相加
                            }
                            decimal? endtotal = 0;
                            // Start total: rows stamped exactly at midnight on the first of the
                            // month.
                            List<electricity_data> end_list = bll.GetModelListDate("", YearNums).Where(x => x.EntireTime == Convert.ToDateTime(etime)).ToList();
                            foreach (var item in end_list)
                            {
                                endtotal += item.EH;//总电量相加
                            }

                            DataServer.Model.carbon_measureData listModel = new DataServer.Model.carbon_measureData();
                            listModel.time = dateTime;
                            listModel.CarbonValue = ((qstotal - endtotal) / xzfs * Convert.ToDecimal(0.5703)) / fs;

                            all_list.Add(listModel);
                        }
                    }


                    result.code = 200;
                    result.msg = "成功";
                    result.data = all_list;
                }
                else
                {
                    result.code = 201;
                    result.msg = "参数为空";
                }

            }
            catch (Exception ex)
            {
                // Any exception inside the try, for example from a read or a date conversion,
                // becomes code 500 with its message; result.data is left unset, so no partial list
                // is returned.
                result.code = 500;
                result.msg = "失败，" + ex.Message;
            }

            // The HTTP status stays at the default 200 for every outcome, so callers must read the
            // code field.
            HttpResponseMessage Response = new HttpResponseMessage
            {
                Content = new StringContent(JsonConvert.SerializeObject(result), Encoding.GetEncoding("UTF-8"),
                "application/json")
            };
            return Response;
        }
    }
}
