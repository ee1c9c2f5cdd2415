/*
 * Wraps one page of results of a BaseResponseModel subtype, together with the Previous and Next
 * strings taken from the JSON.
 */
using System.Collections.Generic;
using Newtonsoft.Json;

namespace MitaNex.Mobile.Models.API.ResponseModel
{
    public class PaginatedResponse<T> where T : BaseResponseModel
    {
        /// <summary>
        /// Results stays null when its key is absent or null, so it must be checked before
        /// enumerating.
        /// </summary>
        [JsonProperty("Results", Required = Required.Default, NullValueHandling = NullValueHandling.Ignore)]

        public List<T> Results { get; set; }

        [JsonProperty("Previous", Required = Required.Default, NullValueHandling = NullValueHandling.Ignore)]

        public string Previous { get; set; }

        [JsonProperty("Next", Required = Required.Default, NullValueHandling = NullValueHandling.Ignore)]
        public string Next { get; set; }
    }
}
