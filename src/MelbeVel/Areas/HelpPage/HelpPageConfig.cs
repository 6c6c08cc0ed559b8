using System.Diagnostics.CodeAnalysis;
using System.Net.Http.Headers;
using System.Web;
using System.Web.Http;
using MelbeVel.Areas.HelpPage.Models;

namespace MelbeVel.Areas.HelpPage
{
    /// <summary>
    /// Use this class to customize the Help Page.
    /// For example you can set a custom <see cref="System.Web.Http.Description.IDocumentationProvider"/> to supply the documentation
    /// or you can provide the samples for the requests/responses.
    /// </summary>
    public static class HelpPageConfig
    {
        /// <summary>
        /// Called from HelpPageAreaRegistration.RegisterArea. Any action offering application/bson
        /// shows this text sample, so the help page never renders binary output.
        /// </summary>
        [SuppressMessage("Microsoft.Maintainability", "CA1506:AvoidExcessiveClassCoupling", Justification = "This is a composition class")]
        public static void Register(HttpConfiguration config)
        {
            // Use a preset object directly as the sample for all actions that support a media
            // type, regardless of the body parameter or return type. The line below avoids display of binary content.
            config.SetSampleForMediaType(
                new TextSample("Binary JSON content. See http://bsonspec.org for details."),
                new MediaTypeHeaderValue("application/bson"));
        }
    }
}
