/*
 * Looks up product inventory and shop points for a cart by calling stored routines through
 * PELNEVOCartEntities, and defines the request and response shapes around those lookups. Each
 * InventoryResponse method opens its own context, runs one routine and maps the rows into response
 * objects; the inventory detail column is deserialized into a list of InventoryDetail. Three
 * readers run inside a TransactionScope with a 360-second command timeout and must complete the
 * scope for any writes made by the routine to stay. DeleteProductInventotyByIDCart removes one
 * cart's TempInventories rows. The remaining classes are data holders, one of them following the
 * response layout of the Google Distance Matrix API.
 */
using BLEcommerce.Config.Error;
using Lanlanix.BLPrilevo.Model;
using Lanlanix.Shared.Request;
using Lanlanix.Shared.Utilities;
using System;
using System.Collections.Generic;
using System.Configuration;
using System.Data.Entity.Infrastructure;
using System.Linq;
using System.Runtime.Serialization;
using System.Transactions;

namespace Lanlanix.BrivoTia.Inventory
{
    /// <response code="sku">El Sku del producto.</response>
    /// <response code="thereIsInventory">Indica si hay inventario o no, true o false.</response>
    /// <response code="deliveryInOneHour">Indica si el producto puede llegar al cliente una hora o no, true o false.</response>
    /// <response code="idProduct">ID producto de acuerdo al Sku</response>
    /// <response code="productTotalQuantity">Cantidad del producto del Sku</response>
    /// <response code="allInSameShop">Indica si la cantidad de todos los productos está en la misma tienda o no, true o false.</response>
    /// <response code="inventoryDetailList">Listado de la respuesta del api de  inventario</response>
    /// <response code="inventoryQuantity">Cantidad comprometida en inventario</response>
    [DataContract]
    public class InventoryResponse
    {
        /// <summary>
        /// Every value is nullable, so a column the routine returns as NULL stays null instead of
        /// turning into false or 0.
        /// </summary>
        private String _sku;
        private Boolean? _thereIsInventory;
        private Boolean? _deliveryInOneHour;
        /// <summary>
        /// None of the methods in this class assign IDProduct, so it stays null in their results.
        /// </summary>
        private Int32? _IDProduct;
        private Int32? _productTotalQuantity;
        private Boolean? _allInSameShop;
        private List<InventoryDetail> _inventoryDetailList;
        private Int32? _inventoryQuantity;

        [DataMember()]
        public String Sku
        {
            get { return _sku; }
            set { _sku = value; }
        }

        [DataMember()]
        public Boolean? ThereIsInventory
        {
            get { return _thereIsInventory; }
            set { _thereIsInventory = value; }
        }

        [DataMember()]
        public Boolean? DeliveryInOneHour
        {
            get { return _deliveryInOneHour; }
            set { _deliveryInOneHour = value; }
        }

        [DataMember()]
        public Int32? IDProduct
        {
            get { return _IDProduct; }
            set { _IDProduct = value; }
        }

        [DataMember()]
        public Int32? ProductTotalQuantity
        {
            get { return _productTotalQuantity; }
            set { _productTotalQuantity = value; }
        }

        [DataMember()]
        public Boolean? AllInSameShop
        {
            get { return _allInSameShop; }
            set { _allInSameShop = value; }
        }

        [DataMember()]
        public List<InventoryDetail> InventoryDetailList
        {
            get { return _inventoryDetailList; }
            set { _inventoryDetailList = value; }
        }

        [DataMember()]
        public Int32? InventoryQuantity
        {
            get { return _inventoryQuantity; }
            set { _inventoryQuantity = value; }
        }

