// Stand-in for the Yeastar phone system's OpenAPI, a device we don't have. It answers only the
// calls that Service1 makes (token, refresh and company_contact), keeping contacts in memory.
// Lists and searches answer one page, of 20 contacts unless page_size says otherwise.
// Start: mono YeastarApi.exe http://127.0.0.1:8260/ <api user> <api password>
namespace YeastarApi
{
    using System;
    using System.Collections.Generic;
    using System.IO;
    using System.Linq;
    using System.Net;
    using System.Text;
    using System.Threading;
    using Newtonsoft.Json.Linq;

    public class YeastarApiStub
    {
        private const int AccessTokenLifetime = 1800;
        private const int RefreshTokenLifetime = 86400;
        private const int DefaultPageSize = 20;

        private static readonly Dictionary<string, string> NumberFields = new Dictionary<string, string>
        {
            { "home_number", "home" }, { "mobile_number", "mobile" }, { "mobile_number2", "mobile2" },
            { "business_number", "business" }, { "home_fax", "home_fax" }, { "business_fax", "business_fax" }
        };

        private readonly HttpListener listener = new HttpListener();
        private readonly string username;
        private readonly string password;
        private readonly Dictionary<string, DateTime> accessTokens = new Dictionary<string, DateTime>();
        private readonly Dictionary<string, DateTime> refreshTokens = new Dictionary<string, DateTime>();
        private readonly SortedDictionary<int, JObject> contacts = new SortedDictionary<int, JObject>();
        private int nextId = 1;

        public YeastarApiStub(string prefix, string username, string password)
        {
            listener.Prefixes.Add(prefix);
            this.username = username;
            this.password = password;
        }

        public static void Main(string[] args)
        {
            var stub = new YeastarApiStub(args[0], args[1], args[2]);
            stub.Start();
            Console.WriteLine("Yeastar API stand-in at " + args[0]);
            Thread.Sleep(Timeout.Infinite);
        }

        public void Start()
        {
            listener.Start();
            new Thread(() =>
            {
                while (listener.IsListening)
                {
                    try
                    {
                        Handle(listener.GetContext());
                    }
                    catch (Exception ex) when (ex is HttpListenerException || ex is ObjectDisposedException || ex is InvalidOperationException)
                    {
                    }
                }
            }) { IsBackground = true }.Start();
        }

        public void Stop()
        {
            listener.Close();
        }

        private void Handle(HttpListenerContext context)
        {
            JObject reply;
            if (context.Request.HttpMethod == "HEAD")
            {
                reply = null;
            }
            else
            {
                string body = new StreamReader(context.Request.InputStream, Encoding.UTF8).ReadToEnd();
                try
                {
                    lock (contacts)
                    {
                        reply = Answer(context.Request.Url.AbsolutePath.TrimEnd('/'), context.Request.QueryString, body);
                    }
                }
                catch (Exception ex)
                {
                    reply = Error(10002, "INVALID REQUEST: " + ex.Message);
                }
            }
            byte[] bytes = Encoding.UTF8.GetBytes(reply?.ToString() ?? "");
            context.Response.ContentType = "application/json";
            context.Response.ContentLength64 = bytes.Length;
            if (reply != null)
            {
                context.Response.OutputStream.Write(bytes, 0, bytes.Length);
            }
            context.Response.Close();
        }

