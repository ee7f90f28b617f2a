// Stand-in for the two servers the client talks to: the robot ("bot") server and the warehouse
// management server (WMS). Neither is rebuilt here. It answers every URL the client's DataHandler
// calls, from one JSON data file that is read anew on each request (edit the file and the client
// sees bots move), and serves the item images in images/ beside that file.
// Usage: RobotServer BOTPORT WMSPORT DATAFILE
using System.Globalization;
using System.IO.Compression;
using System.Net;
using System.Text;
using System.Text.Json;
using System.Text.Json.Nodes;
using System.Web;

namespace RobotServer;

public static class StandIn
{
    private static readonly Dictionary<char, int> _gridTypes = new()
    {
        [' '] = 0, ['.'] = 1, ['S'] = 2, ['C'] = 3, ['#'] = -1,
    };

    public static void Main(string[] args)
    {
        using var listener = Start(int.Parse(args[0]), int.Parse(args[1]), Path.GetFullPath(args[2]));
        Console.WriteLine($"Stand-in serving {args[2]}: bot server on {args[0]}, WMS on {args[1]}");
        Thread.Sleep(Timeout.Infinite);
    }

    public static HttpListener Start(int botPort, int wmsPort, string dataFile)
    {
        var listener = new HttpListener();
        listener.Prefixes.Add($"http://localhost:{botPort}/");
        listener.Prefixes.Add($"http://localhost:{wmsPort}/");
        listener.Start();
        _ = Task.Run(async () =>
        {
            while (listener.IsListening)
            {
                HttpListenerContext context;
                try { context = await listener.GetContextAsync(); }
                catch (Exception) { break; }
                _ = Task.Run(() => Handle(context, botPort, dataFile));
            }
        });
        return listener;
    }

    private static void Handle(HttpListenerContext context, int botPort, string dataFile)
    {
        var request = context.Request;
        var response = context.Response;
        byte[]? body;
        string contentType = "application/json";
        try
        {
            var path = request.Url!.AbsolutePath;
            var data = JsonNode.Parse(File.ReadAllText(dataFile))!.AsObject();
            if (path.StartsWith("/images/"))
            {
                var file = Path.Combine(Path.GetDirectoryName(dataFile)!, "images", Path.GetFileName(path));
                body = File.Exists(file) ? File.ReadAllBytes(file) : null;
                contentType = "image/png";
            }
            else
            {
                bool compressed = path.EndsWith("Compressed");
                if (compressed) path = path[..^"Compressed".Length];
                var answer = request.Url.Port == botPort
                    ? BotServer(path, HttpUtility.ParseQueryString(request.Url.Query), data)
                    : Wms(path, request, data, response);
                body = answer == null ? null : Encoding.UTF8.GetBytes(answer.ToJsonString());
                if (body != null && compressed)
                {
                    using var zipped = new MemoryStream();
                    using (var gzip = new GZipStream(zipped, CompressionLevel.Fastest)) gzip.Write(body);
                    body = zipped.ToArray();
                    response.AddHeader("Content-Encoding", "gzip");
                }
            }
            if (body == null && response.StatusCode == 200) response.StatusCode = 404;
        }
        catch (Exception ex)
        {
            response.StatusCode = 500;
            body = Encoding.UTF8.GetBytes(ex.Message);
        }

        response.ContentType = contentType;
        if (body != null) response.OutputStream.Write(body);
        response.Close();
    }

    private static JsonNode? BotServer(string path, System.Collections.Specialized.NameValueCollection query, JsonObject data)
    {
        switch (path)
        {
            case "/botstatus":
                return new JsonObject { ["data"] = data["bots"]!.DeepClone() };
            case "/mapdata":
            case "/db/mapdata":
                return new JsonArray(Cells(data).ToArray());
            case "/chargingstations":
                return new JsonArray(Cells(data).Where(c => (int)c["gridType"]! == 3).ToArray());
            case "/db/geterrormsg":
                return data["errorMessages"]!.DeepClone();
            case "/storagemap":
                return data["pods"]!.DeepClone();
            case "/stationstatus":
                return data["stations"]!.DeepClone();
            case "/columnmap":
                return data["columns"]!.DeepClone();
            case "/storagehistory":
                var key = query["type"] == "pod" ? "podId" : "botId";
                int id = int.Parse(query["id"]!, CultureInfo.InvariantCulture);
                return new JsonArray(data["history"]!.AsArray().Where(h => (int)h![key]! == id).Select(h => h!.DeepClone()).ToArray());
            case "/map/botpath":
                int botId = int.Parse(query["botid"]!, CultureInfo.InvariantCulture);
                var bot = data["bots"]!.AsArray().FirstOrDefault(b => (int)b!["robotId"]! == botId);
                var nodes = bot?["path"]?.AsArray().Select(p => (JsonNode)new JsonObject { ["x"] = (int)p![0]!, ["y"] = (int)p[1]! }) ?? [];
                return new JsonObject { ["msg"] = "ok", ["status"] = "200", ["data"] = new JsonArray(nodes.ToArray()) };
            case "/botErrors/heatmap":
                return new JsonObject { ["data"] = Heatmap(query, data) };
            default:
                return null;
        }
    }

