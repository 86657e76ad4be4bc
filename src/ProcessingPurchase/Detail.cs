/*
 * Plain XML-serializable holder for one purchase line, with no logic: each property only wraps its
 * private field, so no value is checked. Because no property carries XmlAttribute, XmlSerializer
 * writes each one as a child element under the Detail root.
 */
using System.Xml.Serialization;

namespace Lanlanix.BrivoTia.ProcessingPurchase
{
    [XmlRoot(ElementName = "Detail", IsNullable = false)]
    public class Detail
    {
        #region Attributes

        /// <summary>
        /// NumLinea and Cantidad are plain ints with no range enforced, so zero or negative values
        /// pass through.
        /// </summary>
        private int _numLinea;
        private string _sucDespacho;
        private string _articulo;
        private int _cantidad;
        /// <summary>
        /// DescCorp, PorcentajeImpuesto and Precio are doubles, not decimals, so they carry binary
        /// rounding; for example, 0.1 + 0.2 is not exactly 0.3.
        /// </summary>
        private double _descCorp;
        private double _porcentajeImpuesto;
        private string _exento;
        private double _precio;

        #endregion Attributes

        public int NumLinea
        {
            get { return this._numLinea; }
            set { this._numLinea = value; }
        }

        public string SucDespacho
        {
            get { return this._sucDespacho; }
            set { this._sucDespacho = value; }
        }

        public string Articulo
        {
            get { return this._articulo; }
            set { this._articulo = value; }
        }

        public int Cantidad
        {
            get { return this._cantidad; }
            set { this._cantidad = value; }
        }

        public double DescCorp
        {
            get { return this._descCorp; }
            set { this._descCorp = value; }
        }

        public double PorcentajeImpuesto
        {
            get { return this._porcentajeImpuesto; }
            set { this._porcentajeImpuesto = value; }
        }

        public string Exento
        {
            get { return this._exento; }
            set { this._exento = value; }
        }

        public double Precio
        {
            get { return this._precio; }
            set { this._precio = value; }
        }
    }
}
