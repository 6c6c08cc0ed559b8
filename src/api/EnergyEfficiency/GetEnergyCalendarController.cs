/*
 * Builds an hourly water, gas and electricity breakdown for one day and returns it as JSON. Get
 * turns the requested date into a start bound and an end bound, then loads readings for that
 * range. For each hour it subtracts the reading at the hour's start from the reading at its end.
 * Water and gas each come from one query; electricity is gathered from per-month tables joined
 * with UNION all and summed over every device. Each series holds one entry per hour plus a total,
 * and any exception turns the whole response into code 500 with the exception message.
 */
using DataServer.api.EnergyEfficiency;
using DataServer.BLL;
using DataServer.Model;
using System;
using System.Collections.Generic;
using System.Configuration;
using System.Linq;
using System.Net.Http;
using System.Text;
using System.Web.Http;
using MelbeVel.Util;
using Newtonsoft.Json;

namespace MelbeVel.Controllers.api.EnergyEfficiency
{
    /// <summary>
    /// 获取能耗日历
    /// </summary>
    public class GetEnergyCalendarController : ApiController
    {
        /// <summary>
        /// Data access objects are created with each controller instance and used in turn by Get;
        /// device_info supplies the device list that the electricity loop walks.
        /// </summary>
        DataServer.BLL.device_info device_bll = new DataServer.BLL.device_info();
        DataServer.BLL.electricity_data bll = new DataServer.BLL.electricity_data();
        DataServer.BLL.water_data water_bll = new DataServer.BLL.water_data();
        DataServer.BLL.gas_data gas_bll = new DataServer.BLL.gas_data();
        /// <summary>
        /// 获取能耗日历
        /// </summary>
        /// <param name="Date">2020-08-06</param>
        /// <returns></returns>
        public HttpResponseMessage Get(string Date)
        {
            // Created before the try so the catch block can still set code and msg, and a JSON
            // body is produced on every path.
            var results = new get_energy_calendar_response();
            try
            {
                DateTime now_dt = DateTime.Now;
                // Date is expected as yyyy-MM-dd, e.g. 2020-08-06 becomes 2020-08-06 00:00:00. A
                // string DateTime.Parse cannot read throws and leads to the 500 response.
                DateTime start_dt = DateTime.Parse(Date + " 00:00:00");
                DateTime end_dt = start_dt.AddDays(1);
                // For today the window stops at the start of the current hour, so the hour still
                // in progress is left out. At 14:37, end_dt is 14:00 and the day has 14 hourly
                // slots instead of 24.
                if (Date == now_dt.ToString("yyyy-MM-dd"))
                {
                    end_dt = DateTime.Parse(now_dt.ToString("yyyy-MM-dd HH") + ":00:00");
                }
                var water_data_list = new List<energy_calendar_data>();
                var gas_data_list = new List<energy_calendar_data>();
                var electricity_data_list = new List<energy_calendar_data>();
                decimal water_total = 0;
                decimal gas_total = 0;

                // The end bound is inclusive because the last hour needs the reading taken at
                // end_dt. Both bounds are written as yyyy-MM-dd HH:mm:ss, whatever the server
                // culture.
                var water_model_list = water_bll.GetModelList(" EntireTime>='" + start_dt.ToString("yyyy-MM-dd HH:mm:ss") + "' and EntireTime<='" + end_dt.ToString("yyyy-MM-dd HH:mm:ss") + "' ");
                // Number of hourly slots: 24 for a past day, or the whole hours elapsed so far
                // today. Each loop below runs j from 0 while j is below this value.
                double ToDay_Hours = (end_dt - start_dt).TotalHours;
                for (int j = 0; j < ToDay_Hours; j++)
                {
                    DateTime thisHour_start = start_dt.AddHours(j);
                    DateTime thisHour_end = thisHour_start.AddHours(1);
                    // Readings are matched by exact timestamp, so a reading stamped off the hour
                    // is not found and its hour stays at zero.
                    var thisHour_start_model = water_model_list.Where(a => a.EntireTime.Value == thisHour_start).FirstOrDefault();
                    var thisHour_end_model = water_model_list.Where(a => a.EntireTime.Value == thisHour_end).FirstOrDefault();
                    decimal thisHour_value = 0;
                    // An hour gets a value only when both boundary readings exist and both carry a
                    // WaterYield; otherwise it is reported as 0 and adds nothing to the total. For
                    // example, 1250 at 09:00 and 1262 at 10:00 give 12 for the 09:00 slot.
                    if (thisHour_start_model != null && thisHour_end_model != null)
                    {
                        if (thisHour_start_model.WaterYield.HasValue)
                        {
                            if (thisHour_end_model.WaterYield.HasValue)
                            {
                                thisHour_value = thisHour_end_model.WaterYield.Value - thisHour_start_model.WaterYield.Value;
                            }
                        }
                    }
                    water_total += thisHour_value;
                    var calendar_data = new energy_calendar_data();
                    // Each slot is labelled by its starting hour, e.g. 09:00 for the 09:00 to
                    // 10:00 difference.
                    calendar_data.Time = thisHour_start.ToString("HH:mm");
                    calendar_data.Value = thisHour_value;
                    water_data_list.Add(calendar_data);
                }
                // Gas uses the same hourly differencing as the water loop, applied to the
                // GasConsumption reading.
                var gas_model_list = gas_bll.GetModelList(" EntireTime>='" + start_dt.ToString("yyyy-MM-dd HH:mm:ss") + "' and EntireTime<='" + end_dt.ToString("yyyy-MM-dd HH:mm:ss") + "' ");
                for (int j = 0; j < ToDay_Hours; j++)
                {
                    DateTime thisHour_start = start_dt.AddHours(j);
                    DateTime thisHour_end = thisHour_start.AddHours(1);
                    var thisHour_start_model = gas_model_list.Where(a => a.EntireTime.Value == thisHour_start).FirstOrDefault();
                    var thisHour_end_model = gas_model_list.Where(a => a.EntireTime.Value == thisHour_end).FirstOrDefault();
                    decimal thisHour_value = 0;
                    if (thisHour_start_model != null && thisHour_end_model != null)
                    {
                        if (thisHour_start_model.GasConsumption.HasValue)
                        {
                            if (thisHour_end_model.GasConsumption.HasValue)
                            {
                                thisHour_value = thisHour_end_model.GasConsumption.Value - thisHour_start_model.GasConsumption.Value;
                            }
                        }
                    }
                    gas_total += thisHour_value;
                    var calendar_data = new energy_calendar_data();
                    calendar_data.Time = thisHour_start.ToString("HH:mm");
                    calendar_data.Value = thisHour_value;
                    gas_data_list.Add(calendar_data);
                }
                decimal electricity_total_new = 0;
                // Database name used when checking whether a monthly table exists; a missing
                // setting makes ToString throw, which ends in the 500 response.
                var MySQLDataBase = ConfigurationManager.AppSettings["MySQLDataBase"].ToString();
                var electricity_model_list_new = new List<DataServer.Model.electricity_data>();
                // Month span between start_dt and end_dt as computed by Tool.GetUsedMonth1. The
                // loop below runs j from 0 up to and including this value, with j = 0 being the
                // month of start_dt.
                var ToDay_Months = Tool.GetUsedMonth1("月", start_dt, end_dt);
                var today_strsql = "";
                for (int j = 0; j <= ToDay_Months; j++)
                {
                    // Electricity readings are stored in one table per month, named
                    // electricity_data_yyyyMM. Because end_dt can be the following midnight, the
                    // end bound may fall in the next month's table.
                    var start_month = start_dt.AddMonths(j).ToString("yyyyMM");
                    // Months with no table are skipped. If no month in the span has a table, no
                    // query is run and every electricity value stays 0.
                    if (bll.IsExistsTable(MySQLDataBase, "electricity_data_" + start_month))
                    {
                        // Months holding the start or end bound are filtered to the range, and any
                        // month strictly between them is read whole. Here string.Format writes the
                        // bounds with DateTime's default current-culture format.
                        if (start_month == start_dt.ToString("yyyyMM") || start_month == end_dt.ToString("yyyyMM"))
                        {
                            today_strsql += string.Format(" (select ElectricityId,DeviceId,EH,P,Kvar,Ia,Ib,Ic,Ua,Ub,Uc,ServiceRating,CreateTime,EntireTime,Reserve1,Reserve2,Reserve3,Reserve4,Reserve5 from electricity_data_{0} where EntireTime>='{1}' and EntireTime<='{2}'", start_month, start_dt, end_dt);
                        }
                        else
                        {
                            today_strsql += string.Format(" (select ElectricityId,DeviceId,EH,P,Kvar,Ia,Ib,Ic,Ua,Ub,Uc,ServiceRating,CreateTime,EntireTime,Reserve1,Reserve2,Reserve3,Reserve4,Reserve5 from electricity_data_{0} where 1=1 ", start_month);
                        }
                        // Each subquery is followed by a separator; the trailing one is trimmed
                        // after the loop.
                        today_strsql += ") UNION all ";
                    }
                }
                if (!string.IsNullOrEmpty(today_strsql))
                {
                    // The appended ") UNION all " is 12 characters; cutting 11 leaves the closing
                    // parenthesis of the final subquery in place.
                    today_strsql = today_strsql.Substring(0, today_strsql.Length - 11);
                    // The query runs only when at least one monthly table was found; otherwise the
                    // list stays empty.
                    electricity_model_list_new = bll.GetList(today_strsql, "", "");
                }

                var device_model_list = device_bll.GetModelList("");
                // For each hour the per-device differences are added together. A device missing
                // either boundary reading contributes nothing, while the other devices still
                // count.
                for (int j = 0; j < ToDay_Hours; j++)
                {
                    DateTime thisHour_start = start_dt.AddHours(j);
                    DateTime thisHour_end = thisHour_start.AddHours(1);
                    decimal thisHour_electricity_new = 0;
                    foreach (var item in device_model_list)
                    {
                        // Rows are paired by DeviceId and exact hour; if several rows share a
                        // device and hour, the first one returned is used.
                        var thisHour_start_model = electricity_model_list_new.Where(a => a.DeviceId == item.DeviceId && a.EntireTime.Value == thisHour_start).FirstOrDefault();
                        var thisHour_end_model = electricity_model_list_new.Where(a => a.DeviceId == item.DeviceId && a.EntireTime.Value == thisHour_end).FirstOrDefault();
                        if (thisHour_start_model != null && thisHour_end_model != null)
                        {
                            if (thisHour_start_model.EH.HasValue)
                            {
                                if (thisHour_end_model.EH.HasValue)
                                {
                                    thisHour_electricity_new += thisHour_end_model.EH.Value - thisHour_start_model.EH.Value;
                                }
                            }
                        }
                    }
                    electricity_total_new += thisHour_electricity_new;
                    var calendar_data = new energy_calendar_data();
                    calendar_data.Time = thisHour_start.ToString("HH:mm");
                    calendar_data.Value = thisHour_electricity_new;
                    electricity_data_list.Add(calendar_data);
                }

                // Each Total is the sum of the hourly values, so it equals the sum of its List's
                // Value fields.
                results.code = 200;
                results.msg = "成功";
                results.data = new DataServer.api.EnergyEfficiency.energy_calendar()
                {
                    ElectricityList = new DataServer.api.EnergyEfficiency.energy_calendar_list()
                    {
                        Total = electricity_total_new,
                        List = electricity_data_list,
                    },
                    GasList = new DataServer.api.EnergyEfficiency.energy_calendar_list()
                    {
                        Total = gas_total,
                        List = gas_data_list,
                    },
                    WaterList = new DataServer.api.EnergyEfficiency.energy_calendar_list()
                    {
                        Total = water_total,
                        List = water_data_list,
                    },
                };
            }
            catch (Exception ex)
            {
                // Any failure, such as an unparseable Date or a database error, discards the
                // partial lists and reports 500 with the exception text after the prefix.
                results.code = 500;
                results.msg = "失败，" + ex.Message;
            }
            // The HTTP status stays at its default of 200 OK; success or failure is carried only
            // in the JSON code field.
            var response = new HttpResponseMessage
            {
                Content = new StringContent(JsonConvert.SerializeObject(results), Encoding.GetEncoding("UTF-8"), "application/json")
            };
            return response;
        }
    }
}
