using System;
using System.Collections.Concurrent;
using System.IO;
using System.Net.Http;
using System.Threading.Tasks;
using Avalonia.Media.Imaging;
using Serilog;

namespace PRIVINEX.Data;

/// <summary>Item images from the URLs the WMS names, fetched once each and cached.</summary>
public class InventoryImageStore
{
    public static InventoryImageStore Instance { get; } = new();

    private static readonly HttpClient _client = new() { Timeout = TimeSpan.FromSeconds(10) };
    private readonly ConcurrentDictionary<string, Task<Bitmap?>> _cache = new();

    /// <summary>An empty URL, or one that fails to load, gives null.</summary>
    public Task<Bitmap?> GetImageAsync(string url) =>
        string.IsNullOrEmpty(url) ? Task.FromResult<Bitmap?>(null) : _cache.GetOrAdd(url, Load);

    private static async Task<Bitmap?> Load(string url)
    {
        try
        {
            var bytes = await _client.GetByteArrayAsync(url).ConfigureAwait(false);
            return new Bitmap(new MemoryStream(bytes));
        }
        catch (Exception ex)
        {
            Log.Warning("Inventory image {Url} failed: {Message}", url, ex.Message);
            return null;
        }
    }
}
