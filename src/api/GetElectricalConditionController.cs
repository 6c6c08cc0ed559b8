/*
 * Reports heat-pump electricity use for today, yesterday, this month, last month, this year and
 * last year, plus a percentage comparing each period with the one before it. It takes the devices
 * on one fixed floor and reads each device's cumulative EH meter value at chosen timestamps from
 * monthly tables named electricity_data_ followed by yyyyMM. Each period's use is the summed
 * reading at its end minus the summed reading at its start. Before a monthly table is queried, its
 * existence is checked and the table is created if missing, so a lookup finds no rows instead of a
 * missing table. The result, or the exception message, is wrapped in a code/msg/data object and
 * returned as JSON.
 */
using DataServer.Model;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Configuration;
using System.Linq;
using System.Net.Http;
using System.Text;
using System.Web;
using System.Web.Http;

namespace MelbeVel.Controllers.api
{
    public class GetElectricalConditionController : ApiController
    {
        /// <summary>
        /// Checks for, creates and reads the monthly electricity tables; a new instance comes with
        /// each controller instance.
        /// </summary>
        private DataServer.BLL.electricity_data bll = new DataServer.BLL.electricity_data();
        /// <summary>
        /// Source of the device list that chooses which meters are summed.
        /// </summary>
        private DataServer.BLL.device_info bll_info = new DataServer.BLL.device_info();
        public HttpResponseMessage Get()
        {
            // Scales each ratio to a percentage, and is also the value reported when the earlier
            // period is zero.
            int YSBZ = 100;
            // Multiplying by this flips a negative percentage to positive.
            int right_sign = -1;
            DataServer.api.get_electrical_condition model = new DataServer.api.get_electrical_condition();
            var dataBaseName = System.Configuration.ConfigurationManager.AppSettings["MySQLDataBase"].ToString();
            try
            {
                List<DataServer.api.electrical_conditionData> list = new List<DataServer.api.electrical_conditionData>();
                // The device list is fetched and then filtered in memory by floor name; each later
                // loop runs once per matching device.
                var devices_info2 = bll_info.GetModelList("").Where(x => x.FloorName == "科技馆负一层地源热泵").ToList();

                DateTime datenow = DateTime.Now;
                DateTime datenow_day = DateTime.Now;
                //今天
                string jDateDay = datenow_day.ToString("yyyy-MM-dd HH:00:00");

                string jDate = datenow.ToString("yyyyMM");
                //判断电表数据Jtime表是否存在如果不存在则创建
                bool electricity_dataIsexists = bll.IsExistsTable(dataBaseName, "electricity_data_" + jDate);
                // Creating an absent table lets the queries below return nothing rather than fail.
                if (!electricity_dataIsexists)
                {
                    bll.CreateTable(jDate);
                }

                //天的数据
                datenow_day = DateTime.Now;
                //昨天
                datenow_day = datenow_day.AddDays(-1);
                // Yesterday at midnight is both the end of yesterday and the start of today.
                string zDateDay = datenow_day.ToString("yyyy-MM-dd 00:00:00");

                string zDate = datenow_day.ToString("yyyyMM");
                //判断电表数据Jtime表是否存在如果不存在则创建
                bool electricity_dataIsexistsday = bll.IsExistsTable(dataBaseName, "electricity_data_" + zDate);
                if (!electricity_dataIsexistsday)
                {
                    bll.CreateTable(zDate);
                }
                //天的数据
                datenow_day = DateTime.Now;
                //前天
                datenow_day = datenow_day.AddDays(-2);
                // The table for this reading is picked from its own month, so on the 1st or 2nd it
                // lands in the previous month's table.
                string qDateDay = datenow_day.ToString("yyyy-MM-dd 00:00:00");

                decimal? sumt_jdyi = 0;
                decimal? sumt_zdyi = 0;
                decimal? sumt_qdyi = 0;
                // Every pass reloads the full monthly table through GetModelListDate and keeps
                // only this device's row at the exact timestamp; the EH values add into one
                // floor-wide total per timestamp.
                foreach (var aitem in devices_info2)
                {
                    //今天读数
                    var datat_jdy = bll.GetModelListDate("", jDate).Where(x => x.DeviceId == aitem.DeviceId && x.EntireTime == Convert.ToDateTime(jDateDay)).ToList();
                    foreach (var bitem in datat_jdy)
                    {
                        // The sums are nullable decimals, so one null EH makes the total null, and
                        // that null carries into the differences and percentages.
                        sumt_jdyi = sumt_jdyi + bitem.EH;
                    }

                    //昨天读数
                    var datat_zdy = bll.GetModelListDate("", zDate).Where(x => x.DeviceId == aitem.DeviceId && x.EntireTime == Convert.ToDateTime(zDateDay)).ToList();
                    foreach (var bitem in datat_zdy)
                    {
                        sumt_zdyi = sumt_zdyi + bitem.EH;
                    }
                    //前天读数
                    var datat_qdy = bll.GetModelListDate("", Convert.ToDateTime(qDateDay).ToString("yyyyMM")).Where(x => x.DeviceId == aitem.DeviceId && x.EntireTime == Convert.ToDateTime(qDateDay)).ToList();
                    foreach (var bitem in datat_qdy)
                    {
                        sumt_qdyi = sumt_qdyi + bitem.EH;
                    }

                }

                //当月
                datenow_day = DateTime.Now;
                string jmdate = datenow_day.ToString("yyyy-MM-dd HH:00:00");

                string jDateMonthDay = datenow.ToString("yyyyMM");
                bool Monthday = bll.IsExistsTable(dataBaseName, "electricity_data_" + jDateMonthDay);
                if (!Monthday)
                {
                    bll.CreateTable(jDateMonthDay);
                }
                //月初
                datenow_day = DateTime.Now;
                datenow_day = datenow_day.AddDays(-1);
                // First day of yesterday's month at midnight; yesterday is used so that on the 1st
                // of a month the start falls in the month just ended.
                string zmdate = datenow_day.ToString("yyyy-MM-01 00:00:00");

                string zDateMonthDay = datenow_day.ToString("yyyyMM");
                bool _zdatedayMonth = bll.IsExistsTable(dataBaseName, "electricity_data_" + zDateMonthDay);
                if (!_zdatedayMonth)
                {
                    bll.CreateTable(zDateMonthDay);
                }
                //上月
                datenow_day = DateTime.Now;
                datenow_day = datenow_day.AddMonths(-1);
                // Going back one month, then to its 1st, then one more day gives the last day of
                // the month before last; run on the 15th, the readings used are the 1st of this
                // month and the last day of the month before last.
                string zmdatet = datenow_day.ToString("yyyy-MM-01 00:00:00");
                DateTime dt = Convert.ToDateTime(zmdatet);
                DateTime qmdate = dt.AddDays(-1);
                string qDateMonthDay = qmdate.ToString("yyyyMM");
                bool _qdatedayMonth = bll.IsExistsTable(dataBaseName, "electricity_data_" + qDateMonthDay);
                if (!_qdatedayMonth)
                {
                    bll.CreateTable(qDateMonthDay);
                }

                decimal? sumt_jdm = 0;
                decimal? sumt_zdm = 0;
                decimal? sumt_qdm = 0;
                foreach (var aitem in devices_info2)
                {
                    //当前读数
                    var datat_jdm_day = bll.GetModelListDate("", jDateMonthDay).Where(x => x.DeviceId == aitem.DeviceId && x.EntireTime == Convert.ToDateTime(jmdate)).ToList();
                    foreach (var bitem in datat_jdm_day)
                    {
                        sumt_jdm = sumt_jdm + bitem.EH;
                    }

                    //月初读数
                    var datat_zdm = bll.GetModelListDate("", zDateMonthDay).Where(x => x.DeviceId == aitem.DeviceId && x.EntireTime == Convert.ToDateTime(zmdate)).ToList();
                    foreach (var bitem in datat_zdm)
                    {
                        sumt_zdm = sumt_zdm + bitem.EH;
                    }
                    //上月月末读数
                    var datat_qdm = bll.GetModelListDate("", qDateMonthDay).Where(x => x.DeviceId == aitem.DeviceId && x.EntireTime == Convert.ToDateTime(qmdate)).ToList();
                    foreach (var bitem in datat_qdm)
                    {
                        sumt_qdm = sumt_qdm + bitem.EH;
                    }
                }


                //str数据库时间
                datenow_day = DateTime.Now;
                string jyDateDay = datenow_day.ToString("yyyy-MM-dd HH:00:00");

                string jyDate = datenow.ToString("yyyyMM");
                //判断电表数据Jtime表是否存在如果不存在则创建
                bool electricity_dataIsexistsYear = bll.IsExistsTable(dataBaseName, "electricity_data_" + jyDate);
                if (!electricity_dataIsexistsYear)
                {
                    bll.CreateTable(jDateMonthDay);
                }

                datenow_day = DateTime.Now;
                datenow_day = datenow_day.AddYears(-1);
                // Midnight at the start of 31 December last year; it ends last year's period and
                // starts this year's.
                string zydate = datenow_day.ToString("yyyy-12-31 00:00:00");

                datenow_day = DateTime.Now;
                datenow_day = datenow_day.AddYears(-1);
                // December of last year, the month table that holds zydate.
                string zyDate = datenow_day.ToString("yyyy12");
                //判断电表数据Jtime表是否存在如果不存在则创建
                bool electricity_datayearIsexists = bll.IsExistsTable(dataBaseName, "electricity_data_" + zyDate);
                if (!electricity_datayearIsexists)
                {
                    bll.CreateTable(zyDate);
                }
                //前年数据
                datenow_day = DateTime.Now;
                datenow_day = datenow_day.AddYears(-2);
                // Midnight at the start of 31 December two years back; it is the start point for
                // last year's usage.
                string qydate = datenow_day.ToString("yyyy-12-31 00:00:00");
                DateTime dt_zj = Convert.ToDateTime(qydate);
                //前年年末所在月的表
                string qDateDayYear = dt_zj.ToString("yyyyMM");
                bool _qdatedayYear = bll.IsExistsTable(dataBaseName, "electricity_data_" + qDateDayYear);
                if (!_qdatedayYear)
                {
                    bll.CreateTable(qDateDayYear);
                }
                decimal? sumt_jDateYear = 0;
                decimal? sumt_zDateYear = 0;
                decimal? sumt_qDateYear = 0;
                foreach (var aitem in devices_info2)
                {
                    //当前读数
                    var datat_jDateYear = bll.GetModelListDate("", jyDate).Where(x => x.DeviceId == aitem.DeviceId && x.EntireTime == Convert.ToDateTime(jyDateDay)).ToList();
                    foreach (var bitem in datat_jDateYear)
                    {
                        sumt_jDateYear = sumt_jDateYear + bitem.EH;
                    }

                    //去年年末读数
                    var datat_zDateYear = bll.GetModelListDate("", zyDate).Where(x => x.DeviceId == aitem.DeviceId && x.EntireTime == Convert.ToDateTime(zydate)).ToList();
                    foreach (var bitem in datat_zDateYear)
                    {
                        sumt_zDateYear = sumt_zDateYear + bitem.EH;
                    }
                    //前年年末读数
                    var datat_qDateYear = bll.GetModelListDate("", qDateDayYear).Where(x => x.DeviceId == aitem.DeviceId && x.EntireTime == Convert.ToDateTime(dt_zj)).ToList();
                    foreach (var bitem in datat_qDateYear)
                    {
                        sumt_qDateYear = sumt_qDateYear + bitem.EH;
                    }

                }


                DataServer.api.electrical_conditionData datap = new DataServer.api.electrical_conditionData();
                // Readings are cumulative, so each difference is the use over the period; for
                // example, sums of 1500 now and 1470 at yesterday's midnight give ToDay 30.
                datap.ToDay = sumt_jdyi - sumt_zdyi;
                datap.YearDay = sumt_zdyi - sumt_qdyi;
                datap.ThisMonth = sumt_jdm - sumt_zdm;
                datap.LastMonth = sumt_zdm - sumt_qdm;
                datap.ThisYear = sumt_jDateYear - sumt_zDateYear;
                datap.LastYear = sumt_zDateYear - sumt_qDateYear;
                // A zero earlier period would make the division fail, so 100 is reported instead.
                if (datap.YearDay == 0)
                {
                    datap.DayDency = YSBZ;
                }
                else
                {
                    // With ToDay 30 and YearDay 120 this gives 25; with ToDay 30 and YearDay -120
                    // it gives -25, which the next step makes 25.
                    datap.DayDency = datap.ToDay / datap.YearDay * YSBZ;
                    if (datap.DayDency < 0)
                    {
                        datap.DayDency = datap.DayDency * right_sign;
                    }
                    if (datap.ToDay < datap.DayDency)
                    {
                        datap.DayDency = datap.DayDency;
                    }

                }
                if (datap.LastMonth == 0)
                {
                    datap.MonthDency = YSBZ;
                }
                else
                {
                    // Same percentage rule as the daily one, using this month against last month.
                    datap.MonthDency = datap.ThisMonth / datap.LastMonth * YSBZ;
                    if (datap.MonthDency < 0)
                    {
                        datap.MonthDency = datap.MonthDency * right_sign;
                    }
                    if (datap.ThisMonth < datap.LastMonth)
                    {
                        datap.DayDency = datap.DayDency;
                    }

                }
                if (datap.LastYear == 0)
                {
                    datap.YearDency = YSBZ;
                }
                else
                {
                    // Same percentage rule again, using this year against last year.
                    datap.YearDency = datap.ThisYear / datap.LastYear * YSBZ;
                    if (datap.YearDency < 0)
                    {
                        datap.YearDency = datap.YearDency * right_sign;
                    }
                    if (datap.ThisYear < datap.LastYear)
                    {
                        datap.YearDency = datap.YearDency;
                    }

                }
                // The response data is a list that always holds exactly one entry.
                list.Add(datap);

                // The status is carried in the body's code field; the response is built the same
                // way in both branches.
                model.code = 200;
                model.msg = "成功";
                model.data = list;
            }
            catch (Exception ex)
            {
                // Any exception in the steps above, including a failed table check or create, ends
                // up here; data is not set, and the message text is added to msg.
                model.code = 500;
                model.msg = "失败，" + ex.Message;
            }
            // The body is the whole model serialized with Json.NET as UTF-8 JSON, and no status
            // code is set on the message.
            HttpResponseMessage result = new HttpResponseMessage { Content = new StringContent(JsonConvert.SerializeObject(model), Encoding.GetEncoding("UTF-8"), "application/json") };
            return result;
        }


    }
}
