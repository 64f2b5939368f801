/*
 * Response shape for the suggested-services search: attributes carrying a list of service names.
 */
using System.Collections.Generic;

namespace Datadog.VisualStudio.Core.Models
{
    public class SuggestedServicesResponse
    {
        public SuggestedServicesResponseAttributes Attributes { get; set; }
    }

    public class SuggestedServicesResponseAttributes
    {
        public List<string> Services { get; set; }
    }
}
