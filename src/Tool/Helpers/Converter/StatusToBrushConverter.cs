/*
 * A one-way binding converter that picks a background colour name from an item's Status. It reads
 * Settings.json on every conversion, so a change to StatusColored shows on the next refresh.
 */
using System;
using System.Globalization;
using System.Windows.Data;
using System.IO;
using Newtonsoft.Json;

namespace WakeOnLan.Tool.Helpers.Converter
{
    internal class StatusToBrushConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            dynamic settings = JsonConvert.DeserializeObject<dynamic>(File.ReadAllText("Settings.json"));

            if (!(bool)settings.General.StatusColored)
                return "Transparent";

            // A null item passes null to the comparison, so it gets LightCoral like any status
            // other than "Online".
            if (((dynamic)value)?.Status as string == "Online")
            {
                return "LightGreen";
            }
            return "LightCoral";
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return null;
        }
    }
}
