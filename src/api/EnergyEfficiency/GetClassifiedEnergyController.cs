/*
 * Answers a request for one period type (日, 月 or 年) with water, gas and electricity consumption
 * for the current period so far and for the preceding period, plus a percentage change for each.
 * It first fixes four instants: the current start, the current end truncated to the hour, the
 * previous start and the previous end. Electricity rows come from the monthly
 * electricity_data_yyyyMM tables joined by UNION ALL. Water and gas rows are read only at exactly
 * those four instants. Each consumption is an end reading minus a start reading, with electricity
 * summed over every device, and any exception becomes a JSON body with code 500.
 */
using MelbeVel.Util;
using System;
using System.Collections.Generic;
using System.Configuration;
using System.Linq;
using System.Web.Http;

namespace MelbeVel.Controllers.api.EnergyEfficiency
{ 
    /// <summary>
    /// 获取能耗按用能分类接口
    /// </summary>
    public class GetClassifiedEnergyController : ApiController
    {
        private DataServer.BLL.device_info device_bll = new DataServer.BLL.device_info();
        /// <summary>
        /// Used both to test whether a monthly electricity table exists and to run the UNION ALL
        /// query built from those tables.
        /// </summary>
        private DataServer.BLL.electricity_data bll = new DataServer.BLL.electricity_data();
        private DataServer.BLL.water_data water_bll = new DataServer.BLL.water_data();
        private DataServer.BLL.gas_data gas_bll = new DataServer.BLL.gas_data();
        
