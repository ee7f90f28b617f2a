/*
 * Fetches robot and warehouse data over HTTP from two services on the server in SelectedServer: a
 * bot server on BotPort, read with GET requests that return JSON, and a WMS on WmsPort, which
 * takes JSON messages POSTed to /wms and answers with a message envelope. Each request builds its
 * URL from SelectedServer at call time, and SelectedServer is mirrored from SettingsModel, so a
 * server change in settings applies to the next call. All requests share one static HttpClient.
 * Many failures are logged and turned into an empty result or null rather than thrown. Inventory
 * rows from the WMS are enriched by ParseInventoryLocation, which splits each rack barcode into
 * pod, side, row and column.
 */
using System;
using System.Collections.ObjectModel;
using System.Collections.Generic;
using System.Collections.Concurrent;
using System.Linq;
using System.Globalization;
using System.Net.Http;
using System.Net.WebSockets;
using System.Text;
using System.Text.Json;
using System.Text.Json.Serialization;
using System.Threading.Tasks;
using PRIVINEX.Data;
using PRIVINEX.Data.ApiResponses;
using PRIVINEX.Models;
using Serilog;
using PRIVINEX.Data.Messaging;
using CommunityToolkit.Mvvm.ComponentModel;
using Uri = System.Uri;

namespace PRIVINEX.Services;

public partial class DataHandler : ObservableObject
{
    /// <summary>
    /// Lazy&lt;T&gt; with its default mode runs the constructor at most once, on first access, even
    /// when several threads read Instance together.
    /// </summary>
    public static DataHandler Instance => instance.Value;
    /// <summary>
    /// The generated SelectedServer property raises PropertyChanged, and every fetch method reads
    /// it when building its URL, so the target changes without recreating the handler.
    /// </summary>
    [ObservableProperty]
    private ServerData _selectedServer;

    /// <summary>
    /// Shared by every request: at most 10 connections are open to one host, and gzip or deflate
    /// bodies are decoded before ReadAsStringAsync sees them, so the *Compressed endpoints are
    /// parsed like the plain ones.
    /// </summary>
    private static readonly HttpClientHandler _httpClientHandler = new()
    {
        MaxConnectionsPerServer = 10,
        AutomaticDecompression = System.Net.DecompressionMethods.GZip | System.Net.DecompressionMethods.Deflate
    };

    /// <summary>
    /// One static client for all calls, so connections to the server are pooled and reused instead
    /// of opened per request.
    /// </summary>
    private static readonly HttpClient _client = new(_httpClientHandler);
    
    private ILogger _logger = Log.ForContext<DataHandler>();

    private static readonly Lazy<DataHandler> instance = new(() => new DataHandler());
    
    public DataHandler()
    {
        // Takes the current value once; the subscription below keeps it updated after
        // construction.
        _selectedServer = SettingsModel.Instance.SelectedServer;
        // Keep in sync with user changes
        SettingsModel.Instance.PropertyChanged += OnSettingsModelPropertyChanged;
    }
    
    /// <summary>
    /// Only a SelectedServer change is forwarded; assigning the generated property also raises this
    /// object's own PropertyChanged for any bound view.
    /// </summary>
    private void OnSettingsModelPropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
    {
        if (e.PropertyName == nameof(SettingsModel.SelectedServer))
        {
            SelectedServer = SettingsModel.Instance.SelectedServer;
        }
    }

