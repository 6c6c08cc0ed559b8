/*
 * Serves six hourly readings of three phase values for the devices named in the request body,
 * newest hour first. The request's type picks the fields: "电流" copies Ia, Ib and Ic, and "电压"
 * copies Ua, Ub and Uc, into A, B and C. For each hour it looks up the devices by name through
 * device_info, then reads each device's rows for that hour from electricity_data. Every outcome,
 * including exceptions, goes back as a JSON body with code and msg, and data is filled only on
 * success.
 */
using DataServer;
using DataServer.api;
using DataServer.BLL;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Text;
using System.Web.Http;

namespace MelbeVel.Controllers.api
{
    /// <summary>
    /// 实时电流/电压
    /// </summary>
    public class GetCurrentVoltageController : ApiController
    {
        /// <summary>
        /// Both data-access objects are created per controller instance and are used by both
        /// branches of Get.
        /// </summary>
        device_info bll_info = new device_info();
        electricity_data bll = new electricity_data();
        public HttpResponseMessage Get([FromBody] select_switching_room room)
        {
            get_current_voltage result = new get_current_voltage();
            try
            {
                // Both fields must be non-empty, otherwise the result is code 201. A null room
                // throws here and is reported as code 500. If type matches neither branch below,
                // this method never sets code, msg or data before the result is serialized.
                if (!string.IsNullOrEmpty(room.type) && !string.IsNullOrEmpty(room.name))
                {
                    // Each hourly window is read from the month table of its start hour.
                    if (room.type == "电流")
                    {
                        List<current_voltageData> list = new List<current_voltageData>();
                        // i runs from 0 to 5. With the clock at 14:35, the windows run from
                        // 14:00–15:00, labeled "14:00", down to 09:00–10:00, labeled "09:00".
                        for (int i = 0; i < 6; i++)
                        {
                            current_voltageData model = new current_voltageData();
                            model.time = DateTime.Now.AddHours(-i).ToString("HH:00");
                            string sdate = DateTime.Now.AddHours(-i).ToString("yyyy-MM-dd HH:00:00");
                            // edate is one hour after sdate, so the window is [sdate, edate), and
                            // a row stamped exactly at edate belongs to the next hour.
                            string edate = DateTime.Now.AddHours(-i).AddHours(1).ToString("yyyy-MM-dd HH:00:00");
                            // The device list is queried again on every one of the six iterations,
                            // and several devices may share the name.
                            var roomlist = bll_info.GetModelList("").Where(x => x.DeviceName == room.name).ToList();
                            foreach (var aroom in roomlist)
                            {
                                var zhs = bll.GetModelListDate("", Convert.ToDateTime(sdate).ToString("yyyyMM")).Where(x => x.DeviceId == aroom.DeviceId && x.EntireTime >= Convert.ToDateTime(sdate) && x.EntireTime < Convert.ToDateTime(edate));
                                // Each matching row overwrites A, B and C, so the last row of the
                                // last device with data wins. With no rows, they keep whatever
                                // values current_voltageData starts with.
                                foreach (var item in zhs)
                                {
                                    model.A = item.Ia;
                                    model.B = item.Ib;
                                    model.C = item.Ic;
                                }
                            }
                            list.Add(model);
                        }
                        result.code = 200;
                        result.msg = "成功";
                        result.data = list;
                    }
                    else if (room.type == "电压")
                    {
                        // This is the same six-hour walk as the "电流" branch and differs only in
                        // which fields are copied into A, B and C.
                        List<current_voltageData> list = new List<current_voltageData>();
                        for (int i = 0; i < 6; i++)
                        {

                            current_voltageData model = new current_voltageData();
                            model.time = DateTime.Now.AddHours(-i).ToString("HH:00");
                            string sdate = DateTime.Now.AddHours(-i).ToString("yyyy-MM-dd HH:00:00");
                            string edate = DateTime.Now.AddHours(-i).AddHours(1).ToString("yyyy-MM-dd HH:00:00");
                            var roomlist = bll_info.GetModelList("").Where(x => x.DeviceName == room.name).ToList();
                            foreach (var aroom in roomlist)
                            {
                                var zhs = bll.GetModelListDate("", Convert.ToDateTime(sdate).ToString("yyyyMM")).Where(x => x.DeviceId == aroom.DeviceId && x.EntireTime >= Convert.ToDateTime(sdate) && x.EntireTime < Convert.ToDateTime(edate));
                                foreach (var item in zhs)
                                {
                                    model.A = item.Ua;
                                    model.B = item.Ub;
                                    model.C = item.Uc;
                                }
                            }
                            list.Add(model);
                        }
                        result.code = 200;
                        result.msg = "成功";
                        result.data = list;
                    }
                }
                else
                {
                    result.code = 201;
                    result.msg = "参数为空";
                }
            }
            catch (Exception ex)
            {
                result.code = 500;
                result.msg = "失败，" + ex.Message;
            }
            var response = new HttpResponseMessage
            {
                Content = new StringContent(JsonConvert.SerializeObject(result), Encoding.GetEncoding("UTF-8"), "application/json")
            };
            return response;
        }
    }
}
