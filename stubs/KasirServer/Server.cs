// Stand-in for the shop's REST server that EASYKASIR talks to: ping, login, token check, the
// item catalogue and sales, answered under /public/ from the data in kasir.json.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.Json;
using System.Text.Json.Nodes;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Http;
using Microsoft.Extensions.Configuration;

namespace KasirServer
{
    public class Response
    {
        public bool success { get; set; }
        public string message { get; set; }
        public int http_code { get; set; }
        public string data { get; set; }
    }

    public class SaleLine
    {
        public int item_id { get; set; }
        public decimal quantity_purchased { get; set; }
        public decimal item_unit_price { get; set; }
        public decimal discount_percent { get; set; }
    }

    public class SalePayment
    {
        public string payment_type { get; set; }
        public decimal payment_amount { get; set; }
    }

    public class SaleBody
    {
        public int sale_id { get; set; }
        public int employee_id { get; set; }
        public DateTime sale_time { get; set; }
        public List<SaleLine> items { get; set; } = new List<SaleLine>();
        public List<SalePayment> payments { get; set; } = new List<SalePayment>();
    }

    public static class Server
    {
        public static void Main(string[] args) => Create(args).Run();

        /// <summary>
        /// Builds the server. The setting DataFile names the working copy of the data, which is
        /// made from the shipped kasir.json when it is missing.
        /// </summary>
        public static WebApplication Create(string[] args)
        {
            var builder = WebApplication.CreateBuilder(args);
            var app = builder.Build();
            var store = new Store(Path.Combine(AppContext.BaseDirectory, "kasir.json"),
                builder.Configuration["DataFile"] ?? Path.Combine(builder.Environment.ContentRootPath, "kasir.work.json"));
            var api = app.MapGroup("/public");

            api.MapGet("/api", () => new Response { success = true, message = "EASYKASIR server", http_code = 200 });

            api.MapPost("/api_key/login", (HttpRequest request) =>
            {
                var form = request.Form;
                return store.Login(form["username"], form["password"]);
            });

            api.MapPost("/api_key/verify", (HttpRequest request) =>
            {
                var user = store.UserOf(request.Form["api_key"]);
                if (user == null) return new Response { success = false, message = "Invalid or expired API key", http_code = 401 };
                return new Response { success = true, http_code = 200, data = JsonSerializer.Serialize(new { id = (int)user["id"], username = (string)user["username"] }) };
            });

            api.MapGet("/api/item", (string api_key) =>
            {
                if (store.UserOf(api_key) == null)
                    return Results.Json(new Response { success = false, message = "Invalid or expired API key", http_code = 401 }, statusCode: 401);
                return Results.Json(new Response { success = true, http_code = 200, data = store.Items() });
            });

            api.MapPost("/api/sales", (HttpRequest request, SaleBody sale) =>
            {
                var auth = request.Headers.Authorization.ToString();
                var key = auth.StartsWith("Bearer ") ? auth.Substring(7) : "";
                if (store.UserOf(key) == null)
                    return Results.Json(new Response { success = false, message = "Invalid API key", http_code = 406, data = "-1" }, statusCode: 406);
                return Results.Json(new Response { success = true, http_code = 200, data = store.AddSale(sale).ToString() });
            });

            return app;
        }
    }

    /// <summary>
    /// Users, items, sales and the last sale number, kept in the working copy of the data file;
    /// API keys live in memory.
    /// </summary>
    public class Store
    {
        readonly string path;
        readonly JsonObject data;
        readonly Dictionary<string, (JsonNode user, DateTime expires)> keys = new Dictionary<string, (JsonNode, DateTime)>();
        readonly object locker = new object();

        public Store(string seed, string workingCopy)
        {
            path = workingCopy;
            if (!File.Exists(path)) File.Copy(seed, path);
            data = JsonNode.Parse(File.ReadAllText(path)).AsObject();
        }

        public object Login(string username, string password)
        {
            lock (locker)
            {
                var user = data["users"].AsArray().FirstOrDefault(u => (string)u["username"] == username);
                if (user == null) return new { id = 0, api_key = "", error_description = "Unknown user " + username };
                if ((string)user["password"] != password) return new { id = (int)user["id"], api_key = "", error_description = "Wrong password" };
                var key = Guid.NewGuid().ToString("N");
                var expires = DateTime.Now.AddHours(8);
                keys[key] = (user, expires);
                return new { id = (int)user["id"], api_key = key, error_description = "", expire_time = expires };
            }
        }

        public JsonNode UserOf(string key)
        {
            lock (locker)
            {
                return key != null && keys.TryGetValue(key, out var entry) && entry.expires > DateTime.Now ? entry.user : null;
            }
        }

        public string Items()
        {
            lock (locker) return data["items"].ToJsonString();
        }

        /// <summary>
        /// Keeps the sale under the next sale number and takes its quantities off the stock.
        /// </summary>
        public int AddSale(SaleBody sale)
        {
            lock (locker)
            {
                var number = (int)data["last_sale_id"] + 1;
                data["last_sale_id"] = number;
                foreach (var line in sale.items)
                {
                    var item = data["items"].AsArray().FirstOrDefault(i => (int)i["item_id"] == line.item_id);
                    if (item != null) item["quantity"] = (decimal)item["quantity"] - line.quantity_purchased;
                }
                sale.sale_id = number;
                sale.sale_time = DateTime.Now;
                data["sales"].AsArray().Add(JsonSerializer.SerializeToNode(sale));
                File.WriteAllText(path, data.ToJsonString(new JsonSerializerOptions { WriteIndented = true }));
                return number;
            }
        }
    }
}