        /// <summary>
        /// Runs the inventory routine for a shop, address, delivery method and cart, and returns
        /// one response per row. ProductsSKU and ProductsQuantity are passed through untouched, so
        /// their format is whatever the routine expects.
        /// </summary>
        public static List<InventoryResponse> GetProductInventory(Int32 IDShop, Int32 IDClientAddress, Int32 IDDeliveryMethod, string ProductsSKU, string ProductsQuantity, string IDCart)
        {
            List<InventoryResponse> pResponse = new List<InventoryResponse>();
            try
            {
                using (PELNEVOCartEntities dbContext = new PELNEVOCartEntities())
                {
                    // Disposing the scope without reaching Complete rolls back any changes the
                    // routine made, for example when mapping a row throws.
                    using (TransactionScope ts = new TransactionScope())
                    {
                        ((IObjectContextAdapter)dbContext).ObjectContext.CommandTimeout = 360;

                        // The command timeout set just above is in seconds, so this call may run
                        // up to six minutes before it fails.
                        var Result = dbContext.GetProductInventory(IDShop, IDClientAddress, IDDeliveryMethod, ProductsSKU, ProductsQuantity, IDCart);

                        // Rows are read here, inside the using blocks, because the result can only
                        // be enumerated while the context is still alive.
                        foreach (GetProductInventory_Result item in Result)
                        {
                            // The detail column goes through XMLManager.LoadCartByXML only when it
                            // is non-null, so a NULL column gives a null list rather than an empty
                            // one.
                            pResponse.Add(new InventoryResponse()
                            {
                                Sku = item.ProductSKU,
                                AllInSameShop = item.AllInSameShop,
                                ProductTotalQuantity = item.ProductTotalQuantity,
                                ThereIsInventory = item.ThereIsInventory,
                                DeliveryInOneHour = item.DeliveryInOneHour,
                                InventoryQuantity = item.InventoryQuantity,

                                InventoryDetailList = item.InventoryDetail != null ? XMLManager.LoadCartByXML<List<InventoryDetail>>(item.InventoryDetail) : null
                            });
                        }

                        // Complete comes after every row has been mapped, so a failure anywhere in
                        // the loop leaves the transaction uncommitted.
                        ts.Complete();
                    }
                }

                return pResponse;
            }
            catch (Exception ex)
            {
                // The wrapper exists only for the log entry; the original exception is what gets
                // rethrown, so callers never see the wrapper message.
                var exx = new Exception("Error sp ineventario", ex);
                // IDSourceApp must hold a valid Int16 string; if it is missing or malformed, Parse
                // throws inside this catch and that exception escapes in place of ex.
                new ErrorHandler().ErrorLog(exx, Int16.Parse(ConfigurationManager.AppSettings["IDSourceApp"]));
                throw ex;
            }
        }

        /// <summary>
        /// Same scope, timeout, mapping and logging as GetProductInventory, but it calls the
        /// GetProductsInventoryWithoutInventory routine and maps that routine's own result type.
        /// </summary>
        public static List<InventoryResponse> GetProductsInventoryWithoutInventory(Int32 IDShop, Int32 IDClientAddress, Int32 IDDeliveryMethod, string ProductsSKU, string ProductsQuantity, string IDCart)
        {
            List<InventoryResponse> pResponse = new List<InventoryResponse>();
            try
            {
                using (PELNEVOCartEntities dbContext = new PELNEVOCartEntities())
                {
                    using (TransactionScope ts = new TransactionScope())
                    {
                        ((IObjectContextAdapter)dbContext).ObjectContext.CommandTimeout = 360;

                        var Result = dbContext.GetProductsInventoryWithoutInventory(IDShop, IDClientAddress, IDDeliveryMethod, ProductsSKU, ProductsQuantity, IDCart);

                        foreach (GetProductsInventoryWithoutInventory_Result item in Result)
                        {
                            pResponse.Add(new InventoryResponse()
                            {
                                Sku = item.ProductSKU,
                                AllInSameShop = item.AllInSameShop,
                                ProductTotalQuantity = item.ProductTotalQuantity,
                                ThereIsInventory = item.ThereIsInventory,
                                DeliveryInOneHour = item.DeliveryInOneHour,
                                InventoryQuantity = item.InventoryQuantity,

                                InventoryDetailList = item.InventoryDetail != null ? XMLManager.LoadCartByXML<List<InventoryDetail>>(item.InventoryDetail) : null
                            });
                        }

                        ts.Complete();
                    }
                }

                return pResponse;
            }
            catch (Exception ex)
            {
                var exx = new Exception("Error sp ineventario", ex);
                new ErrorHandler().ErrorLog(exx, Int16.Parse(ConfigurationManager.AppSettings["IDSourceApp"]));
                throw ex;
            }
        }

