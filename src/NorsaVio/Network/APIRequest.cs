using Newtonsoft.Json;

namespace NorsaVio.Network
{
    /// <summary>
    /// Base of every request: its action name a is fixed by the class, and the cast to string gives the JSON sent.
    /// </summary>
    public abstract class APIRequest
    {
        private static readonly JsonSerializerSettings SerializerSettings = new JsonSerializerSettings
        {
            NullValueHandling = NullValueHandling.Ignore
        };

        [JsonProperty(Order = -3)] public readonly string a;

        protected APIRequest(string action)
        {
            a = action;
        }

        public static implicit operator string(APIRequest request)
        {
            return request == null ? null : JsonConvert.SerializeObject(request, request.GetType(), SerializerSettings);
        }

        public override string ToString()
        {
            return this;
        }
    }
}
