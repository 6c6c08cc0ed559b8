/*
 * Answers a parameterless GET with a weather summary built from six name and value pairs written
 * directly in the code, so every call returns the same readings without reading any data source.
 * The pairs are wrapped in a result object with a numeric code and message, serialized with
 * Newtonsoft.Json and sent as UTF-8 JSON.
 */
using DataServer;
using DataServer.api;
using DataServer.Model;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Net.Http;
using System.Text;
using System.Web.Http;

namespace MelbeVel.Controllers.api
{
    public class GetMeteorologicalStationController : ApiController
    {
        /// <summary>
        /// 获取气象站数据
        /// </summary>
        /// <returns></returns>
        public HttpResponseMessage Get()
        {
            //声明一个接口实体类
            get_meteorological_station returndata = new get_meteorological_station();
            try
            {
                // Entries are added in a fixed order and the serialized data array keeps that
                // order, so a client reading by position always sees the same six items in the
                // same sequence.
                List<meteorological_stationData> list = new List<meteorological_stationData>();
                //写入固定数据
                meteorological_stationData meteorological_StationData = new meteorological_stationData();
                meteorological_StationData.WeatherName = "室外噪音";
                meteorological_StationData.WeatherValue = "中";
                list.Add(meteorological_StationData);

                meteorological_stationData meteorological_StationData1 = new meteorological_stationData();
                meteorological_StationData1.WeatherName = "温度";
                meteorological_StationData1.WeatherValue = "2";
                list.Add(meteorological_StationData1);

                meteorological_stationData meteorological_StationData2 = new meteorological_stationData();
                meteorological_StationData2.WeatherName = "风力";
                meteorological_StationData2.WeatherValue = "风力2级";
                list.Add(meteorological_StationData2);

                meteorological_stationData meteorological_StationData3 = new meteorological_stationData();
                meteorological_StationData3.WeatherName = "湿度";
                meteorological_StationData3.WeatherValue = "32";
                list.Add(meteorological_StationData3);

                meteorological_stationData meteorological_StationData4 = new meteorological_stationData();
                meteorological_StationData4.WeatherName = "紫外线强度";
                meteorological_StationData4.WeatherValue = "中等";
                list.Add(meteorological_StationData4);

                meteorological_stationData meteorological_StationData5 = new meteorological_stationData();
                meteorological_StationData5.WeatherName = "空气质量";
                meteorological_StationData5.WeatherValue = "中";
                list.Add(meteorological_StationData5);

                // The outcome is reported in the body: code 200 with the list on success, or code
                // 500 with the exception message otherwise.
                returndata.code = 200;
                returndata.msg = "成功";
                returndata.data = list;
            }
            catch (Exception ex)
            {
                returndata.code = 500;
                returndata.msg = "失败，" + ex.Message;
            }
            //定义一个Http的请求结果
            var result = new HttpResponseMessage { Content = new StringContent(JsonConvert.SerializeObject(returndata), Encoding.GetEncoding("UTF-8"), "application/json") };
            // The HttpResponseMessage is created without setting a status code, so its default of
            // 200 OK is sent even when the body carries code 500; clients have to check the code
            // field.
            return result;
        }
    }
}
