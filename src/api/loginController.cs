/*
 * Echoes the posted Test body back unchanged as UTF-8 JSON; nothing is validated or stored, and an
 * empty body serializes as null.
 */
using DataServer;
using DataServer.api;
using Newtonsoft.Json;
using System.Net.Http;
using System.Text;
using System.Web;
using System.Web.Http;

namespace MelbeVel.Controllers.api
{
    [Route("api/[controller]")]
    public class loginController : ApiController
    {
        public HttpResponseMessage Post([FromBody] Test test)
        {
            HttpResponseMessage response = new HttpResponseMessage
            {
                Content = new StringContent(JsonConvert.SerializeObject(test), Encoding.GetEncoding("UTF-8"), "application/json")
            };
            return response;
        }

    }
}
