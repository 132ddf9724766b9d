namespace SYNORIO.Informes {
    
    
    /// <summary>
    /// ElementoFactura
    /// </summary>
    public partial class ElementoFactura : System.Windows.Controls.UserControl {
        
        public string id = "0";
        public string tproducto = "";
        public string tmarca = "";
        public string tcategoria = "";
        public string iddetalle = "0";
        public string compra = "";
        public string idpresentacion = "";
        public string cantidadunidad = "";
        public string sinstock = "";
        public string stock = "";
        public string idinventario = "";
        public string precioventa = "";
        public double precio = 0d;
        public double sub = 0d;
        public double descuento = 0d;
        public int cantidadt2 = 0;
        
        public ElementoFactura() {
            InitializeComponent();
        }
    }
}
