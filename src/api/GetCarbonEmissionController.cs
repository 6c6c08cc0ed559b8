/*
 * Serves a GET endpoint that reports carbon figures for six time slots of one floor's
 * ground-source heat pump devices, with the date parameter choosing hourly ("日"), daily ("月") or
 * monthly ("年") slots. For each slot it loads the device list through bll_info, keeps devices on
 * that floor and splits them by name into three groups. It then sums each group's EH readings from
 * bll at the slot's end time (ztime) and at its start time (stime). Each group's end sum minus its
 * start sum is divided by 1000 and multiplied by 0.5703 to fill one carbon_emissionData entry.
 * Monthly tables named electricity_data_ plus a month suffix are checked through bll and created
 * when missing, and the list is wrapped in get_carbon_emission with a code and message and sent
 * back as JSON.
 */
using DataServer.api;
using DataServer.BLL;
using DataServer.Model;
using MQTTnet;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Configuration;
using System.Linq;
using System.Net.Http;
using System.Text;
using System.Web.Http;

namespace MelbeVel.Controllers.api
{
    /// <summary>
    /// Its only state is the two business-layer objects declared at the end of the class, and Get
    /// uses both of them.
    /// </summary>
    public class GetCarbonEmissionController : ApiController
    {
        /// <summary>
        /// An empty date gives code 201 and no data. A non-empty value other than the three handled
        /// strings matches no branch, so it returns code 200 with an empty list.
        /// </summary>
        public HttpResponseMessage Get(string date = "")
        {
            // Each end-minus-start difference is divided by this before it is scaled by 0.5703.
            // The year branch writes the literal 1000 instead, which is the same value.
            int Conversion = 1000;

            get_carbon_emission result_data = new get_carbon_emission();

            // This read and the table check below run before the try block, so an exception thrown
            // here does not become a code 500 reply.
            string MySQLDataBase = ConfigurationManager.AppSettings["MySQLDataBase"].ToString();

            string aid = DateTime.Now.ToString("yyyyMM");
            // Makes sure the current month's table exists before any branch reads from it. This is
            // the only table check the day branch makes.
            bool flag_data = bll.IsExistsTable(MySQLDataBase, "electricity_data_" + aid);
            if (!flag_data)
            {
                bll.CreateTable(aid);
            }
            try
            {
                if (!string.IsNullOrEmpty(date))
                {
                    // Holds one entry per slot, newest first, because i=0 is always the slot that
                    // ends nearest to now.
                    List<carbon_emissionData> list = new List<carbon_emissionData>();
                    if (date == "日")
                    {
                        // In day mode, slot i runs from the top of the hour i hours back to one
                        // hour earlier. Example: at 14:25, i=0 uses 13:00 to 14:00 with label
                        // "14:00", and i=5 uses 08:00 to 09:00. Each reading is looked up in the
                        // month table of its own hour.
                        for (int i = 0; i < 6; i++)
                        {
                            // DateTime.Now is read again on every pass rather than once for the
                            // whole loop.
                            var time = DateTime.Now;
                            string sj = time.AddHours(-i).ToString("HH:00");
                            string ztime = time.AddHours(-i).ToString("yyyy-MM-dd HH:00:00");
                            string stime = time.AddHours(-(i + 1)).ToString("yyyy-MM-dd HH:00:00");
                            // The device list is fetched again and filtered to this FloorName for
                            // every slot. The three groups below are taken from it by substring
                            // matches on DeviceName.
                            var device_info = bll_info.GetModelList("").Where(x => x.FloorName == "科技馆负一层地源热泵").ToList();

                            // A device whose name contains either substring falls into this group,
                            // and this group's difference goes to PrimaryCirculation.
                            var names = device_info.Where(x => x.DeviceName.Contains("B1一次循环") || x.DeviceName.Contains("B5二次循环")).ToList();
                            // These sums are nullable, so one null EH makes the sum null under
                            // lifted arithmetic, and the emission field computed from it is then
                            // null as well.
                            decimal? hotSum = 0;
                            foreach (var item in names)
                            {
                                // The month table is picked from ztime, so an hour at the start of
                                // a month reads the previous month's table. Only rows whose
                                // EntireTime exactly equals the hour boundary count, and
                                // GetModelListDate is called again for each device.
                                var electricity = bll.GetModelListDate("", Convert.ToDateTime(ztime).ToString("yyyyMM")).Where(x => x.DeviceId == item.DeviceId && x.EntireTime == Convert.ToDateTime(ztime)).ToList();
                                foreach (var item1 in electricity)
                                {
                                    hotSum = hotSum + item1.EH;
                                }
                            }
                            decimal? hotSum1 = 0;
                            // This group's difference is stored in CollateralCirculation.
                            var names1 = device_info.Where(x => x.DeviceName.Contains("地源侧循环泵")).ToList();
                            foreach (var item in names1)
                            {
                                var electricity = bll.GetModelListDate("", Convert.ToDateTime(ztime).ToString("yyyyMM")).Where(x => x.DeviceId == item.DeviceId && x.EntireTime == Convert.ToDateTime(ztime)).ToList();
                                foreach (var item1 in electricity)
                                {
                                    hotSum1 = hotSum1 + item1.EH;
                                }
                            }
                            decimal? hotSum2 = 0;
                            // This group's difference is stored in TerrestrialSource.
                            var names2 = device_info.Where(x => x.DeviceName.Contains("主机控制柜")).ToList();
                            foreach (var item in names2)
                            {
                                var electricity = bll.GetModelListDate("", Convert.ToDateTime(ztime).ToString("yyyyMM")).Where(x => x.DeviceId == item.DeviceId && x.EntireTime == Convert.ToDateTime(ztime)).ToList();
                                foreach (var item1 in electricity)
                                {
                                    hotSum2 = hotSum2 + item1.EH;
                                }
                            }
                            decimal? hotSum3 = 0;
                            foreach (var item in names)
                            {
                                // Start readings come from the same devices as hotSum, taken at
                                // stime, one hour before ztime. The month table for them is taken
                                // from stime.
                                var electricity = bll.GetModelListDate("", Convert.ToDateTime(stime).ToString("yyyyMM")).Where(x => x.DeviceId == item.DeviceId && x.EntireTime == Convert.ToDateTime(stime)).ToList();
                                foreach (var item1 in electricity)
                                {
                                    hotSum3 = hotSum3 + item1.EH;
                                }
                            }
                            decimal? hotSum4 = 0;
                            var names4 = device_info.Where(x => x.DeviceName.Contains("地源侧循环泵")).ToList();
                            foreach (var item in names4)
                            {
                                var electricity = bll.GetModelListDate("", Convert.ToDateTime(stime).ToString("yyyyMM")).Where(x => x.DeviceId == item.DeviceId && x.EntireTime == Convert.ToDateTime(stime)).ToList();
                                foreach (var item1 in electricity)
                                {
                                    hotSum4 = hotSum4 + item1.EH;
                                }
                            }
                            decimal? hotSum5 = 0;
                            var names5 = device_info.Where(x => x.DeviceName.Contains("主机控制柜")).ToList();
                            foreach (var item in names5)
                            {
                                var electricity = bll.GetModelListDate("", Convert.ToDateTime(stime).ToString("yyyyMM")).Where(x => x.DeviceId == item.DeviceId && x.EntireTime == Convert.ToDateTime(stime)).ToList();
                                foreach (var item1 in electricity)
                                {
                                    hotSum5 = hotSum5 + item1.EH;
                                }
                            }
                            // Example: hotSum 12500 and hotSum3 10500 give (2000 / 1000) * 0.5703
                            // = 1.1406. If no rows match at either time, both sums stay 0 and the
                            // field is 0.
                            carbon_emissionData carbon_EmissionData = new carbon_emissionData();
                            carbon_EmissionData.time = sj;
                            //一次循环
                            carbon_EmissionData.PrimaryCirculation = ((hotSum - hotSum3) / Conversion) * Convert.ToDecimal(0.5703);
                            //二次循环
                            carbon_EmissionData.CollateralCirculation = ((hotSum1 - hotSum4) / Conversion) * Convert.ToDecimal(0.5703);
                            //地源侧
                            carbon_EmissionData.TerrestrialSource = ((hotSum2 - hotSum5) / Conversion) * Convert.ToDecimal(0.5703);
                            list.Add(carbon_EmissionData);
                        }
                    }
                    else if (date == "月")
                    {
                        // In month mode, slot i covers one day. For i=0 the end is the current top
                        // of the hour, so today is partial. For other values of i the end is
                        // midnight at the end of that day. The start is always midnight at its
                        // start.
                        for (int i = 0; i < 6; i++)
                        {
                            var timenow = DateTime.Now;
                            // aid is reassigned on every pass, and again to the month of ztime,
                            // whose table the end readings of this slot are read from.
                            aid = timenow.AddDays(-i).ToString("yyyMM");
                            // Makes sure the table for the slot's own day exists, before its
                            // readings are looked up.
                            bool flag_data1 = bll.IsExistsTable(MySQLDataBase, "electricity_data_" + aid);
                            if (!flag_data1)
                            {
                                bll.CreateTable(aid);
                            }
                            // The label is the day of the month followed by "号".
                            string sj = timenow.AddDays(-i).ToString("dd号");
                            string ztime = "";
                            if (i == 0)
                            {
                                // For today the end is the current top of the hour, so this slot
                                // covers only midnight up to that hour.
                                ztime = timenow.AddDays(-i).ToString("yyyy-MM-dd HH:00:00");
                            }
                            else
                            {
                                // For i=1, AddDays(0) makes ztime today at 00:00 and stime
                                // yesterday at 00:00, so the slot spans yesterday exactly.
                                ztime = timenow.AddDays(-i + 1).ToString("yyyy-MM-dd 00:00:00");
                            }
                            aid = Convert.ToDateTime(ztime).ToString("yyyyMM");
                            // The start is midnight at the beginning of day i. aid2 names that
                            // day's month table, and it differs from aid only when the slot ends
                            // on the 1st of a month.
                            string stime = timenow.AddDays(-i).ToString("yyyy-MM-dd 00:00:00");
                            string aid2 = timenow.AddDays(-i).ToString("yyyyMM");
                            // Creates the start-month table when it is missing, so the reads
                            // through aid2 below have a table to query.
                            bool flag_data2 = bll.IsExistsTable(MySQLDataBase, "electricity_data_" + aid2);
                            if (!flag_data2)
                            {
                                bll.CreateTable(aid2);
                            }
                            // As in day mode, the device list is reloaded for every slot.
                            var device_info = bll_info.GetModelList("").Where(x => x.FloorName == "科技馆负一层地源热泵").ToList();

                            var names = device_info.Where(x => x.DeviceName.Contains("B1一次循环") || x.DeviceName.Contains("B5二次循环")).ToList();
                            decimal? hotSum = 0;
                            foreach (var item in names)
                            {
                                // End readings are read from aid, the month of ztime, matched on
                                // exact EntireTime.
                                var electricity = bll.GetModelListDate("", aid).Where(x => x.DeviceId == item.DeviceId && x.EntireTime == Convert.ToDateTime(ztime)).ToList();
                                foreach (var item1 in electricity)
                                {
                                    hotSum = hotSum + item1.EH;
                                }
                            }
                            decimal? hotSum1 = 0;
                            var names1 = device_info.Where(x => x.DeviceName.Contains("地源侧循环泵")).ToList();
                            foreach (var item in names1)
                            {
                                var electricity = bll.GetModelListDate("", aid).Where(x => x.DeviceId == item.DeviceId && x.EntireTime == Convert.ToDateTime(ztime)).ToList();
                                foreach (var item1 in electricity)
                                {
                                    hotSum1 = hotSum1 + item1.EH;
                                }
                            }
                            decimal? hotSum2 = 0;
                            var names2 = device_info.Where(x => x.DeviceName.Contains("主机控制柜")).ToList();
                            foreach (var item in names2)
                            {
                                var electricity = bll.GetModelListDate("", aid).Where(x => x.DeviceId == item.DeviceId && x.EntireTime == Convert.ToDateTime(ztime)).ToList();
                                foreach (var item1 in electricity)
                                {
                                    hotSum2 = hotSum2 + item1.EH;
                                }
                            }
                            decimal? hotSum3 = 0;
                            foreach (var item in names)
                            {
                                // Start readings use aid2, the month of stime, so a day that
                                // crosses a month boundary reads its two ends from two different
                                // tables.
                                var electricity = bll.GetModelListDate("", aid2).Where(x => x.DeviceId == item.DeviceId && x.EntireTime == Convert.ToDateTime(stime)).ToList();
                                foreach (var item1 in electricity)
                                {
                                    hotSum3 = hotSum3 + item1.EH;
                                }
                            }
                            decimal? hotSum4 = 0;
                            var names4 = device_info.Where(x => x.DeviceName.Contains("地源侧循环泵")).ToList();
                            foreach (var item in names4)
                            {
                                var electricity = bll.GetModelListDate("", aid2).Where(x => x.DeviceId == item.DeviceId && x.EntireTime == Convert.ToDateTime(stime)).ToList();
                                foreach (var item1 in electricity)
                                {
                                    hotSum4 = hotSum4 + item1.EH;
                                }
                            }
                            decimal? hotSum5 = 0;
                            var names5 = device_info.Where(x => x.DeviceName.Contains("主机控制柜")).ToList();
                            foreach (var item in names5)
                            {
                                var electricity = bll.GetModelListDate("", aid2).Where(x => x.DeviceId == item.DeviceId && x.EntireTime == Convert.ToDateTime(stime)).ToList();
                                foreach (var item1 in electricity)
                                {
                                    hotSum5 = hotSum5 + item1.EH;
                                }
                            }
                            // Uses the same mapping and formula as day mode. Only the label and
                            // the time range differ.
                            carbon_emissionData carbon_EmissionData = new carbon_emissionData();
                            carbon_EmissionData.time = sj;
                            //一次循环
                            carbon_EmissionData.PrimaryCirculation = ((hotSum - hotSum3) / Conversion) * Convert.ToDecimal(0.5703);
                            //二次循环
                            carbon_EmissionData.CollateralCirculation = ((hotSum1 - hotSum4) / Conversion) * Convert.ToDecimal(0.5703);
                            //地源侧
                            carbon_EmissionData.TerrestrialSource = ((hotSum2 - hotSum5) / Conversion) * Convert.ToDecimal(0.5703);
                            list.Add(carbon_EmissionData);
                        }
                    }
                    else if (date == "年")
                    {
                        // In year mode, slot i covers one month. The end reading is the current
                        // hour for i=0. Otherwise it is midnight of the 1st of the month after the
                        // month i months back. The start is midnight of the 1st of month i.
                        for (int i = 0; i < 6; i++)
                        {
                            var timenow = DateTime.Now;
                            // This check covers the month that lies i months back from now.
                            aid = timenow.AddMonths(-i).ToString("yyyMM");
                            bool flag_data1 = bll.IsExistsTable(MySQLDataBase, "electricity_data_" + aid);
                            if (!flag_data1)
                            {
                                bll.CreateTable(aid);
                            }
                            // The label is the two-digit month followed by "月".
                            string sj = timenow.AddMonths(-i).ToString("MM月");
                            string ztime = "";
                            if (i == 0)
                            {
                                // For the current month the end is the current top of the hour, so
                                // the slot covers from the 1st up to now.
                                ztime = timenow.AddMonths(-i).ToString("yyyy-MM-dd HH:00:00");
                            }
                            else
                            {
                                // The first day of the following month ends month i, whatever its
                                // length. At midnight, HH prints 00.
                                var time = Convert.ToDateTime(timenow.AddMonths(-i + 1).ToString("yyyy-MM-01 00:00:00"));
                                ztime = time.ToString("yyyy-MM-dd HH:00:00");
                            }
                            // For i>0, aid ends up as the month after month i, because the end
                            // reading lies on that month's 1st.
                            aid = Convert.ToDateTime(ztime).ToString("yyyyMM");
                            // The 1st of month i starts the slot, and aid2 takes that month's
                            // table.
                            string stime = Convert.ToDateTime(timenow.AddMonths(-i).ToString("yyyy-MM-01 00:00:00")).ToString("yyyy-MM-dd HH:00:00");
                            // aid2 is month i's own table, which holds the start reading on its
                            // 1st at midnight.
                            string aid2 = Convert.ToDateTime(stime).ToString("yyyyMM");
                            // Creates the start-month table when it is missing, before any reading
                            // is looked up.
                            bool flag_data2 = bll.IsExistsTable(MySQLDataBase, "electricity_data_" + aid2);
                            if (!flag_data2)
                            {
                                bll.CreateTable(aid2);
                            }
                            // The device list is reloaded once for every month slot, as in the
                            // other modes.
                            var device_info = bll_info.GetModelList("").Where(x => x.FloorName == "科技馆负一层地源热泵").ToList();

                            var names = device_info.Where(x => x.DeviceName.Contains("B1一次循环") || x.DeviceName.Contains("B5二次循环")).ToList();
                            decimal? hotSum = 0;
                            foreach (var item in names)
                            {
                                // End readings at ztime come from the next month's table, except
                                // when i=0, where ztime lies in the current month.
                                var electricity = bll.GetModelListDate("", aid).Where(x => x.DeviceId == item.DeviceId && x.EntireTime == Convert.ToDateTime(ztime)).ToList();
                                foreach (var item1 in electricity)
                                {
                                    hotSum = hotSum + item1.EH;
                                }
                            }
                            decimal? hotSum1 = 0;
                            var names1 = device_info.Where(x => x.DeviceName.Contains("地源侧循环泵")).ToList();
                            foreach (var item in names1)
                            {
                                var electricity = bll.GetModelListDate("", aid).Where(x => x.DeviceId == item.DeviceId && x.EntireTime == Convert.ToDateTime(ztime)).ToList();
                                foreach (var item1 in electricity)
                                {
                                    hotSum1 = hotSum1 + item1.EH;
                                }
                            }
                            decimal? hotSum2 = 0;
                            var names2 = device_info.Where(x => x.DeviceName.Contains("主机控制柜")).ToList();
                            foreach (var item in names2)
                            {
                                var electricity = bll.GetModelListDate("", aid).Where(x => x.DeviceId == item.DeviceId && x.EntireTime == Convert.ToDateTime(ztime)).ToList();
                                foreach (var item1 in electricity)
                                {
                                    hotSum2 = hotSum2 + item1.EH;
                                }
                            }
                            decimal? hotSum3 = 0;
                            foreach (var item in names)
                            {
                                // Start readings are taken at 00:00 on the 1st of month i.
                                // Example: with i=2, the slot runs from the 1st of two months back
                                // to the 1st of last month.
                                var electricity = bll.GetModelListDate("", aid2).Where(x => x.DeviceId == item.DeviceId && x.EntireTime == Convert.ToDateTime(stime)).ToList();
                                foreach (var item1 in electricity)
                                {
                                    hotSum3 = hotSum3 + item1.EH;
                                }
                            }
                            decimal? hotSum4 = 0;
                            var names4 = device_info.Where(x => x.DeviceName.Contains("地源侧循环泵")).ToList();
                            foreach (var item in names4)
                            {
                                var electricity = bll.GetModelListDate("", aid2).Where(x => x.DeviceId == item.DeviceId && x.EntireTime == Convert.ToDateTime(stime)).ToList();
                                foreach (var item1 in electricity)
                                {
                                    hotSum4 = hotSum4 + item1.EH;
                                }
                            }
                            decimal? hotSum5 = 0;
                            var names5 = device_info.Where(x => x.DeviceName.Contains("主机控制柜")).ToList();
                            foreach (var item in names5)
                            {
                                var electricity = bll.GetModelListDate("", aid2).Where(x => x.DeviceId == item.DeviceId && x.EntireTime == Convert.ToDateTime(stime)).ToList();
                                foreach (var item1 in electricity)
                                {
                                    hotSum5 = hotSum5 + item1.EH;
                                }
                            }
                            // The formula is the same as in the other modes, with 1000 written out
                            // in place of Conversion.
                            carbon_emissionData carbon_EmissionData = new carbon_emissionData();
                            carbon_EmissionData.time = sj;
                            //一次循环
                            carbon_EmissionData.PrimaryCirculation = ((hotSum - hotSum3) / 1000) * Convert.ToDecimal(0.5703);
                            //二次循环
                            carbon_EmissionData.CollateralCirculation = ((hotSum1 - hotSum4) / 1000) * Convert.ToDecimal(0.5703);
                            //地源侧
                            carbon_EmissionData.TerrestrialSource = ((hotSum2 - hotSum5) / 1000) * Convert.ToDecimal(0.5703);
                            list.Add(carbon_EmissionData);
                        }
                    }

                    // Any non-empty date reaches this point and gets code 200, even when the list
                    // stays empty.
                    result_data.code = 200;
                    result_data.msg = "成功";
                    result_data.data = list;
                }
                else
                {
                    // 201 is returned only for a null or empty date, and data is left unset in
                    // that case.
                    result_data.code = 201;
                    result_data.msg = "参数为空";
                }
            }
            catch (Exception ex)
            {
                // An exception from a table check, a read or a conversion inside the try block
                // discards the partial list. The reply then carries 500 and the exception message.
                result_data.code = 500;
                result_data.msg = "失败，" + ex.Message;
            }
            // The HTTP status stays at the default 200 OK in every case, so callers have to read
            // the code field inside the JSON to see the outcome.
            var resp = new HttpResponseMessage()
            {
                Content = new StringContent(JsonConvert.SerializeObject(result_data), Encoding.GetEncoding("UTF-8"), "application/json")
            };

            return resp;
        }
        /// <summary>
        /// Used by Get for the table checks and creation and for the monthly readings. Each
        /// controller instance creates its own.
        /// </summary>
        DataServer.BLL.electricity_data bll = new DataServer.BLL.electricity_data();
        /// <summary>
        /// Supplies the device list that Get filters by FloorName and DeviceName to build the three
        /// groups.
        /// </summary>
        DataServer.BLL.device_info bll_info = new DataServer.BLL.device_info();
    }
}
