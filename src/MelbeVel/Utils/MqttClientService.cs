/*
 * Keeps one MQTT client for the whole process in static fields. It connects the client on demand
 * and publishes UTF-8 text through it. A lock serializes connecting and publishing.
 */
using MQTTnet;
using System.Configuration;
using System.Text;

namespace MelroLinVisualizationAPI.Utils
{
    /// <summary>
    /// MQTT 客户端服务：连接 Web.config 中 MqttServer/MqttPort 指定的代理并发布消息，连接在各请求间共用
    /// </summary>
    public class MqttClientService
    {
        private static readonly object locker = new object();
        private static MqttClient mqttClient;

        /// <summary>
        /// 未连接时连接代理
        /// </summary>
        public void MqttClientStart()
        {
            lock (locker)
            {
                // A connected client is reused; a missing or dropped one is replaced.
                if (mqttClient != null && mqttClient.IsConnected)
                {
                    return;
                }
                mqttClient = new MqttFactory().CreateMqttClient();
                mqttClient.ConnectAsync(new MqttClientOptions
                {
                    Server = ConfigurationManager.AppSettings["MqttServer"],
                    Port = int.Parse(ConfigurationManager.AppSettings["MqttPort"])
                }).Wait();
            }
        }

        /// <summary>
        /// 在主题上发布消息（QoS 0）
        /// </summary>
        public void Publish(string topic, string payload)
        {
            lock (locker)
            {
                // MqttClientStart must have run first, because the client is used as it is. Wait
                // blocks until the publish finishes.
                mqttClient.PublishAsync(new MqttApplicationMessage { Topic = topic, Payload = Encoding.UTF8.GetBytes(payload) }).Wait();
            }
        }
    }
}
