// Stand-in for LiveCharts' chart controls (CartesianChart, PieChart and their common base) as
// SYNORIO's Tablero/Dashboard uses them. A chart holds its series and axes; Update copies their
// values on the UI thread and redraws plainly from that copy, so values refilled on a worker
// thread are never read while drawing.
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Globalization;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace LiveCharts.Wpf.Charts.Base
{
    public abstract class Chart : Control
    {
        private static readonly Brush[] colores = new[]
        {
            Color.FromRgb(0x21, 0x96, 0xF3), Color.FromRgb(0xF4, 0x43, 0x36), Color.FromRgb(0xFF, 0xC1, 0x07),
            Color.FromRgb(0x60, 0x7D, 0x8B), Color.FromRgb(0x00, 0xBC, 0xD4), Color.FromRgb(0x4C, 0xAF, 0x50),
            Color.FromRgb(0xFF, 0x57, 0x22), Color.FromRgb(0x9C, 0x27, 0xB0)
        }.Select(c => (Brush)new SolidColorBrush(c).GetAsFrozen()).ToArray();

        /// <summary>The series and their values as the last Update found them.</summary>
        protected List<KeyValuePair<Series, double[]>> trazos = new List<KeyValuePair<Series, double[]>>();

        protected Chart()
        {
            Series = new SeriesCollection();
        }

        public SeriesCollection Series { get; set; }

        public LegendLocation LegendLocation { get; set; }

        /// <summary>Takes the current series values and redraws; both flags are accepted as
        /// LiveCharts takes them, and every call redraws in full.</summary>
        public void Update(bool restartView = false, bool force = false)
        {
            // The values are copied only here, so this chart shows changed series values only
            // after Update is called, unlike LiveCharts, which redraws on its own when the values
            // in an observable ChartValues collection change.
            trazos = Series.Select(s => new KeyValuePair<Series, double[]>(s, s.Copiar())).ToList();
            Tomar();
            InvalidateVisual();
        }

        /// <summary>Copies whatever else the chart draws (its axes) along with the values.</summary>
        protected virtual void Tomar()
        {
        }

        protected static Brush Pincel(int indice)
        {
            return colores[indice % colores.Length];
        }

        protected FormattedText Texto(string texto, double tamano, double ancho)
        {
            FormattedText f = new FormattedText(texto ?? "", CultureInfo.CurrentCulture, FlowDirection.LeftToRight,
                new Typeface(FontFamily, FontStyle, FontWeight, FontStretch), tamano, Foreground,
                VisualTreeHelper.GetDpi(this).PixelsPerDip);
            f.MaxTextWidth = Math.Max(ancho, 1);
            f.MaxLineCount = 1;
            f.Trimming = TextTrimming.CharacterEllipsis;
            return f;
        }

        /// <summary>The series titles in a row (wrapping) along the bottom; returns the height used.</summary>
        protected double Leyenda(DrawingContext dc, Size tamano)
        {
            if (LegendLocation != LegendLocation.Bottom || trazos.Count == 0)
            {
                return 0;
            }
            List<List<KeyValuePair<int, FormattedText>>> filas = new List<List<KeyValuePair<int, FormattedText>>> { new List<KeyValuePair<int, FormattedText>>() };
            double x = 0;
            for (int i = 0; i < trazos.Count; i++)
            {
                FormattedText t = Texto(trazos[i].Key.Title, FontSize, tamano.Width - 16);
                double ancho = 16 + t.Width + 12;
                if (x > 0 && x + ancho > tamano.Width)
                {
                    filas.Add(new List<KeyValuePair<int, FormattedText>>());
                    x = 0;
                }
                filas[filas.Count - 1].Add(new KeyValuePair<int, FormattedText>(i, t));
                x += ancho;
            }
            double alto = FontSize + 6;
            double y = tamano.Height - filas.Count * alto;
            foreach (List<KeyValuePair<int, FormattedText>> fila in filas)
            {
                x = 0;
                foreach (KeyValuePair<int, FormattedText> e in fila)
                {
                    dc.DrawRectangle(Pincel(e.Key), null, new Rect(x, y + (alto - 10) / 2, 10, 10));
                    dc.DrawText(e.Value, new Point(x + 16, y + (alto - e.Value.Height) / 2));
                    x += 16 + e.Value.Width + 12;
                }
                y += alto;
            }
            return filas.Count * alto;
        }

        protected static string Numero(double v)
        {
            return v.ToString("#,0.##", CultureInfo.CurrentCulture);
        }
    }
}

namespace LiveCharts.Wpf
{
    using LiveCharts.Wpf.Charts.Base;

    /// <summary>Line and column series over X labels, with the value scale on the left.</summary>
    public class CartesianChart : Chart
    {
        private string tituloX;
        private string[] etiquetas = new string[0];

        public CartesianChart()
        {
            AxisX = new Collection<Axis>();
        }

        public Collection<Axis> AxisX { get; set; }

        protected override void Tomar()
        {
            Axis eje = AxisX.FirstOrDefault();
            tituloX = eje?.Title;
            etiquetas = eje?.Labels?.ToArray() ?? new string[0];
        }

