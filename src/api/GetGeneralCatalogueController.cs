/*
 * Serves a summary of electricity use as a JSON envelope for the period named by the date query
 * value. The "年" and "月" branches take the current hour as the end point and a fixed earlier
 * midnight as the start point. Each branch makes sure the monthly data table for both points
 * exists, sums the EH readings stamped exactly at each point, and scales the difference into the
 * figures of one general_catalogueData item. The outcome of every call, success or failure, is
 * carried in the code and msg fields of the envelope.
 */
using DataServer.api;
using log4net;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Text;
using System.Web.Http;

namespace MelbeVel.Controllers.api
{
    public class GetGeneralCatalogueController : ApiController
    {
        /// <summary>
        /// Reads and creates the monthly electricity_data tables. Web API builds a new controller
        /// for each request, so these objects are not shared between calls.
        /// </summary>
        DataServer.BLL.electricity_data bll = new DataServer.BLL.electricity_data();
        DataServer.BLL.device_info bll_info = new DataServer.BLL.device_info();

        public HttpResponseMessage Get(string date = "")
        {
            // Divisor applied to the reading difference before scaling, so a difference of 12000
            // becomes 12.
            int allpa = 1000;
            get_general_catalogue a = new get_general_catalogue();
            // This is read before the try block, so an exception here is not turned into a code
            // 500 reply.
            string DbName = System.Configuration.ConfigurationManager.AppSettings["MySQLDataBase"].ToString();
            try
            {
                if (!string.IsNullOrEmpty(date))
                {
                    List<general_catalogueData> li = new List<general_catalogueData>();
                    if (date == "年")
                    {
                        DateTime todate = DateTime.Now;
                        // Formatting then parsing drops minutes and seconds, so 14:37:12 becomes
                        // 14:00:00 and only rows stamped on the hour match.
                        string todate_dian = Convert.ToDateTime(todate.ToString("yyyy-MM-dd HH:00:00")).ToString("yyyy-MM-dd HH:00:00");

                        DateTime syeardate = todate.AddYears(-1);
                        // Whatever the current month, this is midnight on 31 December of the
                        // previous year.
                        string prevyeardate_dian = syeardate.ToString("yyyy-12-31 00:00:00");

                        #region 建表
                        DateTime je_1 = Convert.ToDateTime(todate_dian);
                        string m_1 = je_1.ToString("yyyyMM");
                        // Table names take a yyyyMM suffix, so the current reading and the
                        // year-end reading usually come from different tables.
                        bool is_exist1 = bll.IsExistsTable(DbName, "electricity_data_" + m_1);
                        if (!is_exist1)
                        {
                            bll.CreateTable(m_1);
                        }

                        DateTime prevyeardate = Convert.ToDateTime(prevyeardate_dian);
                        string yearmonth = prevyeardate.ToString("yyyyMM");
                        bool is_exist2 = bll.IsExistsTable(DbName, "electricity_data_" + yearmonth);
                        if (!is_exist2)
                        {
                            bll.CreateTable(yearmonth);
                        }
                        #endregion                    

                        // All rows of the month are loaded and then filtered in memory on an exact
                        // EntireTime match. If no row is stamped at that instant, the sum stays 0.
                        List<DataServer.Model.electricity_data> data_list = bll.GetModelListDate("", m_1).Where(x => x.EntireTime == Convert.ToDateTime(todate_dian)).ToList();
                        List<DataServer.Model.electricity_data> yeardata_list = bll.GetModelListDate("", yearmonth).Where(x => x.EntireTime == Convert.ToDateTime(prevyeardate_dian)).ToList();                                              
                        decimal? jie_d = 0;//尖电示数
                        decimal? yjie_d = 0;
                        foreach (var devicemodel in data_list)
                        {
                            // If any EH is null, the nullable sum becomes null, and
                            // Convert.ToDecimal later turns the whole difference into 0.
                            jie_d = jie_d + devicemodel.EH;
                        }
                        foreach (var yeardevicemodel in yeardata_list)
                        {
                            yjie_d = yjie_d + yeardevicemodel.EH;
                        }
                        general_catalogueData cdata = new general_catalogueData();                                                
                        // The difference is divided before scaling, as in the month branch. The
                        // fixed term adds 4 × 0.5703 = 2.2812.
                        cdata.TotalRelease = Math.Round(Convert.ToDecimal((jie_d - yjie_d) / allpa * Convert.ToDecimal(0.5703)),3) + (4 * Convert.ToDecimal(0.5703));//总减排量
                        cdata.CarbonReduction = Convert.ToDecimal(742.81); //已节约标准煤
                        cdata.CarbonOffset = 0; //二氧化碳减排量
                        cdata.Electricity = Math.Round(Convert.ToDecimal((jie_d - yjie_d) / allpa * Convert.ToDecimal(0.5703)),3);//增加电总共多少度
                        cdata.NaturalGas = (4 * Convert.ToDecimal(0.5703));
                        li.Add(cdata);
                    }
                    else if (date == "月")
                    {
                        DateTime todate = DateTime.Now;
                        string todate_dian = Convert.ToDateTime(todate.ToString("yyyy-MM-dd HH:00:00")).ToString("yyyy-MM-dd HH:00:00");

                        DateTime syeardate = todate;
                        // This is midnight on the first day of this month. For a request in May,
                        // it is 1 May, and the table read is the May one.
                        string prevprevmonthdate_dian = Convert.ToDateTime(syeardate.ToString("yyyy-MM-01 00:00:00")).ToString("yyyy-MM-dd 00:00:00");

                        #region 建表
                        DateTime je_1 = Convert.ToDateTime(todate_dian);
                        string m_1 = je_1.ToString("yyyyMM");
                        bool is_exist1 = bll.IsExistsTable(DbName, "electricity_data_" + m_1);
                        if (!is_exist1)
                        {
                            bll.CreateTable(m_1);
                        }

                        DateTime je_2 = Convert.ToDateTime(prevprevmonthdate_dian);
                        string m_2 = je_2.ToString("yyyyMM");
                        bool is_exist2 = bll.IsExistsTable(DbName, "electricity_data_" + m_2);
                        if (!is_exist2)
                        {
                            bll.CreateTable(m_2);
                        }
                        #endregion

                        decimal? jie_d = 0;//尖电示数
                        decimal? yjie_d = 0;

                        List<DataServer.Model.electricity_data> data_list = bll.GetModelListDate("", m_1).Where(x => x.EntireTime == Convert.ToDateTime(todate_dian)).ToList();
                        List<DataServer.Model.electricity_data> prevmonthdata_list = bll.GetModelListDate("", m_2).Where(x => x.EntireTime == Convert.ToDateTime(prevprevmonthdate_dian)).ToList();

                        foreach (var devicemodel in data_list)
                        {
                            jie_d = jie_d + devicemodel.EH;
                        }
                        foreach (var prevmonthdevicemodel in prevmonthdata_list)
                        {
                            yjie_d = yjie_d + prevmonthdevicemodel.EH;
                        }

                        general_catalogueData cdata = new general_catalogueData();
                        // The added term is 0, so TotalRelease always equals Electricity in this
                        // branch.
                        cdata.TotalRelease = Math.Round(Convert.ToDecimal(((jie_d - yjie_d)/allpa) *Convert.ToDecimal(0.5703)),3) + Convert.ToDecimal(0 * Convert.ToDecimal(0.5703)); //总减排量
                        // The fixed yearly figure divided by 12 gives about 61.9008, left
                        // unrounded.
                        cdata.CarbonReduction = (Convert.ToDecimal(742.81) / 12); //已节约标准煤
                        cdata.CarbonOffset = 0; //二氧化碳减排量
                        cdata.Electricity = Math.Round(Convert.ToDecimal(((jie_d - yjie_d)/allpa)*Convert.ToDecimal(0.5703)),3); //增加电总共多少度
                        cdata.NaturalGas = Math.Round(0 * Convert.ToDecimal(0.5703),3); //增加天然气总共多少立方
                        li.Add(cdata);
                    }

                    // Any non-empty date other than the two handled values also ends here, with
                    // code 200 and an empty data list.
                    a.code = 200;
                    a.msg = "成功";
                    a.data = li;
                }
                else
                {
                    // Reached for a null or empty date; data is left unset.
                    a.code = 201;
                    a.msg = "参数为空";
                }
            }
            catch (Exception ex)
            {
                // Any exception thrown inside the try, including one from table checks or reads,
                // is reported in the envelope rather than rethrown.
                a.code = 500;
                a.msg = "失败，" + ex.Message;
            }
            // The HTTP status stays 200 on every path; callers must check the code field in the
            // JSON body.
            var result = new HttpResponseMessage { Content = new StringContent(JsonConvert.SerializeObject(a), Encoding.GetEncoding("UTF-8"), "application/json") };
            return result;
        }
    }
}
