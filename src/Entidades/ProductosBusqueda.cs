/*
 * Holds one product row from a search as an object a view can bind to. Each settable property
 * stores its backing field and then raises PropertyChanged with its own name, so a bound view
 * refreshes just that value. Two read-only properties build display text from other members plus
 * Var.moneda each time they are read. No member checks or converts its input.
 */
using System;
using System.ComponentModel;
using System.Runtime.CompilerServices;

namespace SYNORIO.Entidades
{
    /// <summary>
    /// Views subscribe through PropertyChanged; with no subscriber, the setters only store values.
    /// </summary>
    public class ProductosBusqueda : INotifyPropertyChanged
    {
        /// <summary>
        /// Until a setter runs, the string fields are null and the numeric fields are zero, so a
        /// fresh instance shows empty text and zeros.
        /// </summary>
        private string _idproducto;
        private string _idinventario;
        private string _codigo;
        private string _codigobarra;
        private string _categoria;
        private string _producto;
        private string _productoformateado;
        private string _marca;
        private string _preciopre;
        private string _referencias;

        private int _stock;
        private int _stock1;
        private int _stock2;
        private int _estado;
        private int _stockMinimo;
        private double _peso;
        private int _total;
        private int _exento;

        private int _proveedorId;

        private double _compra;

        /// <summary>
        /// If never set, this stays at DateTime.MinValue, which a view shows as that date and not
        /// as blank.
        /// </summary>
        private DateTime _vencimiento;


        public int Exento
        {
            get => _exento;
            // The event is raised on every assignment, even when the new value equals the old one,
            // so repeated loads of the same data still refresh the view.
            set
            {
                _exento = value;
                OnPropertyChanged(nameof(Exento));
            }
        }
        public int ProveedorId
        {
            get => _proveedorId;
            set { _proveedorId = value; OnPropertyChanged(nameof(ProveedorId)); }
        }

        public string Idproducto
        {
            get => _idproducto;
            set { _idproducto = value; OnPropertyChanged(nameof(Idproducto)); }
        }
        public string Idinventario
        {
            get => _idinventario;
            set { _idinventario = value; OnPropertyChanged(nameof(Idinventario)); }
        }
        public string Codigo
        {
            get => _codigo;
            set { _codigo = value; OnPropertyChanged(nameof(Codigo)); }
        }
        public string Codigobarra
        {
            get => _codigobarra;
            set { _codigobarra = value; OnPropertyChanged(nameof(Codigobarra)); }
        }
        public string Categoria
        {
            get => _categoria;
            set { _categoria = value; OnPropertyChanged(nameof(Categoria)); }
        }
        public string Producto
        {
            get => _producto;
            set { _producto = value; OnPropertyChanged(nameof(Producto)); }
        }
        public string ProductoFormateado
        {
            get => _productoformateado;
            set { _productoformateado = value; OnPropertyChanged(nameof(ProductoFormateado)); }
        }
        public string Marca
        {
            get => _marca;
            set { _marca = value; OnPropertyChanged(nameof(Marca)); }
        }
        public string Preciopre
        {
            get => _preciopre;
            set { _preciopre = value; OnPropertyChanged(nameof(Preciopre)); }
        }
        /// <summary>
        /// This has no backing field and is rebuilt on each get. Setting Compra raises only
        /// "Compra", so a view bound here shows a new amount only when it reads this property
        /// again. Under an en-US culture, a Compra of 1234.5 gives the prefix, a space and
        /// 1,234.50.
        /// </summary>
        public string CompraFormateada => $"{Var.moneda} {Compra:N2}";
        /// <summary>
        /// Like CompraFormateada, this is rebuilt on each read and raises no change event of its
        /// own.
        /// </summary>
        public string PrecioFormateado => $"{Var.moneda} {Preciopre:N2}";
        public string Referencias
        {
            get => _referencias;
            set { _referencias = value; OnPropertyChanged(nameof(Referencias)); }
        }
        public int Stock
        {
            get => _stock;
            set { _stock = value; OnPropertyChanged(nameof(Stock)); }
        }
        public int Stock1
        {
            get => _stock1;
            set { _stock1 = value; OnPropertyChanged(nameof(Stock1)); }
        }
        public int Stock2
        {
            get => _stock2;
            set { _stock2 = value; OnPropertyChanged(nameof(Stock2)); }
        }

        public int Estado
        {
            get => _estado;
            set { _estado = value; OnPropertyChanged(nameof(Estado)); }
        }
        public int StockMinimo
        {
            get => _stockMinimo;
            set { _stockMinimo = value; OnPropertyChanged(nameof(StockMinimo)); }
        }
        public int Total
        {
            get => _total;
            set { _total = value; OnPropertyChanged(nameof(Total)); }
        }
        public double Peso
        {
            get => _peso;
            set { _peso = value; OnPropertyChanged(nameof(Peso)); }
        }
        public double Compra
        {
            get => _compra;
            set { _compra = value; OnPropertyChanged(nameof(Compra)); }
        }


        public DateTime Vencimiento
        {
            get => _vencimiento;
            set
            {
                _vencimiento = value;
                OnPropertyChanged(nameof(Vencimiento));
            }
        }

        public event PropertyChangedEventHandler PropertyChanged;
        /// <summary>
        /// The ?. operator reads the handler once, so a subscriber that detaches between the null
        /// check and the call does not cause a null invocation.
        /// </summary>
        protected void OnPropertyChanged(string propertyName)
        {
             PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
