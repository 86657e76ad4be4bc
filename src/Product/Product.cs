/*
 * Defines the Product contract and its nested ProductAttribute, ProductByProductType and
 * ProductCategory types, each serializable both as a data contract and as XML. Product also reads
 * the cart database: each list lookup calls a context function, takes the first returned string as
 * XML, and deserializes it with XMLManager.LoadCartByXML, returning an empty list when that string
 * is null (or, in the two filter methods, empty). Availability is computed in the getters by
 * folding shop and time flags into the stored flag. One static method marks recommended products
 * completed with a direct UPDATE.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Serialization;
using System.Runtime.Serialization;

using Lanlanix.BLCart.Product;

using Lanlanix.Shared.Utilities;
using BLEcommerce.Config.Error;

namespace Lanlanix.BrivoTia.Product
{
    /// <summary>
    /// Properties with XmlAttribute become attributes of the Product element; the list properties
    /// become child elements.
    /// </summary>
    [DataContract]
    [XmlRoot(ElementName = "Product", IsNullable = false)]
    public class Product
    {
        /// <summary>
        /// The list fields start as empty lists only when an object is constructed. Data-contract
        /// deserialization skips field initializers, so a list missing from the message stays null,
        /// and a setter can also assign null.
        /// </summary>
        private List<ProductCategory> _categories = new List<ProductCategory>();
        private decimal _basePrice;
        private string _name = string.Empty;
        private string _uRL = string.Empty;
        private List<ProductAttribute> _productAttributes = new List<ProductAttribute>();
        private List<ImageFile> _productImages = new List<ImageFile>();
        private decimal _priceWithTaxes;
        private decimal _taxes;
        private List<ProductByProductType> _productTypes = new List<ProductByProductType>();
        private int _iDProduct;
        /// <summary>
        /// _isAvailable, _isCurrentlyTimeAvailable and _isShopAvailable together decide what
        /// IsAvailable returns.
        /// </summary>
        private bool _isAvailable;
        private bool _isCurrentlyTimeAvailable;
        private bool _isShopAvailable;
        private decimal _priceWithDiscount;
        private int _iDProductBrand;
        private decimal _percentDiscountRate;
        private string _sku = "";
        private decimal _globalRate;
        private int _votesQuantity;
        private string _promotionDescription = string.Empty;

        private string _dynamic = string.Empty;

        private int _MaxToPurchase;
        private int _minToPurchase;
        private bool _isRecipeRequired;

        private bool _ShowDiscount;

        private bool _notForSale;
        private bool _isFlashSale;
        private bool _appliesToCombo;

        [DataMember]
        [XmlAttribute]
        public decimal BasePrice
        {
            get { return _basePrice; }
            set { _basePrice = value; }
        }

        [DataMember]
        public List<ProductCategory> Categories
        {
            get { return _categories; }
            set { _categories = value; }
        }

        [DataMember]
        [XmlAttribute]
        public int IDProduct
        {
            get { return _iDProduct; }
            set { _iDProduct = value; }
        }

        [DataMember]
        [XmlAttribute]
        public bool IsAvailable
        {
            get
            {

                // The getter folds the time-window and shop flags into the stored flag, so once it
                // reads false it stays false even if either flag is later set true.
                _isAvailable = _isAvailable && _isCurrentlyTimeAvailable && 
                                               _isShopAvailable;

                // Example: stored true, time window true, shop false gives false; setting
                // IsShopAvailable to true afterwards still gives false until IsAvailable is set
                // again.
                return _isAvailable;
            }
            set { _isAvailable = value; }
        }
        /// <summary>
        /// No DataMember, so data-contract messages omit this flag and only XML carries it, yet
        /// IsAvailable still reads it.
        /// </summary>
        [XmlAttribute]
        public bool IsCurrentlyTimeAvailable
        {
            get { return _isCurrentlyTimeAvailable; }
            set { _isCurrentlyTimeAvailable = value; }
        }

        [DataMember]
        [XmlAttribute]
        public bool IsShopAvailable
        {
            get { return _isShopAvailable; }
            set { _isShopAvailable = value; }
        }

        [DataMember]
        [XmlAttribute]
        public string Name
        {
            get { return _name; }
            set { _name = value; }
        }
        
        [DataMember]
        public List<ProductAttribute> ProductAttributes
        {
            get { return _productAttributes; }
            set { _productAttributes = value; }
        }

        [DataMember]
        public List<ImageFile> ProductImages
        {
            get { return _productImages; }
            set { _productImages = value; }
        }

        /// <summary>
        /// No relation among BasePrice, PriceWithDiscount, PriceWithTaxes, Taxes and
        /// PercentDiscountRate is computed here; each holds whatever was set or deserialized.
        /// </summary>
        [DataMember]
        [XmlAttribute]
        public decimal PriceWithDiscount
        {
            get { return _priceWithDiscount; }
            set { _priceWithDiscount = value; }
        }

        [DataMember]
        [XmlAttribute]
        public decimal PriceWithTaxes
        {
            get { return _priceWithTaxes; }
            set { _priceWithTaxes = value; }
        }

        [DataMember]
        [XmlAttribute]
        public decimal Taxes
        {
            get { return _taxes; }
            set { _taxes = value; }
        }

        [DataMember]
        public List<ProductByProductType> ProductTypes
        {
            get { return _productTypes; }
            set { _productTypes = value; }
        }

        [DataMember]
        [XmlAttribute]
        public int IDProductBrand
        {
            get { return _iDProductBrand; }
            set { _iDProductBrand = value; }
        }

        [DataMember]
        [XmlAttribute]
        public decimal PercentDiscountRate
        {
            get { return _percentDiscountRate; }
            set { _percentDiscountRate = value; }
        }

        [DataMember]
        [XmlAttribute]
        public string SKU
        {
            get { return _sku; }
            set { _sku = value; }
        }

        [DataMember]
        [XmlAttribute]
        public decimal GlobalRate
        {
            get { return _globalRate; }
            set { _globalRate = value; }
        }

        [DataMember]
        [XmlAttribute]
        public int VotesQuantity
        {
            get { return _votesQuantity; }
            set { _votesQuantity = value; }
        }

        [DataMember]
        [XmlAttribute]
        public string PromotionDescription
        {
            get { return _promotionDescription; }
            set { _promotionDescription = value; }
        }

        [DataMember]
        [XmlAttribute]
        public string Dynamic
        {
            get { return _dynamic; }
            set { _dynamic = value; }
        }

        [DataMember]
        [XmlAttribute]
        public string URL
        {
            get { return _uRL; }
            set { _uRL = value; }
        }

        /// <summary>
        /// MaxToPurchase and MinToPurchase are not checked against each other or against zero.
        /// </summary>
        [DataMember]
        [XmlAttribute]
        public int MaxToPurchase
        {
            get { return _MaxToPurchase; }
            set { _MaxToPurchase = value; }
        }

        [DataMember]
        [XmlAttribute]
        public int MinToPurchase
        {
            get { return _minToPurchase; }
            set { _minToPurchase = value; }
        }

        [DataMember]
        [XmlAttribute]
        public bool IsRecipeRequired
        {
            get { return _isRecipeRequired; }
            set { _isRecipeRequired = value; }
        }

        [DataMember]
        [XmlAttribute]
        public bool ShowDiscount
        {
            get { return _ShowDiscount; }
            set { _ShowDiscount = value; }
        }

        [DataMember]
        [XmlAttribute]
        public bool NotForSale
        {
            get { return _notForSale; }
            set { _notForSale = value; }
        }

        [DataMember]
        [XmlAttribute]
        public bool IsFlashSale
        {
            get { return _isFlashSale; }
            set { _isFlashSale = value; }
        }

        [DataMember]
        [XmlAttribute]
        public bool AppliesToCombo
        {
            get { return _appliesToCombo; }
            set { _appliesToCombo = value; }
        }

        /// <summary>
        /// Marks the client's recommended products of the cart as completed by the purchase.
        /// </summary>
        public static bool SetRecommendedProductAsCompleted(long IDPurchase, string IDCart, string IDClient)
        {
            using (BLPrilevo.Model.PELNEVOCartEntities db = new BLPrilevo.Model.PELNEVOCartEntities())
            {
                // IDPurchase, IDCart and IDClient bind positionally to @p0, @p1 and @p2. Every
                // matching row is updated, including rows already completed. The result is true
                // when at least one row changed, so a cart with no recommended rows gives false.
                // There is no try/catch, so database errors propagate.
                return db.Execute("UPDATE RecommendedProduct SET IsCompleted = 1, IDPurchase = @p0 WHERE IDCart = @p1 AND IDClient = @p2", IDPurchase, IDCart, IDClient) > 0;
            }
        }

        /// <summary>
        /// Uses no instance state. The zero defaults are passed through unchanged, so what zero
        /// selects is decided by GetAllActiveReducedProductByCategory.
        /// </summary>
        public List<Lanlanix.BrivoTia.Product.Product> GetAllReducedProductsByFilter(short pIDProductCategory = 0, int pIdShop = 0, int pIdDeliveryMethod = 0, int pIdProduct = 0,int FilterTop=0)
        {
            try
            {
                using (BLPrilevo.Model.PELNEVOCartEntities db = new BLPrilevo.Model.PELNEVOCartEntities())
                {
                    // The argument order differs from the parameter list: shop first, then a fixed
                    // 0, delivery method, category, product and FilterTop. Only the first returned
                    // string is used.
                    var productInfo = db.GetAllActiveReducedProductByCategory(pIdShop,0,pIdDeliveryMethod, pIDProductCategory, pIdProduct,FilterTop).FirstOrDefault();

                    // Both null and an empty string give an empty list, so the XML loader is never
                    // handed empty text here.
                    if (productInfo != null && productInfo != "")
                    {
                        return XMLManager.LoadCartByXML<List<Lanlanix.BrivoTia.Product.Product>>(productInfo);
                    }
                    else
                    {
                        return new List<Lanlanix.BrivoTia.Product.Product>();
                    }
                    
                }
            }
            catch (Exception ex)
            {

                throw ex;
            }
        }

        /// <summary>
        /// Same flow as GetAllReducedProductsByFilter, with a brands string and no FilterTop.
        /// </summary>
        public List<Lanlanix.BrivoTia.Product.Product> GetAllActiveReducedProductByCategoryAndBrand(string brands, short pIDProductCategory = 0, int pIdShop = 0, int pIdDeliveryMethod = 0, int pIdProduct = 0)
        {
            try
            {
                using (BLPrilevo.Model.PELNEVOCartEntities db = new BLPrilevo.Model.PELNEVOCartEntities())
                {
                    // brands goes last, after the same sequence of shop, fixed 0, delivery method,
                    // category and product.
                    var productInfo = db.GetAllActiveReducedProductByCategoryAndBrand(pIdShop, 0, pIdDeliveryMethod, pIDProductCategory, pIdProduct, brands).FirstOrDefault();

                    if (productInfo != null && productInfo != "")
                    {
                        return XMLManager.LoadCartByXML<List<Lanlanix.BrivoTia.Product.Product>>(productInfo);
                    }
                    else
                    {
                        return new List<Lanlanix.BrivoTia.Product.Product>();
                    }

                }
            }

            catch (Exception ex)
            {

                throw ex;
            }
        }

        /// <summary>
        /// No try/catch, so database and XML errors reach the caller directly.
        /// </summary>
        public List<Lanlanix.BrivoTia.Product.Product> GetProductsByPhoneticSearch(string argument, int ProductCategory = 0)
        {
            using (BLPrilevo.Model.PELNEVOCartEntities db = new BLPrilevo.Model.PELNEVOCartEntities())
            {
                var productInfo = db.PhoneticSearchReducedProduct(argument, ProductCategory).FirstOrDefault();

                // Only null is checked here, unlike the filter methods, so an empty string is
                // passed on to LoadCartByXML.
                if (productInfo != null)
                {
                    return XMLManager.LoadCartByXML<List<Lanlanix.BrivoTia.Product.Product>>(productInfo);
                }
                else
                {
                    return new List<Lanlanix.BrivoTia.Product.Product>();
                }
            }
        }

        /// <summary>
        /// Same flow as GetProductsByPhoneticSearch, but calls the Link variant with pType as its
        /// second argument.
        /// </summary>
        public List<Lanlanix.BrivoTia.Product.Product> PhoneticSearchReducedProductLink(string argument, int pType = 0)
        {
            using (BLPrilevo.Model.PELNEVOCartEntities db = new BLPrilevo.Model.PELNEVOCartEntities())
            {
                var productInfo = db.PhoneticSearchReducedProductLink(argument, pType).FirstOrDefault();

                if (productInfo != null)
                {
                    return XMLManager.LoadCartByXML<List<Lanlanix.BrivoTia.Product.Product>>(productInfo);
                }
                else
                {
                    return new List<Lanlanix.BrivoTia.Product.Product>();
                }
            }
        }

        /// <summary>
        /// Deserializes into BLCart.Product.Product, the type from the imported namespace, not into
        /// this class.
        /// </summary>
        public List<BLCart.Product.Product> GetMolecule(string pSKU) 
        {
            using (BLPrilevo.Model.PELNEVOCartEntities db = new BLPrilevo.Model.PELNEVOCartEntities())
            {
                var productInfo = db.GetMolecule(pSKU).FirstOrDefault();

                if (productInfo != null)
                {
                    return XMLManager.LoadCartByXML<List<BLCart.Product.Product>>(productInfo);
                }
                else
                {
                    return new List<BLCart.Product.Product>();
                }
            }
        }

        /// <summary>
        /// Same flow as GetProductsByPhoneticSearch, against the APIS variant of the phonetic
        /// search.
        /// </summary>
        public List<Lanlanix.BrivoTia.Product.Product> GetProductsByPhoneticSearchAPIS(string argument, int ProductCategory = 0)
        {
            using (BLPrilevo.Model.PELNEVOCartEntities db = new BLPrilevo.Model.PELNEVOCartEntities())
            {
                var productInfo = db.PhoneticSearchReducedProductAPIS(argument, ProductCategory).FirstOrDefault();

                if (productInfo != null)
                {
                    return XMLManager.LoadCartByXML<List<Lanlanix.BrivoTia.Product.Product>>(productInfo);
                }
                else
                {
                    return new List<Lanlanix.BrivoTia.Product.Product>();
                }
            }
        }
    }

    #region ProductAttribute

    /// <summary>
    /// One attribute entry of Product.ProductAttributes with its own prices, SKU and availability.
    /// Its XmlRoot name, ProductCategory, applies only when an instance is serialized as the
    /// document root.
    /// </summary>
    [DataContract]
    [XmlRoot(ElementName = "ProductCategory", IsNullable = true)]
    public class ProductAttribute
    {

        private string _name = string.Empty;
        private decimal _addedPrice;
        private decimal _priceWithTaxes;
        private decimal _priceWithDiscount;
        private decimal _taxes;
        private int _iDProductAttribute;
        private string _sku = "";
        private bool _isShopAvailable;
        private bool _isAvailable;
        private string _promotionDescription = string.Empty;
        private string _dynamic = string.Empty;

        private string _description = string.Empty;


        [DataMember]
        [XmlAttribute]
        public string Name
        {
            get { return _name; }
            set { _name = value; }
        }
        [DataMember]
        [XmlAttribute]
        public decimal AddedPrice
        {
            get { return _addedPrice; }
            set { _addedPrice = value; }
        }
        [DataMember]
        [XmlAttribute]
        public bool IsAvailable
        {
            get
            {

                // The same fold as in Product, but with only the shop flag: each read writes the
                // result back, so a false result sticks until IsAvailable is set again.
                _isAvailable = _isAvailable && IsShopAvailable;
                return _isAvailable;
            }
            set { _isAvailable = value; }
        }
        [DataMember]
        [XmlAttribute]
        public decimal PriceWithTaxes
        {
            get { return _priceWithTaxes; }
            set { _priceWithTaxes = value; }
        }
        [DataMember]
        [XmlAttribute]
        public decimal Taxes
        {
            get { return _taxes; }
            set { _taxes = value; }
        }
        [DataMember]
        [XmlAttribute]
        public int IDProductAttribute
        {
            get { return _iDProductAttribute; }
            set { _iDProductAttribute = value; }
        }
        /// <summary>
        /// No DataMember, so data-contract messages omit this flag while XML carries it;
        /// IsAvailable depends on it.
        /// </summary>
        [XmlAttribute]
        public bool IsShopAvailable
        {
            get { return _isShopAvailable; }
            set { _isShopAvailable = value; }
        }

        [DataMember]
        [XmlAttribute]
        public decimal PriceWithDiscount
        {
            get { return _priceWithDiscount; }
            set { _priceWithDiscount = value; }
        }

        [DataMember]
        [XmlAttribute]
        public string SKU
        {
            get { return _sku; }
            set { _sku = value; }
        }

        [DataMember]
        [XmlAttribute]
        public string PromotionDescription
        {
            get { return _promotionDescription; }
            set { _promotionDescription = value; }
        }

        [DataMember]
        [XmlAttribute]
        public string Dynamic
        {
            get { return _dynamic; }
            set { _dynamic = value; }
        }

        [DataMember]
        [XmlAttribute]
        public string Description
        {
            get { return _description; }
            set { _description = value; }
        }
    }
    #endregion

    #region ProductByProductType

    /// <summary>
    /// Pairs a product type id, held in a byte and so limited to 0 to 255, with its name.
    /// </summary>
    [DataContract]
    [XmlRoot(ElementName = "ProductByProductType", IsNullable = true)]
    public class ProductByProductType
    {
        private byte _iDProductType;
        private string _name;
        
        [DataMember]
        [XmlAttribute]
        public byte IDProductType
        {
            get { return _iDProductType; }
            set { _iDProductType = value; }
        }
        [DataMember]
        [XmlAttribute]
        public string Name
        {
            get { return _name; }
            set { _name = value; }
        }
    }
    #endregion


    #region ProductCategory
    /// <summary>
    /// One category of a product, pointing to its parent through IDProductCategoryParent and
    /// ParentName. Its XmlRoot name, ImageFile, applies only when an instance is serialized as the
    /// document root.
    /// </summary>
    [DataContract]
    [XmlRoot(ElementName = "ImageFile", IsNullable = false)]
    public class ProductCategory
    {

        private string _name = string.Empty;
        private int _iDProductCategory;
        private int _iDColor;
        private int _iDProductCategoryParent;
        /// <summary>
        /// Priority is only stored; nothing in this type sorts or compares by it.
        /// </summary>
        private int _priority;
        private string _parentName = string.Empty;
        [DataMember]
        [XmlAttribute]
        public string Name
        {
            get { return _name; }
            set { _name = value; }
        }
        [DataMember]
        [XmlAttribute]
        public int IDProductCategory
        {
            get { return _iDProductCategory; }
            set { _iDProductCategory = value; }
        }
        [DataMember]
        [XmlAttribute]
        public int IDColor
        {
            get { return _iDColor; }
            set { _iDColor = value; }
        }
        [DataMember]
        [XmlAttribute]
        public int IDProductCategoryParent
        {
            get { return _iDProductCategoryParent; }
            set { _iDProductCategoryParent = value; }
        }
        [DataMember]
        [XmlAttribute]
        public int Priority
        {
            get { return _priority; }
            set { _priority = value; }
        }
        [DataMember]
        [XmlAttribute]
        public string ParentName
        {
            get { return _parentName; }
            set { _parentName = value; }
        }
    }


    #endregion
}
