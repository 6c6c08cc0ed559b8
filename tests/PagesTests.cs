/*
 * Checks the MVC home page, the Web API help pages, the values and login controllers, and
 * SetLighting. SetLighting's MQTT publish is caught by a mosquitto_sub process on the local
 * broker.
 */
using System.Diagnostics;
using System.Net.Http;
using Xunit;

namespace MelbeVel.Tests
{
    public class PagesTests : Site
    {
        [Fact]
        public void HomePageIsTitledByViewBag()
        {
            Assert.Contains("<title>Home Page</title>", Text("/"));
        }

        [Fact]
        public void HelpListsTheApisAndEachLinkOpensItsPage()
        {
            string index = Text("/Help");
            Assert.Contains("GET api/GetFaultCondition", index);
            Assert.Contains("GET api/GetCarbonOffset?date={date}", index);
            Assert.Contains("/Help/Api/GET-api-GetRealtimeData", index);

            // A help page id joins verb and route with hyphens and appends the query parameter's
            // name after an underscore.
            string offset = Text("/Help/Api/GET-api-GetCarbonOffset_date");
            Assert.Matches("<td>date</td>\\s*<td>String</td>\\s*<td>FromUri</td>", offset);

            string realtime = Text("/Help/Api/GET-api-GetRealtimeData");
            Assert.Contains("<h3>application/json</h3>", realtime);
            Assert.Contains("{&quot;name&quot;:", realtime);
        }

        [Fact]
        public void ValuesAnswersEachVerb()
        {
            Assert.Equal("[\"value1\",\"value2\"]", Text("/api/values"));
            Assert.Equal("\"value\"", Text("/api/values/5"));
            // Post, put and delete answer 204 No Content.
            Assert.Equal(204, (int)Send(HttpMethod.Post, "/api/values", "\"a\"").StatusCode);
            Assert.Equal(204, (int)Send(HttpMethod.Put, "/api/values/5", "\"a\"").StatusCode);
            Assert.Equal(204, (int)Send(HttpMethod.Delete, "/api/values/5").StatusCode);
        }

        [Fact]
        public void LoginEchoesThePostedForm()
        {
            var response = Send(HttpMethod.Post, "/api/login", "{\"username\":\"admin\",\"password\":\"123\"}");
            Assert.Equal("{\"username\":\"admin\",\"password\":\"123\"}", response.Content.ReadAsStringAsync().Result);
        }

        static Process Subscribe(int seconds)
        {
            // mosquitto_sub exits after one message (-C 1) or after the given seconds (-W). The
            // short sleep lets it subscribe before the endpoint publishes, since a message sent
            // earlier without retain would be missed.
            var sub = Process.Start(new ProcessStartInfo("mosquitto_sub", "-h 127.0.0.1 -t data -C 1 -W " + seconds) { RedirectStandardOutput = true });
            System.Threading.Thread.Sleep(700);
            return sub;
        }

        [Fact]
        public void SetLightingPublishesTheCommandOnTopicData()
        {
            foreach (var (dev, m, v) in new[] { ("L1", "on", 1), ("L2", "off", 5) })
            {
                // Each message needs a fresh subscriber, as the previous one exited after its
                // single message.
                var sub = Subscribe(10);
                var data = Data($"/api/SetLighting?dev={dev}&m={m}&v={v}");
                Assert.Equal(v, (int)data["v"]);
                sub.WaitForExit();
                // The payload is compact JSON with v as a number, not a string.
                Assert.Equal($"{{\"dev\":\"{dev}\",\"m\":\"{m}\",\"v\":{v}}}", sub.StandardOutput.ReadToEnd().Trim());
            }
        }

        [Fact]
        public void SetLightingWithoutAllParametersPublishesNothing()
        {
            var sub = Subscribe(3);
            var envelope = Get("/api/SetLighting?dev=L1");
            Assert.Equal(201, (int)envelope["code"]);
            Assert.Equal("参数为空", (string)envelope["msg"]);
            sub.WaitForExit();
            // Nothing is published, so the subscriber times out after three seconds with empty
            // output.
            Assert.Equal("", sub.StandardOutput.ReadToEnd().Trim());
        }
    }
}