    /// <summary>
    /// Tries /botstatusCompressed and then /botstatus. Any exception in the first try, including a
    /// JSON error, falls through to the second. Null comes back only when the second request fails
    /// with an HTTP error or timeout; a JSON body of null gives an empty BotStatusApiResponse
    /// instead.
    /// </summary>
    public async Task<BotStatusApiResponse?> FetchBotData()
    {
        // Try the compressed endpoint first
        try
        {
            var compressedResponse = await _client.GetAsync(new Uri(
                $"http://{SelectedServer.Domain}:{SelectedServer.BotPort}/botstatusCompressed")).ConfigureAwait(false);
            
            // A non-success status does not throw here, so it is logged below and the plain
            // endpoint is tried next.
            if (compressedResponse.IsSuccessStatusCode)
            {
                var content = await compressedResponse.Content.ReadAsStringAsync().ConfigureAwait(false);
                return JsonSerializer.Deserialize<BotStatusApiResponse>(content) ?? new BotStatusApiResponse();
            }
            
            // If we get here, the compressed endpoint didn't work
            _logger.Error("Compressed endpoint failed with status: " + compressedResponse.StatusCode);
        }
        catch (Exception ex)
        {
            _logger.Error("Compressed endpoint error: " + ex.Message);
        }
        
        // Fall back to non-compressed endpoint
        try
        {
            var response = await _client.GetAsync(new Uri(
                $"http://{SelectedServer.Domain}:{SelectedServer.BotPort}/botstatus")).ConfigureAwait(false);
            // A non-2xx status throws HttpRequestException, which the catch below turns into a
            // null result.
            response.EnsureSuccessStatusCode();

            return JsonSerializer.Deserialize<BotStatusApiResponse>(
                       await response.Content.ReadAsStringAsync().ConfigureAwait(false)) ??
                   new BotStatusApiResponse();
        }
        catch (HttpRequestException ex)
        {
            _logger.Error("Http Request Exception on fallback: " + ex.Message);
        }
        catch (TaskCanceledException ex)
        {
            _logger.Error("TaskCanceled Exception on fallback: " + ex.Message);
        }

        return null;
    }

    /// <summary>
    /// FetchDataAsync returns an empty array both on failure and when the server really has no grid
    /// data, so an empty compressed answer always costs a second request to /mapdata.
    /// </summary>
    public async Task<GridData[]> FetchMapData()
    {
        // Try to fetch compressed data first
        GridData[] data = await FetchDataAsync<GridData>("mapdataCompressed").ConfigureAwait(false);
        // If empty, try the non-compressed version
        if (data.Length == 0)
        {
            _logger.Error("Failed to fetch compressed data: using fallback method");
            data = await FetchDataAsync<GridData>("mapdata").ConfigureAwait(false);
        }
        return data;
    }

    public async Task<GridData[]> FetchEditorMapData()
    {
        // Same bot-server port as the live map, under the db/ path.
        return await FetchDataAsync<GridData>("db/mapdata").ConfigureAwait(false);
    }

    public Task<ErrorMsgData[]> FetchErrorMessagesAsync()
    {
        return FetchDataAsync<ErrorMsgData>("db/geterrormsg");
    }
    
    public Task<ChargingStationData[]> FetchChargingStationData()
    {
        return FetchDataAsync<ChargingStationData>("chargingstations");
    }

    public Task<StorageData[]> FetchStorageData()
    {
        return FetchDataAsync<StorageData>("storagemap");
    }

    public Task<StationData[]> FetchStationData()
    {
        return FetchDataAsync<StationData>("stationstatus");
    }

    public Task<ColumnLocationData[]> FetchColumnLocationData()
    {
        return FetchDataAsync<ColumnLocationData>("columnmap");
    }

    public Task<StorageHistoryData[]> FetchHistory(string type, int id)
    {
        // type and id go into the query string as given; the result is parsed as a
        // StorageHistoryData array like the other GET endpoints.
        return FetchDataAsync<StorageHistoryData>($"storagehistory?type={type}&id={id}");
    }

