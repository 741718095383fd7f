// Stand-in for the Parse client SDK, not its code: it asks a Parse server over its REST API
// (GET classes/NAME with where and order) at PARSE_SERVER_URL, by default http://localhost:1337/parse.
// A failed request faults the task.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Text.Json;
using System.Threading.Tasks;
using UnityEngine;

namespace Parse
{
    public static class ParseClient
    {
        internal static readonly HttpClient http = new HttpClient();
        internal static string applicationId, dotnetKey;

        internal static string ServerUrl { get { return Environment.GetEnvironmentVariable("PARSE_SERVER_URL") ?? "http://localhost:1337/parse"; } }

        public static void Initialize(string applicationId, string dotnetKey)
        {
            ParseClient.applicationId = applicationId;
            ParseClient.dotnetKey = dotnetKey;
        }
    }

    /// <summary>
    /// The Parse Unity SDK's component initializes the client from these fields when it wakes. This
    /// stub only holds the two fields, so ParseClient stays uninitialized unless Initialize is
    /// called directly.
    /// </summary>
    public class ParseInitializeBehaviour : MonoBehaviour
    {
        public string applicationID;
        public string dotnetKey;
    }

    public class ParseFile
    {
        public Uri Url { get; }
        internal ParseFile(Uri url) { Url = url; }
    }

    public class ParseObject
    {
        readonly JsonElement data;
        internal ParseObject(JsonElement data) { this.data = data; }

        public static ParseQuery GetQuery(string className) { return new ParseQuery(className, new Dictionary<string, object>(), null); }

        public T Get<T>(string key)
        {
            JsonElement value = data.GetProperty(key);
            if (typeof(T) == typeof(ParseFile)) return (T)(object)new ParseFile(new Uri(value.GetProperty("url").GetString()));
            return value.Deserialize<T>();
        }
    }

    public class ParseQuery
    {
        readonly string className;
        readonly Dictionary<string, object> where;
        readonly string order;

        internal ParseQuery(string className, Dictionary<string, object> where, string order)
        {
            this.className = className;
            this.where = where;
            this.order = order;
        }

        public ParseQuery WhereEqualTo(string key, object value)
        {
            return new ParseQuery(className, new Dictionary<string, object>(where) { [key] = value }, order);
        }

        public ParseQuery OrderBy(string key) { return new ParseQuery(className, where, key); }

        public async Task<IEnumerable<ParseObject>> FindAsync()
        {
            string url = ParseClient.ServerUrl + "/classes/" + className + "?where=" + Uri.EscapeDataString(JsonSerializer.Serialize(where));
            if (order != null) url += "&order=" + Uri.EscapeDataString(order);
            var request = new HttpRequestMessage(HttpMethod.Get, url);
            request.Headers.Add("X-Parse-Application-Id", ParseClient.applicationId);
            request.Headers.Add("X-Parse-Windows-Key", ParseClient.dotnetKey);
            using (HttpResponseMessage response = await ParseClient.http.SendAsync(request))
            {
                response.EnsureSuccessStatusCode();
                using (JsonDocument body = JsonDocument.Parse(await response.Content.ReadAsStringAsync()))
                    return body.RootElement.GetProperty("results").EnumerateArray().Select(row => new ParseObject(row.Clone())).ToList();
            }
        }
    }
}
