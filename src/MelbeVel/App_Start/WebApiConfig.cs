using System.Web.Http;

namespace MelbeVel
{
    public static class WebApiConfig
    {
        public static void Register(HttpConfiguration config)
        {
            // Attribute routes are not mapped: loginController's [Route("api/[controller]")] is
            // ASP.NET Core's token form, so api/login is served by the convention route below.
            config.Routes.MapHttpRoute(
                name: "DefaultApi",
                routeTemplate: "api/{controller}/{id}",
                defaults: new { id = RouteParameter.Optional }
            );
        }
    }
}
