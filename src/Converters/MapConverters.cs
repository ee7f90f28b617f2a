using System;
using System.Collections.Generic;
using System.Globalization;
using Avalonia.Data.Converters;
using Avalonia.Media;
using Avalonia.Media.Imaging;
using PRIVINEX.Data;
using PRIVINEX.Entity;
using PRIVINEX.Models;

namespace PRIVINEX.Converters;

/// <summary>A length in cells to the layer's size in pixels, with its 30-pixel padding each side.</summary>
public class CellToScreenConverter : IValueConverter
{
    public const int Padding = 30;

    public object? Convert(object? value, Type targetType, object? parameter, CultureInfo culture) =>
        System.Convert.ToDouble(value ?? 0, CultureInfo.InvariantCulture) * MapModel.TileSize + 2 * Padding;

    public object? ConvertBack(object? value, Type targetType, object? parameter, CultureInfo culture) =>
        throw new NotSupportedException();
}

/// <summary>A tile's drawing layer as its ZIndex.</summary>
public class ZIndexConverter : IValueConverter
{
    public object? Convert(object? value, Type targetType, object? parameter, CultureInfo culture) =>
        value is Tile tile ? tile.Layer : 0;

    public object? ConvertBack(object? value, Type targetType, object? parameter, CultureInfo culture) =>
        throw new NotSupportedException();
}

/// <summary>The image of a grid type; empty cells (type 0) show only at the Edit level.</summary>
public class TileConverter : IMultiValueConverter
{
    private static List<Bitmap?>? _images;

    public static Bitmap? ImageFor(int gridType, AccessLevel accessLevel)
    {
        if (gridType == 0 && accessLevel != AccessLevel.Edit) return null;
        _images ??= ImageHelper.LoadGridImages();
        return StoreImages.Pick(_images, GridImageStore.Types, gridType);
    }

    public object? Convert(IList<object?> values, Type targetType, object? parameter, CultureInfo culture) =>
        values[0] is int gridType
            ? ImageFor(gridType, values[1] is AccessLevel level ? level : AccessLevel.Default)
            : null;
}

/// <summary>The pod image: triggered by a search, the Edit level's, or plain.</summary>
public class PodTileConverter : IMultiValueConverter
{
    private static List<Bitmap?>? _images;

    public static int ImageKey(AccessLevel accessLevel, bool isTriggered) =>
        isTriggered ? 1 : accessLevel == AccessLevel.Edit ? 2 : 0;

    public object? Convert(IList<object?> values, Type targetType, object? parameter, CultureInfo culture)
    {
        _images ??= ImageHelper.LoadPodImages();
        var level = values[0] is AccessLevel accessLevel ? accessLevel : AccessLevel.Default;
        return StoreImages.Pick(_images, PodImageStore.Types, ImageKey(level, values[1] is true));
    }
}

/// <summary>True from the level the parameter names ("admin" or "edit") up: Default, Admin, Edit.</summary>
public class AccessLevelVisibilityConverter : IValueConverter
{
    public object? Convert(object? value, Type targetType, object? parameter, CultureInfo culture) =>
        value is AccessLevel level
        && Enum.TryParse<AccessLevel>(parameter?.ToString(), true, out var needed)
        && level >= needed;

    public object? ConvertBack(object? value, Type targetType, object? parameter, CultureInfo culture) =>
        throw new NotSupportedException();
}

/// <summary>
/// True when the tile's rotation is the direction the parameter names: the same comparison of a
/// number with the parameter as the error code's.
/// </summary>
public class DirectionVisibilityConverter : ErrorCodeToBooleanConverter
{
}

/// <summary>A share from 0 to 1 as a colour from blue (cold) through green to red (hot).</summary>
public class HeatmapColorConverter : IValueConverter
{
    public static Color ColorFor(double share)
    {
        share = Math.Clamp(share, 0, 1);
        return share < 0.5
            ? Color.FromRgb(0, (byte)(510 * share), (byte)(255 * (1 - 2 * share)))
            : Color.FromRgb((byte)(510 * (share - 0.5)), (byte)(255 * (2 - 2 * share)), 0);
    }

    public object? Convert(object? value, Type targetType, object? parameter, CultureInfo culture) =>
        new SolidColorBrush(ColorFor(System.Convert.ToDouble(value ?? 0, CultureInfo.InvariantCulture)));

    public object? ConvertBack(object? value, Type targetType, object? parameter, CultureInfo culture) =>
        throw new NotSupportedException();
}

/// <summary>A cell's error count against the largest count, as a share from 0 to 1.</summary>
internal static class ErrorShare
{
    public static double Of(IList<object?> values) =>
        values[0] is int count && values[1] is int max && max > 0 ? (double)count / max : 0;
}

/// <summary>The circle's diameter: 8 pixels at no errors up to 24 at the largest count.</summary>
public class BotErrorHeatmapSizeConverter : IMultiValueConverter
{
    public object? Convert(IList<object?> values, Type targetType, object? parameter, CultureInfo culture) =>
        8 + 16 * ErrorShare.Of(values);
}

/// <summary>The circle's colour by its share of the largest count.</summary>
public class BotErrorHeatmapColorConverter : IMultiValueConverter
{
    public object? Convert(IList<object?> values, Type targetType, object? parameter, CultureInfo culture) =>
        new SolidColorBrush(HeatmapColorConverter.ColorFor(ErrorShare.Of(values)), 0.8);
}