    /// <summary>
    /// Posts a GET_INVENTORY_BY_RACKID message with a fresh Guid as MessageId. The reply's Data
    /// field holds nested JSON that is deserialized a second time into InventoryData. A non-success
    /// status skips the body and falls through to the empty collection without a log entry.
    /// </summary>
    public async Task<Collection<InventoryItem>> FetchInventoryById(int podId)
    {
        const string messageType = "GET_INVENTORY_BY_RACKID";
        
        string messageId = Guid.NewGuid().ToString();

        // Construct the request payload
        var requestPayload = new RequestData
        {
            MessageType = messageType,
            MessageId = messageId,
            Data = new Data
            {
                RackId = podId
            },
        };

        try
        {
            var jsonPayload = JsonSerializer.Serialize(requestPayload);
            using var content = new StringContent(jsonPayload, Encoding.UTF8, "application/json");

            // Send the POST request
            var response = await _client.PostAsync(new Uri($"http://{SelectedServer.Domain}:{SelectedServer.WmsPort}/wms"), content).ConfigureAwait(false);
            
            if (response.IsSuccessStatusCode)
            {
                var responseBody = await response.Content.ReadAsStringAsync().ConfigureAwait(false);

                var messageObj = JsonSerializer.Deserialize<InboundMessageFormat>(responseBody);
                // The envelope or its Data may be missing; either case returns an empty collection
                // rather than throwing.
                if (messageObj?.Data == null)
                {
                    _logger.Warning("Received null Data field in InboundMessageFormat.");
                    return [];
                }

                _logger.Warning("Deserializing json data from inventory item");
                // Data is a nullable JSON element here, so .Value unwraps the element checked
                // above before the second deserialization.
                var inventoryData = JsonSerializer.Deserialize<InventoryData>(messageObj.Data.Value);

                // The Count test is false when Inventory is null or empty, so only a non-empty
                // list is parsed.
                return !(inventoryData?.Inventory?.Count > 0) ? [] : ParseInventoryLocation(inventoryData.Inventory);
            }
        }
        catch (JsonException ex)
        {
            _logger.Error("Json Error Fetching Inventory " + ex.Message);
        }
        catch (NullReferenceException ex)
        {
            _logger.Error("Error Fetching Inventory " + ex.Message);
        }
        catch (HttpRequestException ex)
        {
            _logger.Error("Error Fetching Inventory " + ex.Message);
        }
        
        return new Collection<InventoryItem>();
    }

    /// <summary>
    /// Sends a LOGIN message to the WMS the way the inventory requests go; its answer names the
    /// user's access level. Null when the WMS refuses the user or cannot be reached.
    /// </summary>
    public async Task<AccessLevel?> Login(string username, string password)
    {
        // An anonymous object serialized with default options keeps the PascalCase names
        // MessageType, MessageId, Data, Username and Password.
        var requestPayload = new
        {
            MessageType = MessageTypes.Login,
            MessageId = Guid.NewGuid().ToString(),
            Data = new { Username = username, Password = password }
        };

        try
        {
            using var content = new StringContent(JsonSerializer.Serialize(requestPayload), Encoding.UTF8, "application/json");
            var response = await _client.PostAsync(
                    new Uri($"http://{SelectedServer.Domain}:{SelectedServer.WmsPort}/wms"), content)
                .ConfigureAwait(false);
            if (!response.IsSuccessStatusCode)
            {
                _logger.Warning($"Login refused with status {response.StatusCode}");
                return null;
            }

            var messageObj = JsonSerializer.Deserialize<InboundMessageFormat>(
                await response.Content.ReadAsStringAsync().ConfigureAwait(false));
            // The answer counts only if Data is a JSON object with an accessLevel property
            // (matched case-sensitively) whose text names an AccessLevel member, matched ignoring
            // case; a reply lacking any of these returns null.
            if (messageObj?.Data is { ValueKind: JsonValueKind.Object } data &&
                data.TryGetProperty("accessLevel", out var level) &&
                Enum.TryParse<AccessLevel>(level.GetString(), true, out var accessLevel))
            {
                return accessLevel;
            }
        }
        catch (JsonException ex)
        {
            _logger.Error("Json Error Logging In " + ex.Message);
        }
        catch (HttpRequestException ex)
        {
            _logger.Error("HTTP Error Logging In " + ex.Message);
        }

        return null;
    }

