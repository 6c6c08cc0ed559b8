/*
 * Serves a year-to-date monthly consumption series for one energy kind, chosen by the type value:
 * electricity, water or natural gas. Each month's value is the reading at the next month's start
 * minus the reading at this month's start; for the running month, the current hour replaces the
 * next month's start. Each value is paired with that month's planned amount. Electricity is summed
 * over all devices from per-month tables combined with UNION ALL, while water and gas each come
 * from a single series. The result, or the exception message, is wrapped in a code/msg/data object
 * and returned as UTF-8 JSON.
 */
using System;
using System.Collections.Generic;
using System.Configuration;
using System.Linq;
using System.Net.Http;
using System.Text;
using System.Web.Http;
using DataServer.api.EnergyEfficiency;
using DataServer.Model;
using MelbeVel.Util;
using Newtonsoft.Json;

namespace MelbeVel.Controllers.api.EnergyEfficiency
{
    public class GetEnergyTrendController : ApiController
    {
        /// <summary>
        /// Data-access objects are created per controller instance; the request uses them to read
        /// devices, meter readings and monthly plans.
        /// </summary>
        private DataServer.BLL.device_info device_bll = new DataServer.BLL.device_info();
        private DataServer.BLL.electricity_data bll = new DataServer.BLL.electricity_data();
        private DataServer.BLL.water_data water_bll = new DataServer.BLL.water_data();
        private DataServer.BLL.gas_data gas_bll = new DataServer.BLL.gas_data();
        private DataServer.BLL.planned_energy plan_bll = new DataServer.BLL.planned_energy();
        public HttpResponseMessage Get(string type)
        {
            get_energy_trend_response model = new get_energy_trend_response();

            try
            {
                DateTime dt = DateTime.Now;
                // Start of the reporting window: midnight on January 1 of the current year.
                DateTime start_time = DateTime.Parse(dt.ToString("yyyy") + "-" + "01" + "-" + "01" + " " + "00" + ":" + "00" + ":" + "00");
                // End of the window: the current time truncated to the hour, so 14:37 becomes
                // 14:00 today. Both bounds feed the table filters and the month loops below.
                DateTime end_time = DateTime.Parse(dt.ToString("yyyy") + "-" + dt.ToString("MM") + "-" + dt.ToString("dd") + " " + dt.ToString("HH") + ":" + "00" + ":" + "00");
                // Both month loops run count + 1 times starting from January, with i as the month
                // offset.
                int count = Tool.GetUsedMonth1("月", start_time, end_time);
                //创建一个List集合进行存储展示数据
                List<energy_trend> energyTrends = new List<energy_trend>();

                // Backslashes and single quotes are doubled before the type is placed into the
                // plan filter text. A null type becomes an empty string here.
                string safe_type = (type ?? "").Replace("\\", "\\\\").Replace("'", "''");
                // Plans are loaded once for the type and then looked up by month number inside the
                // loops.
                List<planned_energy> plan_list = plan_bll.GetModelList(" Type='" + safe_type + "' ");
                // Any type other than the three handled values leaves energyTrends empty but still
                // reports success.
                if (type == "电")
                {
                    // Electricity readings live in monthly tables named electricity_data_yyyyMM;
                    // this setting names the database whose tables are checked for existence.
                    string database = ConfigurationManager.AppSettings["MySQLDataBase"].ToString();
                    var list = new List<electricity_data>();
                    string sqlWhere = "";
                    for (int i = 0; i <= count; i++)
                    {
                        //循环构建本年度所有表名
                        string tableName = start_time.AddMonths(i).ToString("yyyyMM");
                        //判断月表是否存在，如果不存在，执行下次循环
                        if (bll.IsExistsTable(database, "electricity_data_" + tableName) == false)
                        {
                            // A missing month is skipped before anything is appended, so it adds
                            // neither a subquery nor a UNION separator.
                            continue;
                        }

                        // Only the first month's and the current month's tables are limited to the
                        // window; tables for the months in between are read whole.
                        if (tableName == start_time.ToString("yyyyMM") || tableName == end_time.ToString("yyyyMM"))
                        {
                            sqlWhere += string.Format(" (select ElectricityId,DeviceId,EH,P,Kvar,Ia,Ib,Ic,Ua,Ub,Uc,ServiceRating,CreateTime,EntireTime,Reserve1,Reserve2,Reserve3,Reserve4,Reserve5 from electricity_data_{0} where EntireTime>='{1}' and EntireTime<='{2}'", tableName, start_time, end_time);
                        }
                        else
                        {
                            sqlWhere += string.Format(" (select ElectricityId,DeviceId,EH,P,Kvar,Ia,Ib,Ic,Ua,Ub,Uc,ServiceRating,CreateTime,EntireTime,Reserve1,Reserve2,Reserve3,Reserve4,Reserve5 from electricity_data_{0} where 1=1 ", tableName);
                        }
                        // Each subquery's closing parenthesis and the separator are appended
                        // together.
                        sqlWhere += ") UNION all ";
                    }
                    if (!string.IsNullOrEmpty(sqlWhere))
                    {
                        // Removes the trailing " UNION all " (11 characters) while keeping the
                        // final ")". If no table existed, sqlWhere stays empty and list stays
                        // empty, so every month totals 0.
                        sqlWhere = sqlWhere.Substring(0, sqlWhere.Length - 11);
                        list = bll.GetList(sqlWhere, "", "");
                    }

                    // An empty filter loads every device, and each device contributes its own
                    // reading difference.
                    List<device_info> device_list = device_bll.GetModelList("");
                    for (int i = 0; i <= count; i++)
                    {
                        int month = start_time.AddMonths(i).Month;
                        DateTime date_time = start_time.AddMonths(i);
                        DateTime next_time = date_time.AddMonths(1);
                        // In the running month the upper reading is the one at end_time, so that
                        // month covers the 1st at 00:00 up to the current hour.
                        if (date_time.ToString("yyyy-MM") == end_time.ToString("yyyy-MM"))
                        {
                            next_time = end_time;
                        }

                        var plan = plan_list.Where(a => a.Month == month).FirstOrDefault();

                        decimal valueNumber = 0;
                        foreach (var item in device_list)
                        {
                            // Readings are matched by exact EntireTime, so only rows stamped
                            // exactly at the month start or at the upper bound are counted.
                            var modelList = list.Where(a => a.DeviceId == item.DeviceId && a.EntireTime.Value == date_time).FirstOrDefault();
                            var nextModelList = list.Where(a => a.DeviceId == item.DeviceId && a.EntireTime.Value == next_time).FirstOrDefault();

                            // A device missing either reading, or with a null EH on either side,
                            // adds nothing and raises no error.
                            if (modelList != null && nextModelList != null)
                            {
                                if (modelList.EH == null)
                                {
                                    continue;
                                }
                                else if (nextModelList.EH == null)
                                {
                                    continue;
                                }
                                else
                                {
                                    // The later EH minus the earlier one is this device's use for
                                    // the month; for example, 1250.5 - 1200.0 adds 50.5.
                                    decimal eh = nextModelList.EH.Value - modelList.EH.Value;
                                    valueNumber += eh;
                                }
                            }


                        }

                        // Electricity adds an entry for every month in the loop, even when the
                        // total is 0.
                        energy_trend energy_Trend = new energy_trend();
                        // The label is the month number followed by 月, so month 3 becomes "3月".
                        energy_Trend.Month = month + "月";
                        if (plan != null)
                        {
                            // Plan keeps its default value when no plan row exists for the month.
                            energy_Trend.Plan = plan.Plan.Value;
                        }
                        energy_Trend.Value = valueNumber;
                        energyTrends.Add(energy_Trend);
                    }

                }
                else if (type == "水")
                {
                    // All water readings for the window come from one query; unlike electricity,
                    // there is no per-device split.
                    List<water_data> waterList = water_bll.GetModelList(" EntireTime>='" + start_time.ToString() + "' and EntireTime<='" + end_time.ToString() + "' ");
                    for (int i = 0; i <= count; i++)
                    {
                        int month = start_time.AddMonths(i).Month;
                        DateTime date_time = start_time.AddMonths(i);
                        DateTime next_time = date_time.AddMonths(1);
                        if (date_time.ToString("yyyy-MM") == end_time.ToString("yyyy-MM"))
                        {
                            next_time = end_time;
                        }

                        var plan = plan_list.Where(a => a.Month == month).FirstOrDefault();

                        var modelList = waterList.Where(a => a.EntireTime.Value == date_time).FirstOrDefault();
                        var nextModelList = waterList.Where(a => a.EntireTime.Value == next_time).FirstOrDefault();

                        // A water month is added only when both readings exist and are non-null,
                        // so the series can have gaps where electricity would show 0.
                        if (modelList != null && nextModelList != null)
                        {
                            if (modelList.WaterYield == null)
                            {
                                continue;
                            }
                            else if (nextModelList.WaterYield == null)
                            {
                                continue;
                            }
                            else
                            {
                                decimal waterYield = nextModelList.WaterYield.Value - modelList.WaterYield.Value;

                                var trend_model = new energy_trend();
                                trend_model.Month = month + "月";
                                trend_model.Value = waterYield;
                                if (plan != null)
                                {
                                    trend_model.Plan = plan.Plan.Value;
                                }
                                energyTrends.Add(trend_model);
                            }
                        }
                    }
                }
                else if (type == "天然气")
                {
                    // Gas follows the same pattern as water but uses GasConsumption.
                    List<gas_data> gasList = gas_bll.GetModelList(" EntireTime>='" + start_time.ToString() + "' and EntireTime<='" + end_time.ToString() + "' ");
                    for (int i = 0; i <= count; i++)
                    {
                        int month = start_time.AddMonths(i).Month;
                        DateTime date_time = start_time.AddMonths(i);
                        DateTime next_time = date_time.AddMonths(1);
                        if (date_time.ToString("yyyy-MM") == end_time.ToString("yyyy-MM"))
                        {
                            next_time = end_time;
                        }

                        var plan = plan_list.Where(a => a.Month == month).FirstOrDefault();

                        var modelList = gasList.Where(a => a.EntireTime.Value == date_time).FirstOrDefault();
                        var nextModelList = gasList.Where(a => a.EntireTime.Value == next_time).FirstOrDefault();

                        if (modelList != null && nextModelList != null)
                        {
                            if (modelList.GasConsumption == null)
                            {
                                continue;
                            }
                            else if (nextModelList.GasConsumption == null)
                            {
                                continue;
                            }
                            else
                            {
                                decimal gasConsumption = nextModelList.GasConsumption.Value - modelList.GasConsumption.Value;

                                var trend_model = new energy_trend();
                                trend_model.Month = month + "月";
                                trend_model.Value = gasConsumption;
                                if (plan != null)
                                {
                                    trend_model.Plan = plan.Plan.Value;
                                }
                                energyTrends.Add(trend_model);
                            }
                        }
                    }
                }

                // The success fields are set only after a branch finishes; an exception jumps to
                // the catch and leaves data unset.
                model.code = 200;
                model.msg = "成功";
                model.data = energyTrends;
            }
            catch (Exception ex)
            {
                model.code = 500;
                model.msg = "失败，" + ex.Message;
            }

            // The HTTP status stays at its default of 200 OK in both cases; callers learn success
            // or failure from the code field in the JSON body.
            var result = new HttpResponseMessage()
            {
                Content = new StringContent(JsonConvert.SerializeObject(model), Encoding.GetEncoding("UTF-8"), "application/json")
            };

            return result;
        }

    }
}
