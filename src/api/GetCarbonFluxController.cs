/*
 * Computes a carbon figure from electricity readings and returns it as JSON. It makes sure the
 * monthly electricity_data_yyyyMM tables exist for today and for yesterday. It then sums each
 * device's EH readings at two instants: the start of the current hour today, and midnight
 * yesterday. The difference is scaled by 1/1000 and by 0.5703 to give an electricity value. That
 * value is split across four name-matched device groups, and a fixed gas value is added for the
 * total. The result is a three-level tree (total, gas/electricity, device groups) wrapped in a
 * code/msg/data envelope.
 */
using DataServer.api;
using log4net;
using DataServer.Model;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Configuration;
using System.Linq;
using System.Net.Http;
using System.Text;
using System.Web.Http;
using Newtonsoft.Json;
namespace MelbeVel.Controllers.api
{
    //计算碳通量
    public class GetCarbonFluxController : ApiController
    {
        /// <summary>
        /// bll checks for, creates and reads the monthly reading tables, and bll_info supplies the
        /// device list used to group readings.
        /// </summary>
        DataServer.BLL.electricity_data bll = new DataServer.BLL.electricity_data();
        DataServer.BLL.device_info bll_info = new DataServer.BLL.device_info();
        //碳通量 = 每小时总的 /1000 * 电力因子
        public HttpResponseMessage Get()
        {
            // Every group value is computed as difference / TransformFactor * 0.5703, rounded to 3
            // places; for a difference of 2000 that is 2 * 0.5703 = 1.1406, which rounds to 1.141.
            int TransformFactor = 1000;//换算系数1000  //电力因子 0.5703

            get_carbon_flux get_ = new get_carbon_flux();
            // This lookup and the table check below sit outside the try, so a failure in them
            // escapes Get instead of producing the 500 envelope.
            string MySQLDataBase_ = ConfigurationManager.AppSettings["MySQLDataBase"].ToString();
            string ThisTimeYm = DateTime.Now.ToString("yyyyMM");
            bool HasTimeTable = bll.IsExistsTable(MySQLDataBase_, "electricity_data_" + ThisTimeYm);
            if (!HasTimeTable)
            {
                bll.CreateTable(ThisTimeYm);
            }
            try
            {
                List<carbon_fluxData> datalist = new List<carbon_fluxData>();
                carbon_fluxData one = new carbon_fluxData();

                // Device names from this list decide which group each reading's DeviceId falls
                // into.
                List<device_info> DeviceList = bll_info.GetModelList("");
                // Called at 14:25, ztime is today 14:00:00 and stime is yesterday 00:00:00; only
                // rows whose EntireTime equals these instants exactly are used.
                string ztime = DateTime.Now.ToString("yyyy-MM-dd HH:00:00");
                string stime = DateTime.Now.AddDays(-1).ToString("yyyy-MM-dd 00:00:00");

                // Yesterday can fall in the previous month, on the first day of a month, so its
                // table is resolved separately from ThisTimeYm.
                string ThisTimeYm2 = DateTime.Now.AddDays(-1).ToString("yyyyMM");
                bool HasTimeTable2 = bll.IsExistsTable(MySQLDataBase_, "electricity_data_" + ThisTimeYm2);
                if (!HasTimeTable2)
                {
                    bll.CreateTable(ThisTimeYm2);
                }

                // The whole month table is loaded and then filtered in memory to the one
                // timestamp.
                List<electricity_data> ztimeData = bll.GetModelListDate("", ThisTimeYm).Where(x => x.EntireTime == Convert.ToDateTime(ztime)).ToList();
                // The sums are nullable, so a single null EH makes the sum null; Convert.ToDecimal
                // then turns that null into 0 when the value is computed.
                decimal? ztimesum = 0;
                foreach (var item in ztimeData)
                {
                    ztimesum = ztimesum + item.EH;
                }
                List<electricity_data> stimeData = bll.GetModelListDate("", ThisTimeYm2).Where(x => x.EntireTime == Convert.ToDateTime(stime)).ToList();
                decimal? stimesum = 0;
                foreach (var item in stimeData)
                {
                    stimesum = stimesum + item.EH;
                }
                //总量
                decimal? total = ztimesum - stimesum;
                // The total is the difference of the two instants' sums, and AggregateValue adds
                // the fixed 0.493 to the rounded electricity figure; with a difference of 2000
                // that gives 1.141 + 0.493 = 1.634.
                one.AggregateName = "总量";
                //一级
                one.AggregateValue = Math.Round(Convert.ToDecimal(total / TransformFactor * Convert.ToDecimal(0.5703)), 3) + Convert.ToDecimal(0.493);

                //二级
                List<secondlevel> slist = new List<secondlevel>();
                //天然气
                secondlevel s = new secondlevel();
                s.SecondName = "天然气";
                // The gas entry is this constant and does not depend on any reading.
                s.SecondValue = Convert.ToDecimal(0.493);
                //电
                secondlevel s2 = new secondlevel();
                s2.SecondName = "电";
                // This uses the same expression as the aggregate without the constant, so the
                // aggregate equals gas plus this value.
                s2.SecondValue = Math.Round(Convert.ToDecimal(total / TransformFactor * Convert.ToDecimal(0.5703)), 3);
                slist.Add(s);
                slist.Add(s2);
                one.list = slist;
                //末级
                //空调
                List<threelevel> kongtiaolist = new List<threelevel>();
                // Grouping is by substring of DeviceName, so a name can match more than one group
                // and be counted in each.
                List<device_info> kongtiaoDevice = DeviceList.Where(x => x.DeviceName.Contains("空调")).ToList();
                threelevel t = new threelevel();
                t.ThreeName = "空调";
                decimal? kongtiaoZtime = 0;
                decimal? kongtiaoStime = 0;
                // For each matched device, its rows at ztime and at stime are added into two
                // running sums; a device with no rows adds nothing.
                foreach (var item in kongtiaoDevice)
                {
                    List<electricity_data> kongtiaoZtimeData = ztimeData.Where(x => x.DeviceId == item.DeviceId).ToList();
                    foreach (var zitem in kongtiaoZtimeData)
                    {
                        kongtiaoZtime = kongtiaoZtime + zitem.EH;
                    }
                    List<electricity_data> kongtiaoStimeData = stimeData.Where(x => x.DeviceId == item.DeviceId).ToList();
                    foreach (var sitem in kongtiaoStimeData)
                    {
                        kongtiaoStime = kongtiaoStime + sitem.EH;
                    }
                }
                // With air-conditioning sums of 5300 at ztime and 4100 at stime, the difference is
                // 1200, and 1.2 * 0.5703 = 0.68436 rounds to 0.684.
                decimal? kongtiao = kongtiaoZtime - kongtiaoStime;
                t.ThreeValue = Math.Round(Convert.ToDecimal(kongtiao / TransformFactor * Convert.ToDecimal(0.5703)), 3);
                kongtiaolist.Add(t);
                //照明末级
                threelevel t2 = new threelevel();
                t2.ThreeName = "照明";
                List<device_info> zhaomingDevice = DeviceList.Where(x => x.DeviceName.Contains("照明")).ToList();
                decimal? zhaomingZtimeData = 0;
                decimal? zhaomingStimeData = 0;
                foreach (var item in zhaomingDevice)
                {
                    List<electricity_data> zhaomingZtimeData2 = ztimeData.Where(x => x.DeviceId == item.DeviceId).ToList();
                    foreach (var zitem in zhaomingZtimeData2)
                    {
                        zhaomingZtimeData = zhaomingZtimeData + zitem.EH;
                    }
                    List<electricity_data> zhaomingStimeData2 = stimeData.Where(x => x.DeviceId == item.DeviceId).ToList();
                    foreach (var sitem in zhaomingStimeData2)
                    {
                        zhaomingStimeData = zhaomingStimeData + sitem.EH;
                    }
                }
                decimal? zhaoming = zhaomingZtimeData - zhaomingStimeData;
                t2.ThreeValue = Math.Round(Convert.ToDecimal(zhaoming / TransformFactor * Convert.ToDecimal(0.5703)), 3);
                kongtiaolist.Add(t2);
                //电梯末级
                threelevel t3 = new threelevel();
                t3.ThreeName = "电梯";
                // Any name containing 梯 matches here, which includes every name containing 电梯.
                List<device_info> dianDevice = DeviceList.Where(x => x.DeviceName.Contains("电梯") || x.DeviceName.Contains("梯")).ToList();
                decimal? dianZtimeData = 0;
                decimal? dianStimeData = 0;
                foreach (var item in dianDevice)
                {
                    List<electricity_data> dianZtimeData2 = ztimeData.Where(x => x.DeviceId == item.DeviceId).ToList();
                    foreach (var zitem in dianZtimeData2)
                    {
                        dianZtimeData = dianZtimeData + zitem.EH;
                    }
                    List<electricity_data> dianStimeData2 = stimeData.Where(x => x.DeviceId == item.DeviceId).ToList();
                    foreach (var sitem in dianStimeData2)
                    {
                        dianStimeData = dianStimeData + sitem.EH;
                    }
                }
                decimal? dian = dianZtimeData - dianStimeData;
                t3.ThreeValue = Math.Round(Convert.ToDecimal(dian / TransformFactor * Convert.ToDecimal(0.5703)), 3);
                kongtiaolist.Add(t3);
                //其它末级
                threelevel t4 = new threelevel();
                t4.ThreeName = "其它";
                // "Other" is every device whose name has none of the three keywords. Readings
                // whose DeviceId is not in DeviceList count toward the total but fall into no
                // group.
                List<device_info> qitaDevice = DeviceList.Where(x => !x.DeviceName.Contains("电梯") && !x.DeviceName.Contains("梯") && !x.DeviceName.Contains("空调") && !x.DeviceName.Contains("照明")).ToList();
                decimal? qitaZtimeData = 0;
                decimal? qitaStimeData = 0;
                foreach (var item in qitaDevice)
                {
                    List<electricity_data> qitaZtimeData2 = ztimeData.Where(x => x.DeviceId == item.DeviceId).ToList();
                    foreach (var zitem in qitaZtimeData2)
                    {
                        qitaZtimeData = qitaZtimeData + zitem.EH;
                    }
                    List<electricity_data> qitaStimeData2 = stimeData.Where(x => x.DeviceId == item.DeviceId).ToList();
                    foreach (var sitem in qitaStimeData2)
                    {
                        qitaStimeData = qitaStimeData + sitem.EH;
                    }
                }
                decimal? qita = qitaZtimeData - qitaStimeData;
                t4.ThreeValue = Math.Round(Convert.ToDecimal(qita / TransformFactor * Convert.ToDecimal(0.5703)), 3);
                kongtiaolist.Add(t4);

                // The four device groups hang under the electricity entry, not under the
                // aggregate.
                s2.list = kongtiaolist;

                datalist.Add(one);
                // On success data holds a single-element list with the aggregate.
                get_.code = 200;
                get_.msg = "成功";
                get_.data = datalist;
            }
            catch (Exception err) {
                // On failure data is left unset and msg carries the exception message.
                get_.code = 500;
                get_.msg = "失败，" + err.Message;
            }
            // StatusCode is not set, so the HTTP status stays the default 200 even when the
            // envelope code is 500.
            HttpResponseMessage result = new HttpResponseMessage { Content = new StringContent(JsonConvert.SerializeObject(get_), Encoding.GetEncoding("UTF-8"), "application/json") };
            return result;
        }
    }
}
