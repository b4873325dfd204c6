using System;
using System.Linq;
using System.Reflection;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace NorsaVio.Network
{
    /// <summary>
    /// Common part of every server message. A reply echoes the request's a; a push carries cmd instead.
    /// One rule for Success: a message succeeds when it has no err (absent, null or empty).
    /// </summary>
    public class APIResponse
    {
        private static readonly JsonSerializer Serializer = JsonSerializer.Create(new JsonSerializerSettings
        {
            NullValueHandling = NullValueHandling.Ignore,
            Error = (sender, args) => args.ErrorContext.Handled = true
        });

        public string a;
        public string cmd;
        public string err;
        public string txt;
        public string fid;
        public string err_teleport;
        public string err_town_name;
        public string err_town_url;

        [JsonIgnore] public bool Success => string.IsNullOrEmpty(err);

        // Takes any text: a message that is not a JSON object gives an empty response.
        public static APIResponse GetResponseObject(string message)
        {
            return GetResponseOfType<APIResponse>(message);
        }

        // Reads each top-level member into the public field of that name: members missing from the message keep
        // their defaults, and a value of another shape is skipped, so no message makes this throw.
        public static T GetResponseOfType<T>(string message)
        {
            object result = Activator.CreateInstance<T>();
            foreach (JProperty property in Parse(message)?.Properties() ?? Enumerable.Empty<JProperty>())
            {
                FieldInfo field = typeof(T).GetField(property.Name);
                if (field == null || field.IsInitOnly || property.Value.Type == JTokenType.Null)
                {
                    continue;
                }

                try
                {
                    field.SetValue(result, property.Value.ToObject(field.FieldType, Serializer));
                }
                catch (Exception)
                {
                }
            }

            return (T)result;
        }

        // For a relayed player message (cmd "msg"), gives its message type (upd, chmap, mmode, crstate, coll, reqlst).
        public static bool GetMessageResponseType(string message, out string type)
        {
            type = null;
            JObject obj = Parse(message);
            if (obj != null && obj["cmd"]?.Type == JTokenType.String && (string)obj["cmd"] == "msg"
                && obj["type"]?.Type == JTokenType.String)
            {
                type = (string)obj["type"];
            }

            return !string.IsNullOrEmpty(type);
        }

        private static JObject Parse(string message)
        {
            try
            {
                return string.IsNullOrEmpty(message) ? null : JToken.Parse(message) as JObject;
            }
            catch (JsonException)
            {
                return null;
            }
        }
    }

    /// <summary>
    /// The APIResponse helpers as string extensions.
    /// </summary>
    public static class APIResponseExtensions
    {
        public static T GetResponseOfType<T>(this string message) => APIResponse.GetResponseOfType<T>(message);

        public static bool GetMessageResponseType(this string message, out string type) =>
            APIResponse.GetMessageResponseType(message, out type);
    }
}