        /// <summary>
        /// Marks each TempInventories row of the given cart for removal, then sends all deletions
        /// in one SaveChanges call. The affected-entry count decides the result: a cart with three
        /// rows gives 3 and true, while a cart with none gives 0 and false.
        /// </summary>
        public static bool DeleteProductInventotyByIDCart(string IDCart)
        {
            int result = 0;
            try
            {
                using (PELNEVOCartEntities dbContext = new PELNEVOCartEntities())
                {
                    var list = dbContext.TempInventories.Where(a => a.IDCart == IDCart);
                    foreach (var item in list)
                    {
                        dbContext.TempInventories.Remove(item);
                    }

                    result = dbContext.SaveChanges();
                }

                return result > 0;
            }
            catch (Exception Exc)
            {
                throw Exc;
            }
        }


        /// <summary>
        /// Runs the same routine as GetProductInventory with an empty cart ID and no
        /// TransactionScope, so the default command timeout applies. It parses the detail column
        /// with XMLManager.Deserialize, and it leaves InventoryQuantity unset, so that value stays
        /// null.
        /// </summary>
        public static List<InventoryResponse> GetProductInventoryII(Int32 IDShop, Int32 IDClientAddress, Int32 IDDeliveryMethod, string ProductsSKU, string ProductsQuantity)
        {
            List<InventoryResponse> pResponse = new List<InventoryResponse>();
            try
            {
                using (PELNEVOCartEntities dbContext = new PELNEVOCartEntities())
                {
                    var Result = dbContext.GetProductInventory(IDShop, IDClientAddress, IDDeliveryMethod, ProductsSKU, ProductsQuantity, "");

                    foreach (GetProductInventory_Result item in Result)
                    {
                        pResponse.Add(new InventoryResponse()
                        {
                            Sku = item.ProductSKU,
                            AllInSameShop = item.AllInSameShop,
                            ProductTotalQuantity = item.ProductTotalQuantity,
                            ThereIsInventory = item.ThereIsInventory,
                            DeliveryInOneHour = item.DeliveryInOneHour,
                            InventoryDetailList = XMLManager.Deserialize<List<InventoryDetail>>(item.InventoryDetail)
                        });
                    }
                }

                return pResponse;
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }


        public static string GetBoxInventorySkus(string ProductsSKU)
        {
            string response = "";
            try
            {
                using (PELNEVOCartEntities dbContext = new PELNEVOCartEntities())
                {
                    var Result = dbContext.GetBoxInventorySkus(ProductsSKU);

                    // Each pass overwrites response, so only the last string counts: for results A
                    // then B the method returns B, and with no results it returns the empty string
                    // set above.
                    foreach (string item in Result)
                    {
                        response = item;
                    }
                }

                return response;
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        public static List<InventoryShopsResponse> GetInventoryShopsPoints(string IDCart, Int32 IDClientAddress)
        {
            var response = new List<InventoryShopsResponse>();
            try
            {
                using (PELNEVOCartEntities dbContext = new PELNEVOCartEntities())
                {
                    using (TransactionScope ts = new TransactionScope())
                    {
                        ((IObjectContextAdapter)dbContext).ObjectContext.CommandTimeout = 360;

                        // ToList runs and buffers the whole result inside the scope, so Complete
                        // can follow before any conversion.
                        List<GetInventoryShopsPoints_Result> result = dbContext.GetInventoryShopsPoints(IDCart, IDClientAddress).ToList();

                        ts.Complete();

                        // With no rows the method returns the empty list created at the start,
                        // never null.
                        if (result != null && result.Count > 0)
                        {
                            // Serializing the generated result rows with ResponseObject and
                            // deserializing that text as the target type turns them into
                            // InventoryShopsResponse objects without a field-by-field mapping.
                            response = ResponseObject.Deserialize<List<InventoryShopsResponse>>(ResponseObject.Serialize<List<GetInventoryShopsPoints_Result>>(result));
                        }
                    }
                }

                return response;
            }
            catch (Exception ex)
            {
                var exx = new Exception("Error sp ineventario", ex);
                new ErrorHandler().ErrorLog(exx, Int16.Parse(ConfigurationManager.AppSettings["IDSourceApp"]));
                throw ex;
            }
        }
    }

    /// <summary>
    /// Holds per-shop unit and box counts; ShopCode carries no DataMember attribute, unlike the
    /// other four properties.
    /// </summary>
    public class ApiInventoryResponse
    {
        public string ShopCode { get; set; }
        [DataMember()]
        public string ShopName { get; set; }
        [DataMember()]
        public string Address { get; set; }
        [DataMember()]
        public int UnitsQuantity { get; set; }
        [DataMember()]
        public int BoxesQuantity { get; set; }
    }

    /// <summary>
    /// This is the target type of the conversion in GetInventoryShopsPoints; Points is kept as a
    /// string and the coordinates as float.
    /// </summary>
    public class InventoryShopsResponse
    {
        public string Alias { get; set; }
        public float Latitude { get; set; }
        public float Longitude { get; set; }
        public string Points { get; set; }
        public string URL { get; set; }
    }

    /// <summary>
    /// The lowercase property names follow the JSON keys of a Distance Matrix response, so a
    /// name-based deserializer can fill them directly; rows holds one GoogleApiRow per origin.
    /// </summary>
    [DataContract]
    public class GoogleApiResponse
    {
        [DataMember()]
        public List<string> destination_addresses { get; set; }

        [DataMember()]
        public List<string> origin_addresses { get; set; }

        [DataMember()]
        public List<GoogleApiRow> rows { get; set; }

        [DataMember()]
        public string status { get; set; }
    }

    /// <summary>
    /// Pairs the readable text of a distance or duration with its numeric value.
    /// </summary>
    [DataContract]
    public class GoogleApiListObject
    {
        [DataMember()]
        public string text { get; set; }

        [DataMember()]
        public int value { get; set; }
    }

    /// <summary>
    /// Describes one origin-destination pair; its status is separate from the overall status in
    /// GoogleApiResponse.
    /// </summary>
    [DataContract]
    public class GoogleApiElement
    {
        [DataMember()]
        public GoogleApiListObject distance { get; set; }

        [DataMember()]
        public GoogleApiListObject duration { get; set; }

        [DataMember()]
        public string status { get; set; }
    }

    [DataContract]
    public class GoogleApiRow
    {
        [DataMember()]
        public List<GoogleApiElement> elements { get; set; }
    }

    /// <summary>
    /// Groups search inputs whose names match the parameters of the inventory readers: shop, SKUs,
    /// quantities, delivery method, address and cart.
    /// </summary>
    [DataContract]
    public class SearchInventory
    {
        private int _iDShop;
        private string _skus;
        private int _quantity;
        private int _iDDeliveryMethod;
        private int _iDAddress;
        private string _quantities;
        private string _iDCart;
        private string _productsJson;

        [DataMember()]
        public int IDShop
        {
            get { return _iDShop; }
            set { _iDShop = value; }
        }

        [DataMember()]
        public string Skus
        {
            get { return _skus; }
            set { _skus = value; }
        }


        [DataMember()]
        public int IDDeliveryMethod
        {
            get { return _iDDeliveryMethod; }
            set { _iDDeliveryMethod = value; }
        }

        [DataMember()]
        public int IDAddress
        {
            get { return _iDAddress; }
            set { _iDAddress = value; }
        }

        [DataMember()]
        public string Quantities
        {
            get { return _quantities; }
            set { _quantities = value; }
        }

        [DataMember()]
        public string IDCart
        {
            get { return _iDCart; }
            set { _iDCart = value; }
        }

        [DataMember()]
        public string ProductsJson
        {
            get { return _productsJson; }
            set { _productsJson = value; }
        }
    }
}