    /// <summary>
    /// Sends GET_ALL_INVENTORY_SHORT_REQUEST with no Data. Any failure, including unexpected
    /// exceptions, gives an empty collection.
    /// </summary>
    public async Task<Collection<InventoryItemShort>> FetchAllInventoryShortAsync()
    {
        const string messageType = "GET_ALL_INVENTORY_SHORT_REQUEST";

        string messageId = Guid.NewGuid().ToString();


        var requestPayload = new RequestData
        {
            MessageType = messageType,
            MessageId = messageId,
            Data = null,
        };

        try
        {
            var jsonPayload = JsonSerializer.Serialize(requestPayload);
            using var content = new StringContent(jsonPayload, Encoding.UTF8, "application/json");

            // Send the POST request
            var response = await _client.PostAsync(
                    new Uri($"http://{SelectedServer.Domain}:{SelectedServer.WmsPort}/wms"), content)
                .ConfigureAwait(false);

            if (!response.IsSuccessStatusCode)
            {
                _logger.Warning($"FetchAllInventory failed with status {response.StatusCode}");
                return [];
            }

            var responseBody = await response.Content.ReadAsStringAsync().ConfigureAwait(false);
            
            // The reply is matched case-insensitively, unlike the inventory-by-rack path, which
            // uses default options.
            var options = new JsonSerializerOptions
            {
                PropertyNameCaseInsensitive = true
            };
            var responseObj = JsonSerializer.Deserialize<GetAllInventoryShortResponse>(responseBody, options);

            if (responseObj?.Data == null)
            {
                _logger.Warning("GET_ALL_INVENTORY_REQUEST returned null data.");
                return [];
            }

            return responseObj.Data;
        }
        catch (JsonException ex)
        {
            _logger.Error("Json Error Fetching All Inventory " + ex.Message);
        }
        catch (HttpRequestException ex)
        {
            _logger.Error("HTTP Error Fetching All Inventory " + ex.Message);
        }
        catch (Exception ex)
        {
            _logger.Error("Unexpected Error Fetching All Inventory " + ex.Message);
        }

        return [];
    }

    /// <summary>
    /// Reads a fixed barcode layout: six pod digits from index 2, a side letter at 8, a row digit
    /// at 9, and the column from 10 to the end. For example "AB000123A304" gives pod "123", side
    /// "A", row 3 and column 4. An all-zero pod field becomes an empty string.
    /// </summary>
    private static Collection<InventoryItem> ParseInventoryLocation(Collection<InventoryItem> items)
    {
        foreach (var item in items)
        {
            var rackBarcode = item.RackBarcode;
            // Items without a barcode keep their existing Row and PodSide, and they are still
            // counted in the grouping below.
            if (rackBarcode != null)
            {
                var podString = rackBarcode.Substring(2, 6);
                var podNumber = podString.TrimStart('0');
                var podSide = rackBarcode.Substring(8, 1);
                var podRow = rackBarcode.Substring(9, 1);
                var podCol = rackBarcode.Substring(10);

                item.Pod = podNumber;
                item.PodSide = podSide;
                item.Row = Convert.ToInt32(podRow, CultureInfo.InvariantCulture);
                item.Col = Convert.ToInt32(podCol, CultureInfo.InvariantCulture);
            }
        }

        // Counts items per row and side. Anonymous types compare by value, so the key built again
        // in the next loop finds the same entry. For example, two items on side A row 3 give a
        // count of 2, so neither is marked as the only item.
        var rowPodCounts = items.GroupBy(item => new { item.Row, item.PodSide })
            .ToDictionary(
                g => new { g.Key.Row, g.Key.PodSide },
                g => g.Count());

        foreach (var item in items)
        {
            var key = new { item.Row, item.PodSide };
            item.IsOnlyItemInRow = rowPodCounts[key] == 1;
        }

        return items;
    }
    
