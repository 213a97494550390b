using System;
using System.Globalization;
using System.Windows.Data;

namespace Schleifchenturnier.Wpf;

/// <summary>
/// Wandelt einen booleschen Wert in den Text "Ja" oder "Nein" um.
/// </summary>
public sealed class BoolToYesNoConverter : IValueConverter
{
    public object Convert(
        object value,
        Type targetType,
        object parameter,
        CultureInfo culture)
    {
        // Anything that is not a true bool, including null, shows as "Nein".
        return value is bool booleanValue && booleanValue
            ? "Ja"
            : "Nein";
    }

    public object ConvertBack(
        object value,
        Type targetType,
        object parameter,
        CultureInfo culture)
    {
        // This converter is for display only.
        throw new NotSupportedException();
    }
}