    /// <summary>
    /// The map's rows of characters as cells: '.' floor, 'S' storage, 'C' charger, '#' blocked,
    /// ' ' no cell, a digit a station cell of that station id. "directions" gives each cell's
    /// rotation, a digit per cell.
    /// </summary>
    private static IEnumerable<JsonNode> Cells(JsonObject data)
    {
        var rows = data["map"]!.AsArray().Select(r => (string)r!).ToList();
        var directions = data["directions"]?.AsArray().Select(r => (string)r!).ToList();
        for (int y = 0; y < rows.Count; y++)
        {
            for (int x = 0; x < rows[y].Length; x++)
            {
                char c = rows[y][x];
                bool station = char.IsDigit(c);
                yield return new JsonObject
                {
                    ["x"] = x,
                    ["y"] = y,
                    ["gridType"] = station ? -4 : _gridTypes[c],
                    ["rotation"] = directions != null && x < directions[y].Length ? directions[y][x] - '0' : 0,
                    ["stationId"] = station ? c - '0' : 0,
                };
            }
        }
    }

    /// <summary>
    /// Error events counted per cell within the time range and the error code and robot id lists.
    /// An event's time is its "time" of day, "daysAgo" days before today.
    /// </summary>
    private static JsonArray Heatmap(System.Collections.Specialized.NameValueCollection query, JsonObject data)
    {
        const string format = "yyyy-MM-dd HH:mm:ss";
        var start = DateTime.ParseExact(query["startTime"]!, format, CultureInfo.InvariantCulture);
        var end = DateTime.ParseExact(query["endTime"]!, format, CultureInfo.InvariantCulture);
        var codes = query["errorCode"]?.Split(',').Select(int.Parse).ToHashSet();
        var robots = query["robotId"]?.Split(',').Select(int.Parse).ToHashSet();

        var counts = data["errorEvents"]!.AsArray()
            .Where(e =>
            {
                var time = DateTime.Today.AddDays(-(int)e!["daysAgo"]!) + TimeSpan.Parse((string)e["time"]!, CultureInfo.InvariantCulture);
                return time >= start && time <= end
                       && (codes == null || codes.Contains((int)e["errorCode"]!))
                       && (robots == null || robots.Contains((int)e["robotId"]!));
            })
            .GroupBy(e => ((int)e!["x"]!, (int)e["y"]!))
            .Select(g => (JsonNode)new JsonObject { ["x"] = g.Key.Item1, ["y"] = g.Key.Item2, ["errorCount"] = g.Count() });
        return new JsonArray(counts.ToArray());
    }

    private static JsonNode? Wms(string path, HttpListenerRequest request, JsonObject data, HttpListenerResponse response)
    {
        if (path == "/status/isConnectedBotServer")
        {
            return new JsonObject
            {
                ["botServerName"] = "stand-in",
                ["botServerUrl"] = $"http://{request.Url!.Host}",
                ["connectedTime"] = DateTime.Now.ToString("s", CultureInfo.InvariantCulture),
                ["connected"] = (bool?)data["botServerConnected"] ?? true,
            };
        }
        if (path != "/wms" || request.HttpMethod != "POST") return null;

        using var reader = new StreamReader(request.InputStream, Encoding.UTF8);
        var message = JsonNode.Parse(reader.ReadToEnd())!;
        var type = (string)message["MessageType"]!;
        var payload = message["Data"];
        JsonNode? answer;
        switch (type)
        {
            case "GET_INVENTORY_BY_RACKID":
                int rackId = (int)payload!["RackId"]!;
                var items = data["inventory"]!.AsArray()
                    .Where(i => RackOf(i!) == rackId)
                    .Select(i =>
                    {
                        var item = i!.DeepClone();
                        item["image"] = $"http://{request.Url!.Authority}/images/{(string?)i["image"]}";
                        return item;
                    });
                answer = new JsonObject { ["inventory"] = new JsonArray(items.ToArray()) };
                break;
            case "GET_ALL_INVENTORY_SHORT_REQUEST":
                // This answer carries its list at the top level, as the client reads it.
                return new JsonObject
                {
                    ["messageType"] = type,
                    ["data"] = new JsonArray(data["inventory"]!.AsArray().Select(i => (JsonNode)new JsonObject
                    {
                        ["rackId"] = RackOf(i!), ["sku"] = (string?)i!["sku"], ["quantity"] = (int)i["quantity"]!,
                    }).ToArray()),
                };
            case "LOGIN":
                var user = data["users"]!.AsArray().FirstOrDefault(u =>
                    (string?)u!["username"] == (string?)payload?["Username"] && (string?)u!["password"] == (string?)payload?["Password"]);
                if (user == null)
                {
                    response.StatusCode = 401;
                    return null;
                }
                answer = new JsonObject { ["accessLevel"] = (string?)user["accessLevel"] };
                break;
            default:
                response.StatusCode = 400;
                return null;
        }
        return new JsonObject { ["messageType"] = type, ["messageId"] = (string?)message["MessageId"], ["data"] = answer };
    }

    /// <summary>The pod number of an item's rack barcode: characters 2 to 7.</summary>
    private static int RackOf(JsonNode item) =>
        int.Parse(((string)item["rackBarcode"]!).Substring(2, 6), CultureInfo.InvariantCulture);
}
