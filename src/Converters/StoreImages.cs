using System.Collections.Generic;
using System.Linq;
using Avalonia.Media.Imaging;

namespace PRIVINEX.Converters;

/// <summary>
/// ImageHelper loads a store's images in the order of its Types, so an image is found by the
/// position of its key there.
/// </summary>
internal static class StoreImages
{
    public static Bitmap? Pick(List<Bitmap?> images, Dictionary<int, string> types, int key)
    {
        int index = types.Keys.ToList().IndexOf(key);
        return index >= 0 && index < images.Count ? images[index] : null;
    }
}
