// Stand-in for LiveCharts' series and axis types as SYNORIO's Tablero/Dashboard uses them: each
// holds its title, values and labels; the chart that owns it draws it.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Windows;
using LiveCharts.Defaults;

namespace LiveCharts.Wpf.Charts.Base
{
    public abstract class Series : FrameworkElement
    {
        public string Title { get; set; }

        /// <summary>A ChartValues of numbers or of ObservableValue.</summary>
        public IEnumerable Values { get; set; }

        /// <summary>Writes each value beside the point, column or slice that shows it.</summary>
        public bool DataLabels { get; set; }

        /// <summary>A copy of the values as numbers, taken on the UI thread by the chart's Update.</summary>
        internal double[] Copiar()
        {
            List<double> lista = new List<double>();
            if (Values != null)
            {
                foreach (object v in Values)
                {
                    ObservableValue o = v as ObservableValue;
                    lista.Add(o != null ? o.Value : Convert.ToDouble(v));
                }
            }
            return lista.ToArray();
        }
    }
}

namespace LiveCharts.Wpf
{
    using LiveCharts.Wpf.Charts.Base;

    /// <summary>Points joined by a line, one per X label.</summary>
    public class LineSeries : Series
    {
    }

    /// <summary>One column per X label.</summary>
    public class ColumnSeries : Series
    {
    }

    /// <summary>One slice of a pie chart, sized by the sum of its values.</summary>
    public class PieSeries : Series
    {
    }

    public class Axis : FrameworkElement
    {
        public string Title { get; set; }

        /// <summary>The label under each position, matched by index with the series values.</summary>
        public IList<string> Labels { get; set; }
    }
}
