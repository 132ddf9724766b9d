// Stand-in for LiveCharts' ChartValues<T>, SeriesCollection and LegendLocation, as SYNORIO's
// Tablero/Dashboard uses them. ChartValues raises no change events: Dashboard refills bound values
// on a worker thread, and a chart reads them only when its Update is called.
using System.Collections.ObjectModel;
using LiveCharts.Wpf.Charts.Base;

namespace LiveCharts
{
    /// <summary>The values of one series, in order.</summary>
    public class ChartValues<T> : Collection<T>
    {
    }

    /// <summary>The series a chart draws.</summary>
    public class SeriesCollection : Collection<Series>
    {
    }

    /// <summary>Where a chart puts its legend; None draws no legend.</summary>
    public enum LegendLocation
    {
        None,
        Bottom
    }
}
