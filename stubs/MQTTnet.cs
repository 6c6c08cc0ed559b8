// Stand-in for MQTTnet, which is served only for net8.0 and up, not for net48. A small MQTT 3.1.1
// client over TCP with only what MqttClientService calls: CONNECT/CONNACK and PUBLISH at QoS 0.
using System;
using System.Collections.Generic;
using System.IO;
using System.Net.Sockets;
using System.Text;
using System.Threading.Tasks;

namespace MQTTnet
{
    public class MqttFactory
    {
        public MqttClient CreateMqttClient()
        {
            return new MqttClient();
        }
    }

    public class MqttClientOptions
    {
        public string Server { get; set; }
        public int Port { get; set; } = 1883;
        public string ClientId { get; set; }
        /// <summary>
        /// The stub writes this into CONNECT but never sends PINGREQ, unlike MQTTnet, which pings
        /// to keep the session alive, so a broker may drop an idle stub connection.
        /// </summary>
        public ushort KeepAliveSeconds { get; set; } = 60;
    }

    public class MqttApplicationMessage
    {
        public string Topic { get; set; }
        public byte[] Payload { get; set; }
    }

    public class MqttClient : IDisposable
    {
        private TcpClient tcp;
        private NetworkStream stream;

        /// <summary>
        /// True while the socket is open and the broker has not closed it.
        /// </summary>
        public bool IsConnected
        {
            get
            {
                if (tcp == null || !tcp.Connected)
                {
                    return false;
                }
                return !(tcp.Client.Poll(0, SelectMode.SelectRead) && tcp.Client.Available == 0);
            }
        }

        public async Task ConnectAsync(MqttClientOptions options)
        {
            Dispose();
            tcp = new TcpClient();
            await tcp.ConnectAsync(options.Server, options.Port);
            stream = tcp.GetStream();
            MemoryStream body = new MemoryStream();
            WriteString(body, "MQTT");
            body.WriteByte(4);    // protocol level 3.1.1
            body.WriteByte(0x02); // clean session
            body.WriteByte((byte)(options.KeepAliveSeconds >> 8));
            body.WriteByte((byte)options.KeepAliveSeconds);
            WriteString(body, options.ClientId ?? Guid.NewGuid().ToString("N"));
            await SendAsync(0x10, body.ToArray());
            byte[] connack = new byte[4];
            int read = 0;
            while (read < connack.Length)
            {
                int n = await stream.ReadAsync(connack, read, connack.Length - read);
                if (n == 0)
                {
                    throw new IOException("MQTT broker closed the connection");
                }
                read += n;
            }
            if (connack[0] != 0x20 || connack[3] != 0)
            {
                Dispose();
                throw new IOException("MQTT broker refused the connection, code " + connack[3]);
            }
        }

        public Task PublishAsync(MqttApplicationMessage message)
        {
            MemoryStream body = new MemoryStream();
            WriteString(body, message.Topic);
            byte[] payload = message.Payload ?? new byte[0];
            body.Write(payload, 0, payload.Length);
            // The message is always sent at QoS 0 without retain (header 0x30), while MQTTnet
            // takes both from the message.
            return SendAsync(0x30, body.ToArray());
        }

        private async Task SendAsync(byte header, byte[] body)
        {
            List<byte> packet = new List<byte> { header };
            int length = body.Length;
            do
            {
                byte digit = (byte)(length % 128);
                length /= 128;
                packet.Add(length > 0 ? (byte)(digit | 0x80) : digit);
            } while (length > 0);
            packet.AddRange(body);
            await stream.WriteAsync(packet.ToArray(), 0, packet.Count);
            await stream.FlushAsync();
        }

        private static void WriteString(Stream s, string value)
        {
            byte[] bytes = Encoding.UTF8.GetBytes(value);
            s.WriteByte((byte)(bytes.Length >> 8));
            s.WriteByte((byte)bytes.Length);
            s.Write(bytes, 0, bytes.Length);
        }

        public void Dispose()
        {
            if (tcp != null)
            {
                tcp.Close();
                tcp = null;
            }
        }
    }
}