    /// <summary>
    /// A 2xx reply means the WMS is reachable; ServerConnected then comes from the body's connected
    /// flag and is false when the body is null or lacks it. A null server setting or an HTTP
    /// failure gives all three flags false, so HttpAttempted is false even when a request went out
    /// and got an error status.
    /// </summary>
    public async Task<WmsConnectionStatus> FetchConnectionStatus()
    {
        try
        {
            var response =
                await _client.GetAsync(new Uri(
                        $"http://{SelectedServer.Domain}:{SelectedServer.WmsPort}/status/isConnectedBotServer"))
                    .ConfigureAwait(false);
            
            // A non-2xx status throws HttpRequestException and is reported as unreachable by the
            // catch below.
            response.EnsureSuccessStatusCode();

            var responseString = await response.Content.ReadAsStringAsync().ConfigureAwait(false);
            
            // Parse the JSON response
            var apiResponse = JsonSerializer.Deserialize<ConnectionStatusApiResponse>(responseString);
            
            // Check if the connection is established
            bool isConnected = apiResponse?.IsConnected == true;

            // WMS status: response was 200 OK so wms is reachable
            return new WmsConnectionStatus(HttpAttempted: true, ServerConnected: isConnected, WmsReachable: true);

        }
        catch (NullReferenceException ex)
        {
            _logger.Error("Error Loading Server please check config file",
                ex.StackTrace);
            return new WmsConnectionStatus(HttpAttempted: false, ServerConnected: false, WmsReachable: false);
        }
        catch (HttpRequestException ex)
        {
            _logger.Error("Data handler failed to fetch connection status, " + ex.Message);
            return new WmsConnectionStatus(HttpAttempted: false, ServerConnected: false, WmsReachable: false);
        }

    }
    
    /// <summary>
    /// The status code is not checked, so an error body is parsed as well; a reply without a data
    /// array gives an empty path.
    /// </summary>
    public async Task<BotPathNode[]> FetchBotPath(int botId)
    {
        try { 
            var response =
                await _client.GetAsync(new Uri(
                        $"http://{SelectedServer.Domain}:{SelectedServer.BotPort}/map/botpath?botid={botId}"))
                    .ConfigureAwait(false);

            // ConfigureAwait(true) resumes on the captured context, unlike the other awaits in
            // this class.
            var responseString = await response.Content.ReadAsStringAsync().ConfigureAwait(true);

            // Parse the JSON response
            var apiResponse = JsonSerializer.Deserialize<BotPathApiResponse>(responseString);

            var botPath = apiResponse?.BotPath;
            return botPath ?? [];
        }
        catch (NullReferenceException ex)
        {
            _logger.Error("Error Loading Server please check config file",
                ex.StackTrace);
            return [];
        }
        catch (HttpRequestException ex)
        {
            _logger.Error("Data handler failed to fetch bot path, " + ex.Message);
            return [];
        }
    }

    // Generic method that takes in a JSON class and REST endpoint to call
    private async Task<T[]> FetchDataAsync<T>(string endpoint)
    {
        try
        {
            var response = await _client.GetAsync(new Uri($"http://{SelectedServer.Domain}:{SelectedServer.BotPort}/{endpoint}")).ConfigureAwait(false);
            response.EnsureSuccessStatusCode();

            // A JSON body of null also becomes an empty array.
            return JsonSerializer.Deserialize<T[]>(
                       await response.Content.ReadAsStringAsync().ConfigureAwait(false)) ?? [];
        }
        catch (HttpRequestException ex)
        {
            _logger.Error("Http Request Exception while fetching " + endpoint + ": " + ex.StackTrace);
        }
        catch (JsonException ex)
        {
            _logger.Error("JSON Parsing Error while fetching " + endpoint + ": " + ex.StackTrace);
        }

        return [];
    }
    
