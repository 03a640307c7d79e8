// Stand-in for the updater library's icon converter (no registry serves it).
using System;
using System.Globalization;
using System.Windows.Data;
using System.Windows.Media;

namespace GarrolorUpdater.Models.Converters
{
    /// <summary>
    /// Turns WPF path-geometry data (AppPackage.Icon) into a brush that draws it; no data gives null.
    /// </summary>
    public class StringToDrawingBrushConverter : IValueConverter
    {
        public object Convert(object i_Value, Type i_TargetType, object i_Parameter, CultureInfo i_Culture) =>
            i_Value is string data && data.Length > 0
                ? new DrawingBrush(new GeometryDrawing(Brushes.Black, null, Geometry.Parse(data))) { Stretch = Stretch.Uniform }
                : null;

        public object ConvertBack(object i_Value, Type i_TargetType, object i_Parameter, CultureInfo i_Culture) => throw new NotSupportedException();
    }
}