        /// <summary>
        /// 获取能耗按用能分类接口
        /// 2020-10-21
        /// </summary>
        /// <param name="type">日月年</param>
        public System.Net.Http.HttpResponseMessage Get(string type)
        {
            // Created before the try so the catch can still fill code and msg; on failure, data is
            // never assigned.
            var response = new DataServer.api.EnergyEfficiency.get_classified_energy_response();
            
            System.Net.Http.HttpResponseMessage httpResponse;
            try
            {
                // Schema name handed to IsExistsTable; if the setting is missing, ToString on null
                // throws and the request ends in the 500 branch.
                string databaseName = ConfigurationManager.AppSettings["MySQLDataBase"].ToString();
                // Modern* hold the current period and Upper* the previous one; any value that
                // can't be computed stays 0, which also decides the rate rules further down.
                decimal ModernWater = 0, UpperWater = 0, ModernGas = 0, UpperGas = 0, ModernElectricity = 0, UpperElectricity = 0;
                
                // Read once so every boundary derives from the same instant. The defaults set next
                // equal the 日 branch, so any other type still gets day boundaries for water and
                // gas, but no electricity query is built for it and electricity stays 0.
                var now = DateTime.Now;


                // 当前开始时间
                var modern_start_time = DateTime.Parse(now.ToString("yyyy-MM-dd") + " 00:00:00");
                // 当前结束时间
                var modern_end_time = DateTime.Parse(now.ToString("yyyy-MM-dd HH") + ":00:00");
                // 上一个开始时间
                var upper_start_time = DateTime.Parse(now.AddDays(-1).ToString("yyyy-MM-dd") + " 00:00:00");
                // 上一个结束时间
                var upper_end_time = DateTime.Parse(now.ToString("yyyy-MM-dd") + " 00:00:00");

                // 日月年
                if (type == "日")
                {
                    // Day: the current window runs from today's midnight to the start of the
                    // current hour, and the previous window is the whole of yesterday; at 14:37
                    // the current window is 00:00 to 14:00.
                    modern_start_time = DateTime.Parse(now.ToString("yyyy-MM-dd") + " 00:00:00");
                    modern_end_time = DateTime.Parse(now.ToString("yyyy-MM-dd HH") + ":00:00");
                    upper_start_time = DateTime.Parse(now.AddDays(-1).ToString("yyyy-MM-dd") + " 00:00:00");
                    upper_end_time = DateTime.Parse(now.ToString("yyyy-MM-dd") + " 00:00:00");
                }
                else if (type == "月")
                {
                    // Month: the current window runs from the 1st of this month to the current
                    // hour; the previous window starts on the 1st of last month and ends where the
                    // current one starts, covering all of last month.
                    modern_start_time = DateTime.Parse(now.ToString("yyyy-MM") + "-01 00:00:00");
                    modern_end_time = DateTime.Parse(now.ToString("yyyy-MM-dd HH") + ":00:00");
                    upper_start_time = DateTime.Parse(now.AddMonths(-1).ToString("yyyy-MM") + "-01 00:00:00");
                    upper_end_time = modern_start_time;
                }
                else if (type == "年")
                {
                    // Year: the same shape at year level, so the previous window is all of last
                    // year and ends at this year's first midnight.
                    modern_start_time = DateTime.Parse(now.ToString("yyyy") + "-01-01 00:00:00");
                    modern_end_time = DateTime.Parse(now.ToString("yyyy-MM-dd HH") + ":00:00");
                    upper_start_time = DateTime.Parse(now.AddYears(-1).ToString("yyyy") + "-01-01 00:00:00");
                    upper_end_time = modern_start_time;
                }
                
                // 电数据
                List<DataServer.Model.electricity_data> electricityList = new List<DataServer.Model.electricity_data>();

                // The three branches build identical SQL and differ only in the boundaries chosen
                // above.
                if (type == "日")
                {
                    // The loop visits months+1 monthly tables, stepping one month at a time from
                    // upper_start_time's month, with the count taken from Tool.GetUsedMonth1 over
                    // the span from previous start to current end.
                    int months = Tool.GetUsedMonth1("月", upper_start_time, modern_end_time);
                    string sqlAll = "";
                    for (int i = 0; i <= months; i++)
                    {
                        string month_data = upper_start_time.AddMonths(i).ToString("yyyyMM");

                        // Each month is probed and skipped when its table is absent, so the UNION
                        // names only existing tables.
                        var exists_table = bll.IsExistsTable(databaseName, "electricity_data_" + month_data);

                        if (exists_table)
                        {
                            // Only the first and last months of the span are cut to the time
                            // range; months strictly between lie wholly inside it and are read in
                            // full. For 年, the months between last January and this month get no
                            // filter.
                            if (month_data == upper_start_time.ToString("yyyyMM") || month_data == modern_end_time.ToString("yyyyMM"))
                            {
                                sqlAll += string.Format(" (select ElectricityId,DeviceId,EH,P,Kvar,Ia,Ib,Ic,Ua,Ub,Uc,ServiceRating,CreateTime,EntireTime,Reserve1,Reserve2,Reserve3,Reserve4,Reserve5 from electricity_data_{0} where EntireTime>='{1}' and EntireTime<='{2}'", month_data, upper_start_time, modern_end_time);
                            }
                            else
                            {
                                sqlAll += string.Format(" (select ElectricityId,DeviceId,EH,P,Kvar,Ia,Ib,Ic,Ua,Ub,Uc,ServiceRating,CreateTime,EntireTime,Reserve1,Reserve2,Reserve3,Reserve4,Reserve5 from electricity_data_{0} where 1=1 ", month_data);
                            }

                            // Each part is wrapped in parentheses and followed by the separator,
                            // leaving a trailing " UNION all " after the last table.
                            sqlAll += ") UNION all ";
                        }
                    }

                    // If no monthly table exists, no query runs and electricityList stays empty,
                    // so both electricity totals remain 0.
                    if (!string.IsNullOrEmpty(sqlAll))
                    {
                        // Drops the 11-character trailing " UNION all " (space, five letters,
                        // space, three letters, space) so the SQL ends at the last closing
                        // parenthesis.
                        sqlAll = sqlAll.Substring(0, sqlAll.Length - 11);
                        electricityList = bll.GetList(sqlAll, "", "");//采用union all 查出来历史表的数据
                    }
                }
                else if (type == "月")
                {
                    // Same construction as the 日 branch, here spanning from the 1st of last month
                    // to the current hour.
                    int months = Tool.GetUsedMonth1("月", upper_start_time, modern_end_time);
                    string sqlAll = "";
                    for (int i = 0; i <= months; i++)
                    {
                        string month_data = upper_start_time.AddMonths(i).ToString("yyyyMM");
                        var exists_table = bll.IsExistsTable(databaseName, "electricity_data_" + month_data);
                        if (exists_table)
                        {
                            if (month_data == upper_start_time.ToString("yyyyMM") || month_data == modern_end_time.ToString("yyyyMM"))
                            {
                                sqlAll += string.Format(" (select ElectricityId,DeviceId,EH,P,Kvar,Ia,Ib,Ic,Ua,Ub,Uc,ServiceRating,CreateTime,EntireTime,Reserve1,Reserve2,Reserve3,Reserve4,Reserve5 from electricity_data_{0} where EntireTime>='{1}' and EntireTime<='{2}'", month_data, upper_start_time, modern_end_time);
                            }
                            else
                            {
                                sqlAll += string.Format(" (select ElectricityId,DeviceId,EH,P,Kvar,Ia,Ib,Ic,Ua,Ub,Uc,ServiceRating,CreateTime,EntireTime,Reserve1,Reserve2,Reserve3,Reserve4,Reserve5 from electricity_data_{0} where 1=1 ", month_data);
                            }

                            sqlAll += ") UNION all ";
                        }
                    }

                    if (!string.IsNullOrEmpty(sqlAll))
                    {
                        sqlAll = sqlAll.Substring(0, sqlAll.Length - 11);
                        electricityList = bll.GetList(sqlAll, "", "");//采用union all 查出来历史表的数据
                    }
                }
                else if (type == "年")
                {
                    // Same construction again, spanning from last year's first month to the
                    // current one.
                    int months = Tool.GetUsedMonth1("月", upper_start_time, modern_end_time);
                    string sqlAll = "";
                    for (int i = 0; i <= months; i++)
                    {
                        string month_data = upper_start_time.AddMonths(i).ToString("yyyyMM");
                        var exists_table = bll.IsExistsTable(databaseName, "electricity_data_" + month_data);
                        if (exists_table)
                        {
                            if (month_data == upper_start_time.ToString("yyyyMM") || month_data == modern_end_time.ToString("yyyyMM"))
                            {
                                sqlAll += string.Format(" (select ElectricityId,DeviceId,EH,P,Kvar,Ia,Ib,Ic,Ua,Ub,Uc,ServiceRating,CreateTime,EntireTime,Reserve1,Reserve2,Reserve3,Reserve4,Reserve5 from electricity_data_{0} where EntireTime>='{1}' and EntireTime<='{2}'", month_data, upper_start_time, modern_end_time);
                            }
                            else
                            {
                                sqlAll += string.Format(" (select ElectricityId,DeviceId,EH,P,Kvar,Ia,Ib,Ic,Ua,Ub,Uc,ServiceRating,CreateTime,EntireTime,Reserve1,Reserve2,Reserve3,Reserve4,Reserve5 from electricity_data_{0} where 1=1 ", month_data);
                            }

                            sqlAll += ") UNION all ";
                        }
                    }

                    if (!string.IsNullOrEmpty(sqlAll))
                    {
                        sqlAll = sqlAll.Substring(0, sqlAll.Length - 11);
                        electricityList = bll.GetList(sqlAll, "", "");//采用union all 查出来历史表的数据
                    }
                }

               
                // 水数据
                var water_all = water_bll.GetModelList(" EntireTime='" + modern_start_time.ToString("yyyy-MM-dd HH:mm:ss") + "' or EntireTime='" + modern_end_time.ToString("yyyy-MM-dd HH:mm:ss") + "' or EntireTime='" + upper_start_time.ToString("yyyy-MM-dd HH:mm:ss") + "' or EntireTime='" + upper_end_time.ToString("yyyy-MM-dd HH:mm:ss") + "' ");
                // Water rows are fetched only where EntireTime equals one of the four boundaries,
                // so a period gets a value only when readings exist at both its exact start and
                // its exact end.
                if (water_all.Count > 0)
                {
                    // The first matching row at each instant is used. A row with a null EntireTime
                    // makes .Value throw, which ends in the 500 branch.
                    var water_modern_start_time = water_all.Where(a => a.EntireTime.Value == modern_start_time).FirstOrDefault();
                    var water_modern_end_time = water_all.Where(a => a.EntireTime.Value == modern_end_time).FirstOrDefault();
                    if (water_modern_start_time != null && water_modern_end_time != null)
                    {
                        if (water_modern_start_time.WaterYield.HasValue)
                        {
                            if (water_modern_end_time.WaterYield.HasValue)
                            {
                                // Readings are treated as running totals, so usage is end minus
                                // start: 1200.5 and 1230.0 give 29.5. If either row or either
                                // value is missing, the result stays 0.
                                ModernWater = water_modern_end_time.WaterYield.Value - water_modern_start_time.WaterYield.Value;
                            }
                        }
                    }

                    var water_upper_start_time = water_all.Where(a => a.EntireTime.Value == upper_start_time).FirstOrDefault();
                    var water_upper_end_time = water_all.Where(a => a.EntireTime.Value == upper_end_time).FirstOrDefault();
                    if (water_upper_start_time != null && water_upper_end_time != null)
                    {
                        if (water_upper_start_time.WaterYield.HasValue)
                        {
                            if (water_upper_end_time.WaterYield.HasValue)
                            {
                                // The previous period uses the same rule; for 月 and 年, its end
                                // instant is the current start, so one reading serves both
                                // windows.
                                UpperWater = water_upper_end_time.WaterYield.Value - water_upper_start_time.WaterYield.Value;
                            }
                        }
                    }
                }

                // 气数据
                var gas_all = gas_bll.GetModelList(" EntireTime='" + modern_start_time.ToString("yyyy-MM-dd HH:mm:ss") + "' or EntireTime='" + modern_end_time.ToString("yyyy-MM-dd HH:mm:ss") + "' or EntireTime='" + upper_start_time.ToString("yyyy-MM-dd HH:mm:ss") + "' or EntireTime='" + upper_end_time.ToString("yyyy-MM-dd HH:mm:ss") + "' ");
                // Gas follows the water logic step for step, with GasConsumption as the running
                // total.
                if (gas_all.Count > 0)
                {
                    var gas_modern_start_time = gas_all.Where(a => a.EntireTime.Value == modern_start_time).FirstOrDefault();
                    var gas_modern_end_time = gas_all.Where(a => a.EntireTime.Value == modern_end_time).FirstOrDefault();
                    if (gas_modern_start_time != null && gas_modern_end_time != null)
                    {
                        if (gas_modern_start_time.GasConsumption.HasValue)
                        {
                            if (gas_modern_end_time.GasConsumption.HasValue)
                            {
                                ModernGas = gas_modern_end_time.GasConsumption.Value - gas_modern_start_time.GasConsumption.Value;
                            }
                        }
                    }

                    var gas_upper_start_time = gas_all.Where(a => a.EntireTime.Value == upper_start_time).FirstOrDefault();
                    var gas_upper_end_time = gas_all.Where(a => a.EntireTime.Value == upper_end_time).FirstOrDefault();
                    if (gas_upper_start_time != null && gas_upper_end_time != null)
                    {
                        if (gas_upper_start_time.GasConsumption.HasValue)
                        {
                            if (gas_upper_end_time.GasConsumption.HasValue)
                            {
                                UpperGas = gas_upper_end_time.GasConsumption.Value - gas_upper_start_time.GasConsumption.Value;
                            }
                        }
                    }
                }
                
                // 电数据
                var devices = device_bll.GetModelList("");
                // Electricity is summed per device: each device adds its end EH minus start EH for
                // each window, and a device missing either reading, or holding a null EH, adds
                // nothing.
                foreach (var item in devices)
                {
                    // Matching needs the exact boundary instant, which is why the end times are
                    // truncated to the whole hour.
                    var electricity_modern_start_time = electricityList.Where(a => a.DeviceId == item.DeviceId && a.EntireTime.Value == modern_start_time).FirstOrDefault();
                    var electricity_modern_end_time = electricityList.Where(a => a.DeviceId == item.DeviceId && a.EntireTime.Value == modern_end_time).FirstOrDefault();
                    if (electricity_modern_start_time != null && electricity_modern_end_time != null)
                    {
                        if (electricity_modern_start_time.EH.HasValue)
                        {
                            if (electricity_modern_end_time.EH.HasValue)
                            {
                                // Example: two devices going 100→130 and 50→60 give a
                                // ModernElectricity of 40.
                                ModernElectricity += electricity_modern_end_time.EH.Value - electricity_modern_start_time.EH.Value;
                            }
                        }
                    }

                    var electricity_upper_start_time = electricityList.Where(a => a.DeviceId == item.DeviceId && a.EntireTime.Value == upper_start_time).FirstOrDefault();
                    var electricity_upper_end_time = electricityList.Where(a => a.DeviceId == item.DeviceId && a.EntireTime.Value == upper_end_time).FirstOrDefault();
                    if (electricity_upper_start_time != null && electricity_upper_end_time != null)
                    {
                        if (electricity_upper_start_time.EH.HasValue)
                        {
                            if (electricity_upper_end_time.EH.HasValue)
                            {
                                UpperElectricity += electricity_upper_end_time.EH.Value - electricity_upper_start_time.EH.Value;
                            }
                        }
                    }
                }


                
                


                // Each rate is the percentage change from the previous to the current value,
                // rounded to 2 places.
                decimal waterRate = 0, gasRate = 0, electricityRate = 0;

                // With a positive previous value, previous 200 and current 250 give
                // (250-200)/200*100 = 25.00, and current 150 gives -25.00. If previous is 0 or
                // below and current is positive, the rate is fixed at 100; otherwise it stays 0,
                // so there is no division by zero.
                if (UpperWater > 0)
                {
                    waterRate = Math.Round((ModernWater - UpperWater) / UpperWater * 100, 2);
                }
                else if (ModernWater > 0)
                {
                    waterRate = 100;
                }

                if (UpperGas > 0)
                {
                    gasRate = Math.Round((ModernGas - UpperGas) / UpperGas * 100, 2);
                }
                else if (ModernGas > 0)
                {
                    gasRate = 100;
                }

                if (UpperElectricity > 0)
                {
                    electricityRate = Math.Round((ModernElectricity - UpperElectricity) / UpperElectricity * 100, 2);
                }
                else if (ModernElectricity > 0)
                {
                    electricityRate = 100;
                }

                // The body reports success; data carries current (Modern*), previous (Upper*) and
                // rate (Yoy*) figures.
                response.code = 200;
                response.msg = "成功";
                response.data = new DataServer.api.EnergyEfficiency.classified_energy()
                {
                    ModernElectricity = ModernElectricity,
                    ModernGas = ModernGas,
                    ModernWater = ModernWater,
                    UpperElectricity = UpperElectricity,
                    UpperGas = UpperGas,
                    UpperWater = UpperWater,
                    YoyElectricity = electricityRate,
                    YoyGas = gasRate,
                    YoyWater = waterRate
                };
            }
            catch (Exception ex)
            {
                // The exception message is appended to msg, and data is left unset.
                response.code = 500;
                response.msg = "失败，" + ex.Message;
            }
            // The HTTP status stays at the HttpResponseMessage default of 200 OK in both cases, so
            // callers must read code in the JSON body to tell success from failure.
            httpResponse = new System.Net.Http.HttpResponseMessage
            {
                Content = new System.Net.Http.StringContent(Newtonsoft.Json.JsonConvert.SerializeObject(response), System.Text.Encoding.GetEncoding("UTF-8"), "application/json")
            };
            return httpResponse;
        }
    }
}
