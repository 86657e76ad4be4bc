/*
 * Describes one SKU quantity at a shop code, for data-contract and XML transport, with each
 * property written as an XML attribute. Its static check queries the cart database's
 * InventoryDetails and logs any failure rather than throwing it.
 */
using System;
using System.Linq;
using System.Xml.Serialization;
using System.Runtime.Serialization;
using Lanlanix.BLPrilevo.Model;
using BLEcommerce.Config.Error;
using System.Configuration;
using Lanlanix.BLPrilevo;
using System.Web;

namespace Lanlanix.BrivoTia.Inventory {
    [DataContract]
    [XmlRoot(ElementName = "InventoryDetail", IsNullable = false)]
    public class InventoryDetail {
        private string _productSKU;
        private int _quantity;
        private string _shopCode;


        [DataMember]
        [XmlAttribute]
        public string ProductSKU {
            get { return _productSKU; }
            set { _productSKU = value; }
        }

        [DataMember]
        [XmlAttribute]
        public int Quantity {
            get { return _quantity; }
            set { _quantity = value; }
        }

        [DataMember]
        [XmlAttribute]
        public string ShopCode {
            get { return _shopCode; }
            set { _shopCode = value; }
        }


        /// <summary>
        /// True only when some row with this IDInventoryDetail has DeliveryInOneHour false. No
        /// match, a row marked true, and any caught exception all give false.
        /// </summary>
        public static bool ValitadeDeliveryTime(string IDPurchase)
        {
            try
            {
                using (var db = new PELNEVOCartEntities())
                {
                    return db.InventoryDetails.Any(e => e.IDInventoryDetail == IDPurchase && e.DeliveryInOneHour == false);
                }
            }
            catch (Exception ex)
            {
                ErrorHandler err = new ErrorHandler();
                // IDSourceApp must be present in appSettings and parse as Int16; otherwise the
                // parse throws inside the catch and escapes the method.
                err.ErrorLog(ex, Int16.Parse(ConfigurationManager.AppSettings["IDSourceApp"]));

                return false;
            }
        }
    }
}