        private JObject Answer(string path, System.Collections.Specialized.NameValueCollection query, string body)
        {
            const string api = "/openapi/v1.0/";
            if (path == api + "get_token")
            {
                JObject login = JObject.Parse(body);
                if ((string)login["username"] != username || (string)login["password"] != password)
                {
                    return Error(10001, "USERNAME OR PASSWORD ERROR");
                }
                return NewTokens();
            }
            if (path == api + "refresh_token")
            {
                string refresh = (string)JObject.Parse(body)["refresh_token"] ?? "";
                if (!refreshTokens.TryGetValue(refresh, out DateTime expiry) || expiry < DateTime.UtcNow)
                {
                    return Error(10004, "INVALID REFRESH TOKEN");
                }
                refreshTokens.Remove(refresh);
                return NewTokens();
            }
            if (!path.StartsWith(api + "company_contact/"))
            {
                return Error(10002, "UNKNOWN API");
            }
            string token = query["access_token"] ?? "";
            if (!accessTokens.TryGetValue(token, out DateTime tokenExpiry) || tokenExpiry < DateTime.UtcNow)
            {
                return Error(10004, "TOKEN EXPIRED OR INVALID");
            }

            string action = path.Substring((api + "company_contact/").Length);
            int id = 0;
            if (action == "get" || action == "delete")
            {
                id = int.Parse(query["id"]);
            }
            else if (action == "update")
            {
                id = (int)JObject.Parse(body)["id"];
            }
            if (id != 0 && !contacts.ContainsKey(id))
            {
                return Error(60001, "CONTACT NOT FOUND");
            }

            switch (action)
            {
                case "list":
                case "search":
                    IEnumerable<JObject> found = contacts.Select(c => View(c.Key, c.Value));
                    string search = query["search_value"];
                    if (action == "search")
                    {
                        found = found.Where(c => c.Properties().Any(p => p.Name != "id" && p.Value.ToString().IndexOf(search ?? "", StringComparison.OrdinalIgnoreCase) >= 0));
                    }
                    if (query["sort_by"] == "contact_name")
                    {
                        found = found.OrderBy(c => (string)c["contact_name"], StringComparer.OrdinalIgnoreCase);
                    }
                    List<JObject> all = found.ToList();
                    int size = int.Parse(query["page_size"] ?? DefaultPageSize.ToString());
                    found = all.Skip((int.Parse(query["page"] ?? "1") - 1) * size).Take(size);
                    return new JObject { ["errcode"] = 0, ["errmsg"] = "SUCCESS", ["total_number"] = all.Count, ["data"] = new JArray(found) };
                case "get":
                    return new JObject { ["errcode"] = 0, ["errmsg"] = "SUCCESS", ["data"] = View(id, contacts[id]) };
                case "create":
                    contacts[nextId] = JObject.Parse(body);
                    return new JObject { ["errcode"] = 0, ["errmsg"] = "SUCCESS", ["id"] = nextId++ };
                case "update":
                    contacts[id] = JObject.Parse(body);
                    return Error(0, "SUCCESS");
                case "delete":
                    contacts.Remove(id);
                    return Error(0, "SUCCESS");
            }
            return Error(10002, "UNKNOWN API");
        }

        private JObject NewTokens()
        {
            string access = Guid.NewGuid().ToString("N");
            string refresh = Guid.NewGuid().ToString("N");
            accessTokens[access] = DateTime.UtcNow.AddSeconds(AccessTokenLifetime);
            refreshTokens[refresh] = DateTime.UtcNow.AddSeconds(RefreshTokenLifetime);
            return new JObject
            {
                ["errcode"] = 0,
                ["errmsg"] = "SUCCESS",
                ["access_token"] = access,
                ["access_token_expire_time"] = AccessTokenLifetime,
                ["refresh_token"] = refresh,
                ["refresh_token_expire_time"] = RefreshTokenLifetime
            };
        }

        private static JObject View(int id, JObject contact)
        {
            var view = new JObject
            {
                ["id"] = id,
                ["contact_name"] = $"{contact["first_name"]} {contact["last_name"]}".Trim(),
                ["company"] = contact["company"],
                ["email"] = contact["email"]
            };
            foreach (JToken number in (JArray)contact["number_list"] ?? new JArray())
            {
                if (NumberFields.TryGetValue((string)number["num_type"] ?? "", out string field))
                {
                    view[field] = number["number"];
                }
            }
            return view;
        }

        private static JObject Error(int code, string message)
        {
            return new JObject { ["errcode"] = code, ["errmsg"] = message };
        }
    }
}
