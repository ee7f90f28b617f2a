using System;
using System.Globalization;
using Avalonia.Data.Converters;
using Avalonia.Media;

namespace PRIVINEX.Converters;

/// <summary>
/// The mode the confirmation turns on: Maintenance while in production, else Production. The
/// parameter "color" gives its colour, "text" its word.
/// </summary>
public class MaintenanceWarningTextConverter : IValueConverter
{
    public object? Convert(object? value, Type targetType, object? parameter, CultureInfo culture)
    {
        bool isProduction = value is true;
        return parameter?.ToString() == "color"
            ? isProduction ? Brushes.OrangeRed : Brushes.Green
            : isProduction ? "Maintenance" : "Production";
    }

    public object? ConvertBack(object? value, Type targetType, object? parameter, CultureInfo culture) =>
        throw new NotSupportedException();
}

/// <summary>An item alone in its row spans both columns.</summary>
public class BooleanToSpanConverter : IValueConverter
{
    public object? Convert(object? value, Type targetType, object? parameter, CultureInfo culture) =>
        value is true ? 2 : 1;

    public object? ConvertBack(object? value, Type targetType, object? parameter, CultureInfo culture) =>
        throw new NotSupportedException();
}

/// <summary>Each pod row its own background colour, so rows read apart.</summary>
public class InventoryRowToColorConverter : IValueConverter
{
    private static readonly IBrush[] _rowBrushes =
    [
        Brushes.LightSteelBlue, Brushes.LightGreen, Brushes.Khaki, Brushes.LightSalmon, Brushes.Plum
    ];

    public object? Convert(object? value, Type targetType, object? parameter, CultureInfo culture) =>
        value is int row && row > 0 ? _rowBrushes[(row - 1) % _rowBrushes.Length] : Brushes.Transparent;

    public object? ConvertBack(object? value, Type targetType, object? parameter, CultureInfo culture) =>
        throw new NotSupportedException();
}
