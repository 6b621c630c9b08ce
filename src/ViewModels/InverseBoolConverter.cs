/*
 * Negates booleans for WPF bindings and exposes one shared static instance.
 */
using System;
using System.Globalization;
using System.Windows.Data;

namespace InsightPy.ViewModels;

/// <summary>
/// Converter that negates a boolean value.
/// </summary>
public sealed class InverseBoolConverter : IValueConverter
{
    public static readonly InverseBoolConverter Instance = new();
    /// <summary>
    /// Any non-bool value, null included, converts to true. ConvertBack returns true only for a
    /// bool false.
    /// </summary>
    public object Convert(object value, Type targetType, object parameter, CultureInfo culture) => !(value is bool b) || !b;
    public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture) => value is bool b && !b;
}
