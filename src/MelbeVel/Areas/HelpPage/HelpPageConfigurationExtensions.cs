using System.Collections.Generic;
using System.Net.Http.Headers;
using System.Web.Http;

namespace MelbeVel.Areas.HelpPage
{
    public static class HelpPageConfigurationExtensions
    {
        private const string SampleKey = "MS_HelpPageMediaTypeSamples";

        /// <summary>
        /// Sets the sample shown for every action that reads or writes the given media type.
        /// </summary>
        public static void SetSampleForMediaType(this HttpConfiguration config, object sample, MediaTypeHeaderValue mediaType)
        {
            config.GetSamplesForMediaType()[mediaType.MediaType] = sample;
        }

        /// <summary>
        /// The samples kept on the configuration, by media type.
        /// </summary>
        public static IDictionary<string, object> GetSamplesForMediaType(this HttpConfiguration config)
        {
            return (IDictionary<string, object>)config.Properties.GetOrAdd(SampleKey, k => new Dictionary<string, object>());
        }
    }
}
