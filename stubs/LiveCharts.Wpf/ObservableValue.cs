// Stand-in for LiveCharts.Defaults.ObservableValue as SYNORIO's Tablero/Dashboard uses it: one number.
namespace LiveCharts.Defaults
{
    public class ObservableValue
    {
        public ObservableValue(double value)
        {
            Value = value;
        }

        public double Value { get; set; }
    }
}
