/*
 * Reports, for each row in device_operation, whether its system is running, judged by whether its
 * devices logged an electricity reading at the start of the current hour. A system's devices are
 * chosen by matching keywords in its name against device names, and the readings come from the
 * current month's data. A system is marked 1 only if every one of its devices has such a row. The
 * result is serialised as JSON with code 200, or with code 500 and the exception message.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Web.Http;

namespace MelbeVel.Controllers.api.EnergyEfficiency
{ 
    /// <summary>
    /// 获取设备运行状态接口
    /// </summary>
    public class GetDeviceOperationController : ApiController
    {
        private DataServer.BLL.device_operation bll = new DataServer.BLL.device_operation();
        private DataServer.BLL.electricity_data bll_data = new DataServer.BLL.electricity_data();
        private DataServer.BLL.device_info bll_info = new DataServer.BLL.device_info();


        /// <summary>
        /// 获取设备运行状态接口
        /// 2020-10-21
        /// </summary>
        public System.Net.Http.HttpResponseMessage Get()
        {
            var response = new DataServer.api.EnergyEfficiency.get_device_operation_response();
            
            System.Net.Http.HttpResponseMessage httpResponse;
            try
            {
                // Success is set first; if anything later throws, the catch overwrites it with 500
                // and data stays null, because its assignment is never reached.
                response.code = 200;
                response.msg = "成功";
                var list = new List<DataServer.api.EnergyEfficiency.device_operation_response>();

                // Current month as yyyyMM, passed to GetModelListDate as its table argument.
                var tableName = DateTime.Now.ToString("yyyyMM");


                // Start of the current hour as text; at 14:37 it is 14:00:00 today, and only rows
                // stamped exactly then count.
                var now = DateTime.Now.ToString("yyyy-MM-dd HH:00:00");
               
                var all = bll.GetModelList("");
                foreach (var item in all)
                {
                    var res = new DataServer.api.EnergyEfficiency.device_operation_response();
                    res.SystematicName = item.EntryName;
                    res.InstrumentAddress = item.InstrumentAddress;
                    var device = new List<DataServer.Model.device_info>();
                    
                    // These checks are not exclusive: a name holding several keywords gets the
                    // device list of the last match, in the order 空调, 照明, 电梯, 风机. A name holding
                    // none keeps the empty list and ends up 0. A null EntryName makes Contains
                    // throw, which gives the 500 branch.
                    if (res.SystematicName.Contains("空调"))
                    {
                        device = bll_info.GetModelList("").Where(x => x.DeviceName.Contains("空调")).ToList();
                    }
                    if (res.SystematicName.Contains("照明"))
                    {
                        device = bll_info.GetModelList("").Where(x => x.DeviceName.Contains("照明")).ToList();
                    }
                    if (res.SystematicName.Contains("电梯"))
                    {
                        // This filter matches device names on 梯 alone, not the full 电梯 used to
                        // select the system.
                        device = bll_info.GetModelList("").Where(x => x.DeviceName.Contains("梯")).ToList();
                    }
                    if (res.SystematicName.Contains("风机"))
                    {
                        device = bll_info.GetModelList("").Where(x => x.DeviceName.Contains("风机")).ToList();
                    }

                    int devicesAll = device.Count;
                    int devicesAllTrue = 0;
                    foreach (var aitem in device)
                    {
                        // All rows for the month are fetched once per device and then filtered in
                        // memory to that device at the current hour.
                        var deviceValue = bll_data.GetModelListDate("", tableName).Where(x =>
                        {
                            if (x.DeviceId == aitem.DeviceId)
                            {
                                return x.EntireTime == Convert.ToDateTime(now);
                            }
                            return false;
                        }).ToList();
                        foreach (var ditem in deviceValue.Take(1))
                        {
                            // This counts devices, not rows, so duplicate rows at the same hour
                            // count once.
                            devicesAllTrue += 1;
                        }
                    }

                    // A system is 1 only when every one of its devices reported. A system with
                    // no devices reports 0.
                    if (devicesAll != 0 && devicesAll == devicesAllTrue)
                    {
                        res.SystematicState = 1;
                    }
                    else
                    {
                        res.SystematicState = 0;
                    }
                    res.InstrumentType = item.EquipmentClassification;

                    list.Add(res);
                }
                
                response.data = list;
            }
            catch (Exception ex)
            {
                response.code = 500;
                response.msg = "失败，" + ex.Message;
            }
            httpResponse = new System.Net.Http.HttpResponseMessage
            {
                Content = new System.Net.Http.StringContent(Newtonsoft.Json.JsonConvert.SerializeObject(response), System.Text.Encoding.GetEncoding("UTF-8"), "application/json")
            };
            return httpResponse;
        }
    }
}
