/*
 * Turns a GET carrying dev, m and v query parameters into a JSON message published over MQTT on
 * topic "data", and echoes the sent object back in the reply. A missing dev or m, or a v of 0,
 * gets code 201 without publishing; a failure while configuring logging, starting the client or
 * publishing gives code 500.
 */
using DataServer;
using BLL = DataServer.BLL;
using DataServer.api;
using Newtonsoft.Json;
using System;
using System.Text;
using System.Web.Http;
using log4net;
using MelroLinVisualizationAPI.Utils;
using System.Net.Http;

namespace MelbeVel.Controllers.api
{
    public class SetLightingController : ApiController
    {
        BLL.device_info bll = new BLL.device_info();
        /// <summary>
        /// Static, so every controller instance shares the logger assigned on each valid request.
        /// </summary>
        private static ILog log;
        // GET api/<controller>
        public HttpResponseMessage Get(string dev="", string m="" , int v=0)
        {
            //返回实体
            get_information entity = new get_information();
            try
            {
               // A v of 0 counts as absent, so a zero value can never be sent.
               if(!string.IsNullOrEmpty(dev) && !string.IsNullOrEmpty(m) && v!=0)
               {
                    //配置log4net日志模块
                    log4net.Config.XmlConfigurator.Configure();//加载log4net的配置文件
                    log = log4net.LogManager.GetLogger("loginfo");
                        var mqttService = new MqttClientService();
                        data entity1 = new data();
                        entity1.dev = dev;
                        entity1.m = m;
                        entity1.v = v;
                        // A new client is created and started on each request, before Publish is
                        // called.
                        mqttService.MqttClientStart();
                        mqttService.Publish("data", JsonConvert.SerializeObject(entity1));
                        entity.code = 200;
                        entity.msg = "成功";
                        entity.data = entity1;                    
                }
                else
                {
                    entity.code = 201;
                    entity.msg = "参数为空";
                }               
            }
            catch (Exception ex)
            {
                entity.code = 500;
                entity.msg = "失败，" + ex.Message;
            }
            HttpResponseMessage result = new HttpResponseMessage { Content = new StringContent(JsonConvert.SerializeObject(entity), Encoding.GetEncoding("UTF-8"), "application/json") };
            return result;
        }              

    }
}
