/*
 * Holds the customer, delivery and payment data of a stored cart purchase in the shape the
 * CartProcess XML query returns, with WaysToPay and Details typed from ProcessingPurchase.
 * GetPurchaseByIDPurchase loads and deserializes that XML. GetPurchaseByIDPurchaseJson reuses it
 * and serializes the result to JSON. ChangeInventoryDetailID writes a cart id against a purchase
 * through the same database context type.
 */
using System;
using System.Collections.Generic;
using System.Xml.Serialization;

namespace Lanlanix.BrivoTia.CartProcess
{
  [XmlRoot(ElementName = "Purchase", IsNullable = false)]
  public class Purchase
  {
    private string _apellido1;
    public string Apellido1 { get => _apellido1; set => _apellido1 = value; }

    private string _apellido2;
    public string Apellido2 { get => _apellido2; set => _apellido2 = value; }

    /// <summary>
    /// Province, canton and district are numeric codes here, unlike the string fields of the
    /// shipping address read by the QualeDex variant.
    /// </summary>
    private int _canton;
    public int Canton { get => _canton; set => _canton = value; }

    private string _correo;
    public string Correo { get => _correo; set => _correo = value; }

    private string _direccion;
    public string Direccion { get => _direccion; set => _direccion = value; }

    private int _distrito;
    public int Distrito { get => _distrito; set => _distrito = value; }

    private string _entrega;
    public string Entrega { get => _entrega; set => _entrega = value; }

    /// <summary>
    /// An XML without this element leaves it false.
    /// </summary>
    private bool _esFacturaElectronica;
    public bool EsFacturaElectronica { get => _esFacturaElectronica; set => _esFacturaElectronica = value; }

    private string _identificacion;
    public string Identificacion { get => _identificacion; set => _identificacion = value; }

    private string _mensajero;
    public string Mensajero { get => _mensajero; set => _mensajero = value; }

    private bool _multiple;
    public bool Multiple { get => _multiple; set => _multiple = value; }

    private string _nombre;
    public string Nombre { get => _nombre; set => _nombre = value; }

    private int _provincia;
    public int Provincia { get => _provincia; set => _provincia = value; }

    private string _retira;
    public string Retira { get => _retira; set => _retira = value; }

    private string _sucursalOrigen;
    public string SucursalOrigen { get => _sucursalOrigen; set => _sucursalOrigen = value; }

    private string _sucursalVenta;
    public string SucursalVenta { get => _sucursalVenta; set => _sucursalVenta = value; }

    private string _telefono;
    public string Telefono { get => _telefono; set => _telefono = value; }

    private string _tipoDocumento;
    public string TipoDocumento { get => _tipoDocumento; set => _tipoDocumento = value; }

    private string _userId;
    public string UserId { get => _userId; set => _userId = value; }

    private List<ProcessingPurchase.WayToPay> _waysToPay;
    public List<ProcessingPurchase.WayToPay> WaysToPay { get => _waysToPay; set => _waysToPay = value; }

    private List<ProcessingPurchase.Detail> _details;
    public List<ProcessingPurchase.Detail> Details { get => _details; set => _details = value; }

    /// <summary>
    /// Same query-and-deserialize pattern as the QualeDex variant but over GetXMLPurchase: with no
    /// rows it returns an empty Purchase, and with several it keeps the last.
    /// </summary>
    public static Purchase GetPurchaseByIDPurchase(long IDPurchase)
    {
      var currentCart = new Purchase();
      try
      {
        using (var ctx = new Lanlanix.BLPrilevo.Model.PELNEVOCartEntities())
        {
            foreach (var item in ctx.GetXMLPurchase(IDPurchase))
            {
              currentCart = Shared.Utilities.XMLManager.LoadCartByXML<Purchase>(item);
            }
        }

        return currentCart;
      }
      catch (Exception ex)
      {
        throw ex;
      }
    }

    /// <summary>
    /// The stored purchase as the JSON that the merchant's purchase service takes.
    /// </summary>
    public static string GetPurchaseByIDPurchaseJson(long IDPurchase)
    {
      // Failures from the load are not caught here, so they reach the caller before any
      // serialization happens.
      return Shared.Request.ResponseObject.Serialize<Purchase>(GetPurchaseByIDPurchase(IDPurchase));
    }

    public static bool ChangeInventoryDetailID(long IDPurchase, string IDCart)
    {
      var updated = 0;
      try
      {
        using (var ctx = new BLPrilevo.Model.PELNEVOCartEntities())
        {
          // The purchase id is passed as text, so 42 goes to the update as "42".
          updated = ctx.UpdateInventoryID(IDPurchase.ToString(), IDCart);
        }

        // True only when the update reports a count above zero: 0 gives false, while 1 or 3 give
        // true.
        return updated > 0;
      }
      catch (Exception ex)
      {
        throw ex;
      }
    }
  }
}