    /// <summary>
    /// Defaults cover local midnight today up to now. bucket is passed through unchanged. Filters
    /// are added only when non-empty and are comma-joined: error codes 5 and 7 give
    /// &amp;errorCode=5,7, and bot ids go into the robotId parameter. Any exception returns an
    /// empty collection.
    /// </summary>
    public async Task<Collection<BotErrorHeatmapNode>> FetchBotErrorHeatmapAsync(
        DateTime? startTime = null,
        DateTime? endTime = null,
        int bucket = 3000,
        IEnumerable<int>? errorCodes = null,
        IEnumerable<int>? botIds = null)
    {
        startTime ??= DateTime.Today;
        endTime ??= DateTime.Now;

        try
        {
            // The invariant culture keeps the colons whatever the current culture's time separator.
            // Escaping turns the space into %20, e.g. 2024-01-05%2000%3A00%3A00.
            var startTimeStr = Uri.EscapeDataString(startTime.Value.ToString("yyyy-MM-dd HH:mm:ss", CultureInfo.InvariantCulture));
            var endTimeStr   = Uri.EscapeDataString(endTime.Value.ToString("yyyy-MM-dd HH:mm:ss", CultureInfo.InvariantCulture));
            var url =
                $"http://{SelectedServer.Domain}:{SelectedServer.BotPort}/botErrors/heatmap" +
                $"?startTime={startTimeStr}&endTime={endTimeStr}&bucket={bucket}";
            
            // Add errorCode filter if provided
            var errorCodeList = errorCodes?.ToList();
            if (errorCodeList?.Count > 0)
                url += $"&errorCode={string.Join(",", errorCodeList)}";
            
            // Add botId filter if provided
            var botIdList = botIds?.ToList();
            if (botIdList?.Count > 0)
                url += $"&robotId={string.Join(",", botIdList)}";

            var response = await _client.GetAsync(new Uri(url)).ConfigureAwait(false);
            response.EnsureSuccessStatusCode();

            string content = await response.Content.ReadAsStringAsync().ConfigureAwait(false);
            var options = new JsonSerializerOptions { PropertyNameCaseInsensitive = true };

            // Case-insensitive matching maps the response's data field; a missing field or a null
            // body gives an empty collection.
            return JsonSerializer.Deserialize<BotErrorHeatmapResponse>(content, options)?.Data
                   ?? [];
        }
        catch (Exception ex)
        {
            _logger.Error("Failed to fetch bot error heatmap: " + ex.Message);
        }

        return [];
    }
    
}

/// <summary>
/// Serialized with default options, so the WMS receives MessageType, MessageId and Data in
/// PascalCase, and a null Data is written as null rather than left out.
/// </summary>
internal class RequestData
{
    public required string MessageType { get; set; }
    public required string MessageId { get; set; }
    public Data? Data { get; set; }
}

/// <summary>
/// Payload of the inventory-by-rack request, carrying the rack id under RackId.
/// </summary>
internal class Data
{
    public int RackId { get; set; }
}

/// <summary>
/// Body of /status/isConnectedBotServer; connectedTime maps to ConnectionTime. A missing connected
/// field leaves IsConnected false.
/// </summary>
internal class ConnectionStatusApiResponse
{
    [JsonPropertyName("botServerName")]
    public string? BotServerName { get; set; }

    [JsonPropertyName("botServerUrl")]
    public string? BotServerUrl { get; set; }

    [JsonPropertyName("connectedTime")]
    public string? ConnectionTime { get; set; }

    [JsonPropertyName("connected")]
    public bool IsConnected { get; set; }
}

/// <summary>
/// Body of /map/botpath; the node array arrives under data and maps to BotPath, which FetchBotPath
/// replaces with an empty array when it is null.
/// </summary>
internal class BotPathApiResponse
{
    [JsonPropertyName("msg")]
    public string? Msg { get; set; }

    [JsonPropertyName("status")]
    public string? Status { get; set; }

    [JsonPropertyName("data")]
    public BotPathNode[]? BotPath { get; set; }
}
