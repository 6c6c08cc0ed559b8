/*
 * Serves the Web API help pages. Index lists every ApiDescription from the API explorer. Api shows
 * one action, found by its friendly id, together with a request body sample for each media type. A
 * sample comes first from the dictionary on HttpConfiguration that SetSampleForMediaType fills.
 * Otherwise it is an empty instance of the body type, written by each formatter that can write
 * that type.
 */
using System;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Web.Http;
using System.Web.Http.Description;
using System.Web.Mvc;
using MelbeVel.Areas.HelpPage.Models;

namespace MelbeVel.Areas.HelpPage.Controllers
{
    /// <summary>
    /// The controller that will handle requests for the help page.
    /// </summary>
    public class HelpController : Controller
    {
        /// <summary>
        /// Without an argument, the controller uses the application's global Web API configuration.
        /// </summary>
        public HelpController()
            : this(GlobalConfiguration.Configuration)
        {
        }

        public HelpController(HttpConfiguration config)
        {
            Configuration = config;
        }

        public HttpConfiguration Configuration { get; private set; }

        public ActionResult Index()
        {
            return View(Configuration.Services.GetApiExplorer().ApiDescriptions);
        }

        public ActionResult Api(string apiId)
        {
            // The id match ignores case, and an unknown id gives 404.
            ApiDescription description = Configuration.Services.GetApiExplorer().ApiDescriptions
                .FirstOrDefault(api => String.Equals(api.GetFriendlyId(), apiId, StringComparison.OrdinalIgnoreCase));
            if (description == null)
            {
                return HttpNotFound();
            }
            HelpPageApiModel model = new HelpPageApiModel { ApiDescription = description };
            // Only the first body parameter that has a descriptor gets samples.
            ApiParameterDescription body = description.ParameterDescriptions
                .FirstOrDefault(p => p.Source == ApiParameterSource.FromBody && p.ParameterDescriptor != null);
            if (body != null)
            {
                Type type = body.ParameterDescriptor.ParameterType;
                foreach (var formatter in description.SupportedRequestBodyFormatters.Where(f => f.CanWriteType(type)))
                {
                    foreach (var mediaType in formatter.SupportedMediaTypes)
                    {
                        // When two formatters share a media type, the sample from the first
                        // formatter is kept.
                        if (!model.SampleRequests.ContainsKey(mediaType.MediaType))
                        {
                            model.SampleRequests[mediaType.MediaType] = GetSample(formatter, type, mediaType.MediaType);
                        }
                    }
                }
            }
            return View(model);
        }

        /// <summary>
        /// The sample registered for the media type, else an empty instance of the type as the
        /// formatter writes it.
        /// </summary>
        private string GetSample(System.Net.Http.Formatting.MediaTypeFormatter formatter, Type type, string mediaType)
        {
            object sample;
            if (Configuration.GetSamplesForMediaType().TryGetValue(mediaType, out sample))
            {
                // Samples are returned through ToString, so a TextSample shows its text.
                return sample.ToString();
            }
            try
            {
                // string has no parameterless constructor, so Activator.CreateInstance would throw
                // for it; it gets fixed text instead.
                object value = type == typeof(string) ? "sample string" : Activator.CreateInstance(type);
                using (var content = new ObjectContent(type, value, formatter, mediaType))
                {
                    // Blocks on the asynchronous read and returns the serialized text.
                    return content.ReadAsStringAsync().Result;
                }
            }
            catch (Exception e)
            {
                // Any failure, such as a type without a parameterless constructor, becomes the
                // sample text instead of failing the page.
                return "无法生成示例：" + e.Message;
            }
        }
    }
}
