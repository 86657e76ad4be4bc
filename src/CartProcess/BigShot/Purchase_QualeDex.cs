/*
 * Defines the XML shape of a purchase read from the QualeDex query: a Purchase holding buyer,
 * delivery, payment and totals, a list of Detail lines and a direccionEnvio shipping address.
 * GetPurchaseByIDPurchase opens a database context, runs the stored XML query for one purchase id
 * and deserializes each returned XML string into a Purchase, keeping the last one. The types carry
 * no logic of their own. Their XmlRoot names and public property names decide which XML elements
 * fill them.
 */
using System;
using System.Collections.Generic;
using System.Xml.Serialization;

namespace Lanlanix.BrivoTia.CartProcess.BigShot
{
  /// <summary>
  /// One purchase line. Amounts here are decimal while the totals on Purchase are double, so code
  /// that adds up lines to compare with those totals has to convert between the two types.
  /// </summary>
  [XmlRoot(ElementName = "Detail", IsNullable = false)]
  public class Detail
  {
    #region Fields

    private string _SKU;
    private int _COUNT;
    private decimal _PRECIO;
    private decimal _PRECIO_REAL;
    private decimal _DESCUENTO;
    private decimal _IVA;

    #endregion
    #region Properties

    public string SKU { get => _SKU; set => _SKU = value; }
    public int COUNT { get => _COUNT; set => _COUNT = value; }
    public decimal PRECIO { get => _PRECIO; set => _PRECIO = value; }
    public decimal PRECIO_REAL { get => _PRECIO_REAL; set => _PRECIO_REAL = value; }
    public decimal DESCUENTO { get => _DESCUENTO; set => _DESCUENTO = value; }
    public decimal IVA { get => _IVA; set => _IVA = value; }

    #endregion
  }

  [XmlRoot(ElementName = "direccionEnvio", IsNullable = false)]
  public class direccionEnvio
  {
    #region Fields
    private string _ID;
    private string _provincia;
    private string _canton;
    private string _distrito;
    private string _direccion;

    /// <summary>
    /// Coordinates are nullable, so an address whose location was never set stays null instead of
    /// reading as 0,0.
    /// </summary>
    private double? _lat;
    private double? _lon;
    private string _telefono;

    #endregion
    #region Properties

    public string ID { get => _ID; set => _ID = value; }
    public string provincia { get => _provincia; set => _provincia = value; }
    public string canton { get => _canton; set => _canton = value; }
    public string distrito { get => _distrito; set => _distrito = value; }
    public string direccion { get => _direccion; set => _direccion = value; }
    public double? lat { get => _lat; set => _lat = value; }
    public double? lon { get => _lon; set => _lon = value; }
    public string telefono { get => _telefono; set => _telefono = value; }

    #endregion
  }

  [XmlRoot(ElementName = "Purchase", IsNullable = false)]
  public class Purchase
  {
    #region Fields
    private user _user;
    private double _total;
    private double _subtotal;
    private double _descuento;
    private double _iva;
    private codigoPromocion _codigoPromocion;
    private string _formaEntrega;
    private direccionEnvio _direccionEnvio;
    private List<Detail> _details;
    private string _horaRecoleccion;
    private string _tienda;
    private string _tipoPago;
    private string _tipoCedula;
    private string _cedula;
    private string _nombre;
    private string _email;
    private string _comprobantePago;

    #endregion Fields

    #region Properties
    public user user { get => _user; set => _user = value; }
    public double total { get => _total; set => _total = value; }
    public double subtotal { get => _subtotal; set => _subtotal = value; }
    public double descuento { get => _descuento; set => _descuento = value; }
    public double iva { get => _iva; set => _iva = value; }

    public string formaEntrega { get => _formaEntrega; set => _formaEntrega = value; }
    public direccionEnvio direccionEnvio { get => _direccionEnvio; set => _direccionEnvio = value; }
    /// <summary>
    /// Unlike most members here this property name is capitalized, and the XML element must use
    /// that same casing to be read.
    /// </summary>
    public List<Detail> Details { get => _details; set => _details = value; }
    public string tienda { get => _tienda; set => _tienda = value; }
    public string horaRecoleccion { get => _horaRecoleccion; set => _horaRecoleccion = value; }
    public string tipoPago { get => _tipoPago; set => _tipoPago = value; }

    public string tipoCedula { get => _tipoCedula; set => _tipoCedula = value; }
    public string cedula { get => _cedula; set => _cedula = value; }
    public string nombre { get => _nombre; set => _nombre = value; }
    public string email { get => _email; set => _email = value; }

    public string comprobantePago { get => _comprobantePago; set => _comprobantePago = value; }
    public codigoPromocion codigoPromocion { get => _codigoPromocion; set => _codigoPromocion = value; }


    public static Purchase GetPurchaseByIDPurchase(long IDPurchase)
    {
      // Starting from an empty Purchase means an id with no rows returns an object with null
      // strings and zero totals rather than null.
      var currentCart = new Purchase();
      try
      {
        using (var ctx = new Lanlanix.BLPrilevo.Model.PELNEVOCartEntities())
        {
          // Reads from the QualeDex XML query, not the one used by the CartProcess Purchase, so
          // the two types are not interchangeable.
          foreach (var item in ctx.GetQualeDexXMLPurchase(IDPurchase))
          {
            // Each row replaces the previous result, so if the query yields several rows only the
            // last one is kept.
            currentCart = Shared.Utilities.XMLManager.LoadCartByXML<Purchase>(item);
          }
        }

        return currentCart;
      }
      catch (Exception ex)
      {
        // Any failure from the context, the query or the XML load reaches the caller, and nothing
        // is returned in that case.
        throw ex;
      }
    }
    #endregion
  }




}