        protected override void OnRender(DrawingContext dc)
        {
            base.OnRender(dc);
            Size tamano = RenderSize;
            double leyenda = Leyenda(dc, tamano);
            double letra = FontSize * 0.85;
            double izquierda = 50, arriba = 10, derecha = tamano.Width - 10;
            double abajo = tamano.Height - leyenda - 2 * (letra + 6);
            int n = Math.Max(etiquetas.Length, trazos.Count == 0 ? 0 : trazos.Max(t => t.Value.Length));
            if (n == 0 || derecha <= izquierda || abajo <= arriba)
            {
                return;
            }
            double maximo = Math.Max(0, trazos.SelectMany(t => t.Value).DefaultIfEmpty(0).Max());
            double minimo = Math.Min(0, trazos.SelectMany(t => t.Value).DefaultIfEmpty(0).Min());
            if (maximo == minimo)
            {
                maximo = minimo + 1;
            }
            Func<double, double> Y = v => abajo - (v - minimo) / (maximo - minimo) * (abajo - arriba);
            double paso = (derecha - izquierda) / n;
            Pen eje = new Pen(Foreground, 1);

            dc.DrawLine(eje, new Point(izquierda, arriba), new Point(izquierda, abajo));
            dc.DrawLine(eje, new Point(izquierda, Y(0)), new Point(derecha, Y(0)));
            foreach (double v in new[] { minimo, maximo })
            {
                FormattedText t = Texto(Numero(v), letra, izquierda - 4);
                dc.DrawText(t, new Point(izquierda - 4 - t.Width, Y(v) - t.Height / 2));
            }

            List<KeyValuePair<Series, double[]>> columnas = trazos.Where(t => t.Key is ColumnSeries).ToList();
            for (int s = 0; s < trazos.Count; s++)
            {
                Series serie = trazos[s].Key;
                double[] valores = trazos[s].Value;
                Pen linea = new Pen(Pincel(s), 2);
                int c = columnas.FindIndex(t => t.Key == serie);
                for (int i = 0; i < valores.Length; i++)
                {
                    double x = izquierda + paso * (i + 0.5);
                    Point punto = new Point(x, Y(valores[i]));
                    if (c >= 0)
                    {
                        double ancho = paso * 0.8 / columnas.Count;
                        double x0 = izquierda + paso * (i + 0.1) + ancho * c;
                        dc.DrawRectangle(Pincel(s), null, new Rect(new Point(x0, Y(0)), new Point(x0 + ancho, punto.Y)));
                        punto.X = x0 + ancho / 2;
                    }
                    else
                    {
                        if (i > 0)
                        {
                            dc.DrawLine(linea, new Point(x - paso, Y(valores[i - 1])), punto);
                        }
                        dc.DrawEllipse(Pincel(s), null, punto, 3, 3);
                    }
                    if (serie.DataLabels)
                    {
                        FormattedText t = Texto(Numero(valores[i]), letra, paso);
                        dc.DrawText(t, new Point(punto.X - t.Width / 2, punto.Y - t.Height - 2));
                    }
                }
            }

            for (int i = 0; i < etiquetas.Length && i < n; i++)
            {
                FormattedText t = Texto(etiquetas[i], letra, paso);
                dc.DrawText(t, new Point(izquierda + paso * (i + 0.5) - t.Width / 2, abajo + 3));
            }
            if (!string.IsNullOrEmpty(tituloX))
            {
                FormattedText t = Texto(tituloX, letra, derecha - izquierda);
                dc.DrawText(t, new Point((izquierda + derecha - t.Width) / 2, abajo + letra + 9));
            }
        }
    }

    /// <summary>One slice per series, sized by its share of the total.</summary>
    public class PieChart : Chart
    {
        protected override void OnRender(DrawingContext dc)
        {
            base.OnRender(dc);
            Size tamano = RenderSize;
            double leyenda = Leyenda(dc, tamano);
            double radio = Math.Min(tamano.Width, tamano.Height - leyenda) / 2 - 5;
            double total = trazos.Sum(t => t.Value.Sum());
            if (radio <= 0 || total <= 0)
            {
                return;
            }
            Point centro = new Point(tamano.Width / 2, (tamano.Height - leyenda) / 2);
            Func<double, double, Point> Punto = (angulo, r) => new Point(centro.X + r * Math.Cos(angulo), centro.Y + r * Math.Sin(angulo));
            double inicio = -Math.PI / 2;
            for (int s = 0; s < trazos.Count; s++)
            {
                double valor = trazos[s].Value.Sum();
                double barrido = valor / total * 2 * Math.PI;
                if (barrido >= 2 * Math.PI - 1e-6)
                {
                    dc.DrawEllipse(Pincel(s), null, centro, radio, radio);
                }
                else if (barrido > 0)
                {
                    StreamGeometry g = new StreamGeometry();
                    using (StreamGeometryContext c = g.Open())
                    {
                        c.BeginFigure(centro, true, true);
                        c.LineTo(Punto(inicio, radio), true, false);
                        c.ArcTo(Punto(inicio + barrido, radio), new Size(radio, radio), 0, barrido > Math.PI, SweepDirection.Clockwise, true, false);
                    }
                    g.Freeze();
                    dc.DrawGeometry(Pincel(s), null, g);
                }
                if (trazos[s].Key.DataLabels && barrido > 0)
                {
                    FormattedText t = Texto(Numero(valor), FontSize, radio);
                    Point p = Punto(inicio + barrido / 2, radio * 0.65);
                    dc.DrawText(t, new Point(p.X - t.Width / 2, p.Y - t.Height / 2));
                }
                inicio += barrido;
            }
        }
    }
}
