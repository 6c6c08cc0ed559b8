/*
 * Reports today's electricity use split into lighting, air-conditioning, lift and other
 * categories. It reads this month's electricity table for the readings at midnight and at the
 * current hour, then takes each device's EH difference. Each difference is assigned to a category
 * by a substring of the device name. The four totals are returned in the same code/msg/data JSON
 * envelope used by the other energy endpoints.
 */
using DataServer.api.EnergyEfficiency;
using DataServer.Model;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Text;
using System.Web.Http;
using Newtonsoft.Json;
using System.Configuration;

namespace MelbeVel.Controllers.api.EnergyEfficiency
{
    public class GetItemizeEnergyController : ApiController
    {
        private DataServer.BLL.device_info device_bll = new DataServer.BLL.device_info();
        private DataServer.BLL.electricity_data bll = new DataServer.BLL.electricity_data();
        public HttpResponseMessage Get()
        {
            get_itemize_energy_response model = new get_itemize_energy_response();

            try
            {
                //空调
                decimal sum_kd = 0;
                //照明
                decimal sum_zm = 0;
                //电梯
                decimal sum_dt = 0;
                //其他
                decimal sum_qt = 0;

                DateTime dt = DateTime.Now;
                string database = ConfigurationManager.AppSettings["MySQLDataBase"].ToString();
                string tableName = dt.ToString("yyyyMM");
                //判断月表是否存在
                if (bll.IsExistsTable(database, "electricity_data_" + tableName) == false)
                {
                    // The current month's table is created when it is missing, so the query below
                    // has a table to read.
                    bll.CreateTable(tableName);
                }
                DateTime start_time = DateTime.Parse(dt.ToString("yyyy-MM-dd") + " " + "00" + ":" + "00" + ":" + "00");
                // end_time is now truncated to the hour; during the 00:00 hour it equals
                // start_time, so every difference is 0.
                DateTime end_time = DateTime.Parse(dt.ToString("yyyy-MM-dd") + " " + dt.ToString("HH") + ":" + "00" + ":" + "00");

                // Only rows stamped exactly at the two instants are requested.
                List<electricity_data> list = bll.GetModelListDate(" EntireTime='" + start_time.ToString("yyyy-MM-dd HH:mm:ss") + "' or EntireTime='" + end_time.ToString("yyyy-MM-dd HH:mm:ss") + "' ", tableName);
                List<device_info> device_list = device_bll.GetModelList("");


                foreach (var item in device_list)
                {
                    var modelList = list.Where(a => a.DeviceId == item.DeviceId && a.EntireTime.Value == start_time).FirstOrDefault();
                    var nextModelList = list.Where(a => a.DeviceId == item.DeviceId && a.EntireTime.Value == end_time).FirstOrDefault();

                    // A device missing a reading, or with a null EH on either side, is left out of
                    // every total.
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

                            // The checks run in this order, so a name containing both 照明 and 空调
                            // counts as lighting. A name containing 梯 that was not caught earlier
                            // counts as a lift, and any other name falls into Other.
                            if (item.DeviceName.Contains("照明"))
                            {
                                sum_zm = sum_zm + eh;
                            }
                            else if (item.DeviceName.Contains("空调"))
                            {
                                sum_kd = sum_kd + eh;
                            }
                            else if (item.DeviceName.Contains("梯"))
                            {
                                sum_dt = sum_dt + eh;
                            }
                            else
                            {
                                sum_qt = sum_qt + eh;
                            }
                        }
                    }


                }

                var data_model = new itemize_energy();
                data_model.Lift = sum_dt;
                data_model.AirConditioning = sum_kd;
                data_model.Lighting = sum_zm;
                data_model.Other = sum_qt;

                model.code = 200;
                model.msg = "成功";
                model.data = data_model;
            }
            catch (Exception ex)
            {
                model.code = 500;
                model.msg = "失败，" + ex.Message;
            }

            // The HTTP status stays 200 OK; a failure is signalled only by code 500 and the
            // exception message in msg.
            var result = new HttpResponseMessage()
            {
                Content = new StringContent(JsonConvert.SerializeObject(model), Encoding.GetEncoding("UTF-8"), "application/json")
            };

            return result;
        }
    }
}
