/*
 * Plain XML-serializable holder for one payment entry, with no logic. Each property wraps its
 * private field, and because none carries XmlAttribute, XmlSerializer writes them all as child
 * elements.
 */
using System.Xml.Serialization;

namespace Lanlanix.BrivoTia.ProcessingPurchase
{
    /// <summary>
    /// The root element name is Purchase, not WayToPay, so a standalone document of this type
    /// begins with a Purchase element.
    /// </summary>
    [XmlRoot(ElementName = "Purchase", IsNullable = false)]
    public class WayToPay
    {
        #region Attributes
        /// <summary>
        /// Vencimiento is kept as free text, so no date format is parsed or checked here.
        /// </summary>
        private string _vencimiento;
        /// <summary>
        /// Monto and PagaCon are doubles, and nothing here relates them to each other or to the
        /// other fields.
        /// </summary>
        private double _monto;
        private string _Referencia;
        private string _autorizacion;
        private string _numeroDocumento;
        private string _formaPago;
        private string _observacionFormaPago;
        private double _pagaCon;

        #endregion Attributes

        public string Vencimiento
        {
            get { return this._vencimiento; }
            set { this._vencimiento = value; }
        }

        public double Monto
        {
            get { return this._monto; }
            set { this._monto = value; }
        }

        public string Referencia
        {
            get { return this._Referencia; }
            set { this._Referencia = value; }
        }

        public string Autorizacion
        {
            get { return this._autorizacion; }
            set { this._autorizacion = value; }
        }

        public string NumeroDocumento
        {
            get { return this._numeroDocumento; }
            set { this._numeroDocumento = value; }
        }

        public string FormaPago
        {
            get { return this._formaPago; }
            set { this._formaPago = value; }
        }

        public string ObservacionFormaPago
        {
            get { return this._observacionFormaPago; }
            set { this._observacionFormaPago = value; }
        }

        public double PagaCon
        {
            get { return this._pagaCon; }
            set { this._pagaCon = value; }
        }
    }
}
