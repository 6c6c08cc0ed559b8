/*
 * Registers the HelpPage MVC area by mapping Help/{action}/{apiId} to the Help controller, then
 * applies HelpPageConfig to the global Web API configuration.
 */
using System;
using System.Net.Http.Headers;
using System.Web.Http;
using System.Web.Mvc;

namespace MelbeVel.Areas.HelpPage
{
    public class HelpPageAreaRegistration : AreaRegistration
    {
        public override string AreaName
        {
            get
            {
                return "HelpPage";
            }
        }

        public override void RegisterArea(AreaRegistrationContext context)
        {
            // apiId is optional and action defaults to Index, so a bare /Help reaches the index
            // page.
            context.MapRoute(
                "HelpPage_Default",
                "Help/{action}/{apiId}",
                new { controller = "Help", action = "Index", apiId = UrlParameter.Optional });

            HelpPageConfig.Register(GlobalConfiguration.Configuration);
        }
    }
}
