using System;
using System.Collections.Generic;
using System.Globalization;
using Avalonia.Data.Converters;
using Avalonia.Media;
using Avalonia.Media.Imaging;
using PRIVINEX.Data;
using PRIVINEX.Entity;
using PRIVINEX.Themes;

namespace PRIVINEX.Converters;

/// <summary>The flag colour of HelpView's Bot Flag Key, from the bot, its selection and the theme.</summary>
public class FlagColorConverter : IMultiValueConverter
{
    public static Color ColorFor(BotData? bot, bool isSelected, ThemeKey theme)
    {
        Color color;
        if (isSelected) color = Color.Parse("#FFD2691E");
        else if (bot == null) color = Colors.White;
        else if (bot.IsCharging) color = Color.Parse("#FF0000FF");
        else if (bot.TaskId > 0 && bot.IsLifterUp > 0) color = Color.Parse("#FF8B0000");
        else if (bot.TaskId > 0) color = Color.Parse("#FFFFD700");
        else if (bot.IsLifterUp > 0) color = Color.Parse("#FFEE82EE");
        else color = Colors.White;

        // The dark theme dims every flag, the white idle one to a dark grey.
        if (theme != ThemeKey.Dark) return color;
        return color == Colors.White
            ? Color.Parse("#FF303030")
            : Color.FromRgb((byte)(color.R * 0.7), (byte)(color.G * 0.7), (byte)(color.B * 0.7));
    }

    public static Color ColorFor(IList<object?> values) =>
        ColorFor(values[0] as BotData, values[1] is true, values[2] is ThemeKey theme ? theme : ThemeKey.Light);

    public object? Convert(IList<object?> values, Type targetType, object? parameter, CultureInfo culture) =>
        new SolidColorBrush(ColorFor(values));
}

/// <summary>Black text on a light flag, white on a dark one.</summary>
public class FlagTextColorConverter : IMultiValueConverter
{
    public object? Convert(IList<object?> values, Type targetType, object? parameter, CultureInfo culture)
    {
        var flag = FlagColorConverter.ColorFor(values);
        double luminance = 0.299 * flag.R + 0.587 * flag.G + 0.114 * flag.B;
        return luminance > 140 ? Brushes.Black : Brushes.White;
    }
}

/// <summary>The bot image for its state: selected, erred, charging, lifter up or idle.</summary>
public class BotTileConverter : IMultiValueConverter
{
    private static List<Bitmap?>? _images;

    public static int ImageKey(BotData? bot, bool isSelected) =>
        isSelected ? 4
        : bot == null ? 0
        : bot.ErrorCode > 0 ? 3
        : bot.IsCharging ? 2
        : bot.IsLifterUp > 0 ? 1
        : 0;

    public object? Convert(IList<object?> values, Type targetType, object? parameter, CultureInfo culture)
    {
        _images ??= ImageHelper.LoadBotImages();
        return StoreImages.Pick(_images, BotImageStore.Types, ImageKey(values[0] as BotData, values[1] is true));
    }
}

/// <summary>Turns the bot image to its heading; right-hand drive counts the heading the other way.</summary>
public class DirectionConverter : IMultiValueConverter
{
    public object? Convert(IList<object?> values, Type targetType, object? parameter, CultureInfo culture)
    {
        double direction = values[0] is int d ? d : 0;
        return new RotateTransform(values[1] is true ? -direction : direction);
    }
}

/// <summary>True while the bot has an error, which runs the error animation.</summary>
public class BotErrorAnimationConverter : IValueConverter
{
    public object? Convert(object? value, Type targetType, object? parameter, CultureInfo culture) =>
        value is int errorCode && errorCode > 0;

    public object? ConvertBack(object? value, Type targetType, object? parameter, CultureInfo culture) =>
        throw new NotSupportedException();
}

/// <summary>True when the error code equals the parameter.</summary>
public class ErrorCodeToBooleanConverter : IValueConverter
{
    public object? Convert(object? value, Type targetType, object? parameter, CultureInfo culture) =>
        value is int errorCode && int.TryParse(parameter?.ToString(), out var code) && errorCode == code;

    public object? ConvertBack(object? value, Type targetType, object? parameter, CultureInfo culture) =>
        throw new NotSupportedException();
}

/// <summary>The battery image of HelpView's key for a level in percent.</summary>
public class BotBatteryImageConverter : IValueConverter
{
    private static readonly Dictionary<int, Bitmap> _images = new();

    public static int ImageIndex(int battery) =>
        battery <= 10 ? 0 : battery <= 25 ? 1 : battery <= 50 ? 2 : battery <= 70 ? 3 : battery <= 90 ? 4 : 5;

    public object? Convert(object? value, Type targetType, object? parameter, CultureInfo culture)
    {
        if (value is not int battery) return null;
        int index = ImageIndex(battery);
        if (!_images.TryGetValue(index, out var image))
            _images[index] = image = ImageHelper.LoadImage($"avares://DalviRix/Assets/battery{index}.png")!;
        return image;
    }

    public object? ConvertBack(object? value, Type targetType, object? parameter, CultureInfo culture) =>
        throw new NotSupportedException();
}

/// <summary>The sidebar row's state colour: erred, charging, active or idle.</summary>
public class BotSidebarColorConverter : IValueConverter
{
    public object? Convert(object? value, Type targetType, object? parameter, CultureInfo culture) =>
        value is not BotData bot ? Brushes.Transparent
        : bot.ErrorCode > 0 ? Brushes.Red
        : bot.IsCharging ? Brushes.Blue
        : bot.TaskId > 0 || bot.IsLifterUp > 0 ? Brushes.Gold
        : Brushes.LightGray;

    public object? ConvertBack(object? value, Type targetType, object? parameter, CultureInfo culture) =>
        throw new NotSupportedException();
}

/// <summary>
/// True for the row of the selected bot: values are the row's robot id, the selected tile's robot
/// id and whether that tile is selected.
/// </summary>
public class BotSidebarSelectionConverter : IMultiValueConverter
{
    public object? Convert(IList<object?> values, Type targetType, object? parameter, CultureInfo culture) =>
        values[0] is int id && values[1] is int selectedId && values[2] is true && id == selectedId;
}
