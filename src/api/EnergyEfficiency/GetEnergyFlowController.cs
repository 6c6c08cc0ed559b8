/*
 * Builds today's energy flow tree: electricity split by device name into lighting, air
 * conditioning, elevator and other, plus gas under a single child node. Get reads cumulative
 * readings at midnight and at the start of the current hour. For each device it subtracts the
 * earlier EH from the later one and adds the difference to the category chosen by the name. Gas is
 * handled the same way with one meter. The root value adds all electricity categories and gas, and
 * any exception yields code 500 with its message.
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
using Newtonsoft.Json;

namespace MelbeVel.Controllers.api.EnergyEfficiency
{
    /// <summary>
    /// 获取能耗流向
    /// </summary>
    public class GetEnergyFlowController : ApiController
    {
        /// <summary>
        /// Per-instance data access objects used only by Get; the device list drives the per-device
        /// electricity loop.
        /// </summary>
        DataServer.BLL.electricity_data bll = new DataServer.BLL.electricity_data();
        DataServer.BLL.device_info device_bll = new DataServer.BLL.device_info();
        DataServer.BLL.gas_data gas_bll = new DataServer.BLL.gas_data();
        /// <summary>
        /// 获取能耗流向
        /// </summary>
        /// <returns></returns>
        public HttpResponseMessage Get()
        {
            var results = new get_energy_flow_response();
            try
            {
                var now_dt = DateTime.Now;
                decimal airV = 0;
                decimal lightV = 0;
                decimal elevatorV = 0;
                decimal otherV = 0;
                decimal gas_sales = 0;
                var MySQLDataBase = ConfigurationManager.AppSettings["MySQLDataBase"].ToString();
                // Only the current month's table, named electricity_data_yyyyMM, is read, since
                // both boundary times fall in today.
                var today_table = now_dt.ToString("yyyyMM");
                if (!bll.IsExistsTable(MySQLDataBase, "electricity_data_" + today_table))
                {
                    // Creates this month's table when it is missing, so the query below has a
                    // table to read. A new table has no rows, and every electricity value stays 0.
                    bll.CreateTable(today_table);
                }
                DateTime start_time = DateTime.Parse(now_dt.ToString("yyyy-MM-dd") + " 00:00:00");
                // The end bound is the top of the current hour. Between 00:00 and 00:59 it equals
                // start_time, so both lookups find the same row and every difference is 0.
                DateTime end_time = DateTime.Parse(now_dt.ToString("yyyy-MM-dd HH") + ":00:00");
                // Only the rows at the two boundary times are fetched. The timestamps are written
                // with the default DateTime.ToString, so their format follows the server's current
                // culture.
                var model_list = bll.GetModelListDate(" EntireTime='" + start_time.ToString() + "' or EntireTime='" + end_time.ToString() + "' ", today_table);
                var device_model_list = device_bll.GetModelList("");
                foreach (var item in device_model_list)
                {
                    // Pairing is by DeviceId and exact timestamp. A device without both boundary
                    // readings, or with a null EH, is left out of every category.
                    var start_model = model_list.Where(a => a.DeviceId == item.DeviceId && a.EntireTime.Value == start_time).FirstOrDefault();
                    var end_model = model_list.Where(a => a.DeviceId == item.DeviceId && a.EntireTime.Value == end_time).FirstOrDefault();
                    if (start_model != null && end_model != null)
                    {
                        if (start_model.EH.HasValue)
                        {
                            if (end_model.EH.HasValue)
                            {
                                var sold_value = (end_model.EH.Value - start_model.EH.Value);
                                // Name tests run in order: a name containing both 照明 and 空调 counts
                                // as lighting, 梯 matches any name with that character, and
                                // unmatched names go to other. For example, EH 500 at midnight and
                                // 530 now add 30 to that device's category.
                                if (item.DeviceName.Contains("照明"))
                                {
                                    lightV += sold_value;
                                }
                                else if (item.DeviceName.Contains("空调"))
                                {
                                    airV += sold_value;
                                }
                                else if (item.DeviceName.Contains("梯"))
                                {
                                    elevatorV += sold_value;
                                }
                                else
                                {
                                    otherV += sold_value;
                                }
                            }
                        }
                    }
                }
                var gas_model_list = gas_bll.GetModelList(" EntireTime='" + start_time.ToString() + "' or EntireTime='" + end_time.ToString() + "' ");
                // A start and an end row are needed, so fewer than two gas rows leave gas_sales at
                // 0. The null checks below still guard against two rows that share one timestamp.
                if (gas_model_list.Count >= 2)
                {
                    var start_model = gas_model_list.Where(a => a.EntireTime.Value == start_time).FirstOrDefault();
                    var end_model = gas_model_list.Where(a => a.EntireTime.Value == end_time).FirstOrDefault();
                    if (start_model != null && end_model != null)
                    {
                        if (start_model.GasConsumption.HasValue)
                        {
                            if (end_model.GasConsumption.HasValue)
                            {
                                // Gas comes from a single meter, so its difference is taken
                                // directly rather than summed per device.
                                gas_sales = end_model.GasConsumption.Value - start_model.GasConsumption.Value;
                            }
                        }
                    }
                }
                results.code = 200;
                results.msg = "成功";
                // The root Value adds the four electricity categories and gas. The 电 node repeats
                // the electricity sum, and the gas node has one child carrying the whole gas
                // value.
                results.data = new DataServer.api.EnergyEfficiency.energy_flow()
                {
                    Name = "原始值折标煤",
                    Value = airV + lightV + elevatorV + otherV + gas_sales,
                    data = new List<DataServer.api.EnergyEfficiency.secondary_energy_flow>(){
                    {new DataServer.api.EnergyEfficiency.secondary_energy_flow(){
                        Name="天然气",
                        Value=gas_sales,
                        data = new List<DataServer.api.EnergyEfficiency.three_level_energy_flow>(){
                            {new DataServer.api.EnergyEfficiency.three_level_energy_flow(){Name = "食堂", Value = gas_sales}},
                        }
                    }},
                    {new DataServer.api.EnergyEfficiency.secondary_energy_flow(){
                        Name="电",
                        Value=airV + lightV + elevatorV + otherV,
                        data = new List<DataServer.api.EnergyEfficiency.three_level_energy_flow>(){
                            //空调
                            {new DataServer.api.EnergyEfficiency.three_level_energy_flow(){Name = "空调", Value = airV}},
                            //照明
                            {new DataServer.api.EnergyEfficiency.three_level_energy_flow(){Name = "照明", Value = lightV}},
                            //电梯
                            {new DataServer.api.EnergyEfficiency.three_level_energy_flow(){Name = "电梯", Value = elevatorV}},
                            //其他
                            {new DataServer.api.EnergyEfficiency.three_level_energy_flow(){Name = "其他", Value = otherV}}
                        }
                    }}
                }
                };
            }
            catch (Exception ex)
            {
                // Any failure, including a missing MySQLDataBase setting or a database error,
                // returns 500 with the exception text and leaves data unset.
                results.code = 500;
                results.msg = "失败，" + ex.Message;
            }
            // The HTTP status stays at 200 OK; callers read success or failure from the JSON code
            // field.
            var response = new HttpResponseMessage
            {
                Content = new StringContent(JsonConvert.SerializeObject(results), Encoding.GetEncoding("UTF-8"), "application/json")
            };
            return response;
        }
    }
}
