using System.Collections.Generic;
using System.Web.Http.Description;

namespace MelbeVel.Areas.HelpPage.Models
{
    /// <summary>
    /// The model of the page of one API: its description and a request sample per media type.
    /// </summary>
    public class HelpPageApiModel
    {
        public HelpPageApiModel()
        {
            SampleRequests = new Dictionary<string, string>();
        }

        public ApiDescription ApiDescription { get; set; }

        public IDictionary<string, string> SampleRequests { get; private set; }
    }
}
