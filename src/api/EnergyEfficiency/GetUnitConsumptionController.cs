/*
 * Computes today's per-unit consumption figures from midnight up to the current hour. Water and
 * gas each take the difference between their readings at those two instants. Electricity sums the
 * same difference across all devices from this month's table, creating that table when it is
 * missing. The water difference and the combined total are divided by fixed constants and rounded
 * to two decimals. The three figures are returned in the shared code/msg/data JSON envelope.
 */
using DataServer.api.EnergyEfficiency;
using DataServer.Model;
using System;
using System.Collections.Generic;
using System.Configuration;
using System.Linq;
using System.Net.Http;
using System.Text;
using System.Web.Http;
using Newtonsoft.Json;

namespace MelbeVel.Controllers.api.EnergyEfficiency
{
    public class GetUnitConsumptionController : ApiController
    {
        private DataServer.BLL.device_info device_bll = new DataServer.BLL.device_info();
        private DataServer.BLL.electricity_data bll = new DataServer.BLL.electricity_data();
        private DataServer.BLL.water_data water_bll = new DataServer.BLL.water_data();
        private DataServer.BLL.gas_data gas_bll = new DataServer.BLL.gas_data();
        public HttpResponseMessage Get()
        {
            get_unit_consumption_response model = new get_unit_consumption_response();

            try
            {
                DateTime dt = DateTime.Now;
                DateTime start_time = DateTime.Parse(dt.ToString("yyyy-MM-dd") + " " + "00" + ":" + "00" + ":" + "00");
                // end_time is now truncated to the hour; within the 00:00 hour it equals
                // start_time.
                DateTime end_time = DateTime.Parse(dt.ToString("yyyy-MM-dd") + " " + dt.ToString("HH") + ":" + "00" + ":" + "00");

                //水
                decimal waterYield = 0;
                decimal avg_water_consumption = 0;

                // Only readings stamped exactly at midnight or at the current hour are fetched.
                List<water_data> waterList = water_bll.GetModelList(" EntireTime='" + start_time.ToString("yyyy-MM-dd HH:mm:ss") + "' or EntireTime='" + end_time.ToString("yyyy-MM-dd HH:mm:ss") + "' ");
                //如果数据大于等于2，说明有数据了
                if (waterList.Count >= 2)
                {
                    // This runs only when there are at least two rows. Within the 00:00 hour both
                    // instants match the same single row, so water stays 0.
                    var modelList = waterList.Where(a => a.EntireTime.Value == start_time).FirstOrDefault();
                    var nextModelList = waterList.Where(a => a.EntireTime.Value == end_time).FirstOrDefault();

                    if (modelList != null && nextModelList != null)
                    {
                        // A null reading on either side leaves both water values at 0 without
                        // raising an error.
                        if (modelList.WaterYield == null)
                        {
                            
                        }
                        else if (nextModelList.WaterYield == null)
                        {
                            
                        }
                        else
                        {
                            decimal waterData = nextModelList.WaterYield.Value - modelList.WaterYield.Value;

                            // Math.Round on a decimal rounds halves to even. For example, 660 /
                            // 3300 gives 0.2, and 412.5 / 3300 = 0.125 becomes 0.12.
                            avg_water_consumption = Math.Round(waterData / 3300, 2);
                            waterYield = waterData;
                        }
                    }
                }


                //天然气
                decimal gasConsumption = 0;

                List<gas_data> gasList = gas_bll.GetModelList(" EntireTime='" + start_time.ToString("yyyy-MM-dd HH:mm:ss") + "' or EntireTime='" + end_time.ToString("yyyy-MM-dd HH:mm:ss") + "' ");
                //如果数据大于等于2，说明有数据了
                if (gasList.Count >= 2)
                {
                    // Gas follows the same two-reading rule as water, but its difference is never
                    // divided on its own.
                    var modelList = gasList.Where(a => a.EntireTime.Value == start_time).FirstOrDefault();
                    var nextModelList = gasList.Where(a => a.EntireTime.Value == end_time).FirstOrDefault();

                    if (modelList != null && nextModelList != null)
                    {
                        if (modelList.GasConsumption == null)
                        {
                            
                        }
                        else if (nextModelList.GasConsumption == null)
                        {
                            
                        }
                        else
                        {
                            gasConsumption = nextModelList.GasConsumption.Value - modelList.GasConsumption.Value;
                        }
                    }
                }


                //电
                decimal sum_elect = 0;
                decimal avg_energy_consumption = 0;
                string database = ConfigurationManager.AppSettings["MySQLDataBase"].ToString();
                string tableName = dt.ToString("yyyyMM");
                //判断月表是否存在
                if (bll.IsExistsTable(database, "electricity_data_" + tableName) == false)
                {
                    // Creating the month table first means the electricity query below reads a
                    // table that exists.
                    bll.CreateTable(tableName);
                }
                
                List<electricity_data> elect_list = bll.GetModelListDate(" EntireTime='" + start_time.ToString("yyyy-MM-dd HH:mm:ss") + "' or EntireTime='" + end_time.ToString("yyyy-MM-dd HH:mm:ss") + "' ", tableName);
                List<device_info> device_list = device_bll.GetModelList("");
                // Each device adds its midnight-to-now EH difference; a device with a missing or
                // null reading adds nothing.
                foreach (var item in device_list)
                {
                    var modelList = elect_list.Where(a => a.DeviceId == item.DeviceId && a.EntireTime.Value == start_time).FirstOrDefault();
                    var nextModelList = elect_list.Where(a => a.DeviceId == item.DeviceId && a.EntireTime.Value == end_time).FirstOrDefault();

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
                            decimal eh = nextModelList.EH.Value - modelList.EH.Value;

                            sum_elect = sum_elect + eh;
                        }
                    }


                }

                // The water, gas and electricity differences are added as plain numbers before
                // dividing; a total of 5900 gives 5900 / 3300 ≈ 1.79 here.
                avg_energy_consumption = Math.Round((waterYield + gasConsumption + sum_elect) / 3300, 2);
                // The same total divided by 59000 gives 0.1 for 5900; gas and electricity appear
                // only in this figure and the one above.
                var unit_building_area = Math.Round((waterYield + gasConsumption + sum_elect) / 59000, 2);

                model.code = 200;
                model.msg = "成功";
                model.data = new unit_consumption
                {
                    unit_building_area = unit_building_area,
                    avg_energy_consumption = avg_energy_consumption,
                    avg_water_consumption = avg_water_consumption,
                };
            }
            catch (Exception ex)
            {
                model.code = 500;
                model.msg = "失败，" + ex.Message;
            }

            // The HTTP status stays 200 OK; a failure shows only as code 500 with the exception
            // message, and data stays unset.
            var result = new HttpResponseMessage()
            {
                Content = new StringContent(JsonConvert.SerializeObject(model), Encoding.GetEncoding("UTF-8"), "application/json")
            };

            return result;
        }

    }
}
