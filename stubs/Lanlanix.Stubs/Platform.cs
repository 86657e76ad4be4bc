// Stand-in for the maker's cart platform (Lanlanix.BLCart.Setting, .Purchase, .Shop, .Promotion.Coupon,
// .Product): typed settings, purchase flags and status, the nearest shop, the coupon result and the
// platform's product, written from what this project calls. Data lives in the store's SQLite database.
using System;
using System.Configuration;
using System.Linq;
using System.Xml.Serialization;
using Lanlanix.Shared;
using Lanlanix.Shared.Maps;

namespace Lanlanix.BLCart.Setting
{
    public static class Settings
    {
        private static string Get(string key) => ConfigurationManager.AppSettings[key];
        private static bool Flag(string key) => bool.TryParse(Get(key), out var value) && value;

        public static bool AddCloseAnyWay => Flag("AddCloseAnyWay");
        public static bool UseShopExpressSch => Flag("UseShopExpressSch");
        public static string SalonMethodName => Get("SalonMethodName");
        public static int DeliveryMethodToGo => int.Parse(Get("DeliveryMethodToGo") ?? "0");
        public static string EmailFrom => Get("EmailFrom");
        public static string MerchantNotificationEmail => Get("MerchantNotificationEmail");
        public static string CARTPURCHASEBCC => Get("CARTPURCHASEBCC") ?? "";
        public static string CARTPURCHASESUBJECT => Get("CARTPURCHASESUBJECT");
        public static bool CARTPURCHASEISHTML => Flag("CARTPURCHASEISHTML");
        public static bool CARTPURCHASEISSECURE => Flag("CARTPURCHASEISSECURE");
        public static string SMTP => Get("SMTP");
        public static int SmtpPort => int.Parse(Get("SmtpPort") ?? "25");
        public static string SmtpLogin => Get("SmtpLogin");
        public static string SmtpPassword => Get("SmtpPassword");
        public static bool AllowPoolName => Flag("AllowPoolName");
        public static string SmtpPoolName => Get("SmtpPoolName");
    }

    public static class EmailSettings
    {
        public static int PurchasePrimaryDeliveryStatus => int.Parse(ConfigurationManager.AppSettings["PurchasePrimaryDeliveryStatus"] ?? "1");
    }
}

namespace Lanlanix.BLCart.Purchase
{
    public static class PurchaseManager
    {
        public enum PurchaseFlags { SendedToMerchant, PurchaseEmailSended }

        /// <summary>Sets the purchase's flag column named by the flag.</summary>
        public static void UpdateFlags(PurchaseFlags flag, long idPurchase, bool value)
        {
            Db.Execute("UPDATE Purchase SET " + flag + " = @p1 WHERE IDPurchase = @p0", idPurchase, value);
        }

        public static string getDeliveryMethodName(int idDeliveryMethod)
        {
            return Db.Rows("SELECT Name FROM DeliveryMethod WHERE IDDeliveryMethod = @p0", idDeliveryMethod).Select(r => (string)r[0]).FirstOrDefault();
        }
    }

    public static class PurchaseByUser
    {
        public static void UpdatePurchaseDeliverStatus(long idPurchase, int status, string userId, string progId)
        {
            Db.Execute("UPDATE Purchase SET DeliverStatus = @p1, ModifyUserId = @p2, ModifyProgId = @p3 WHERE IDPurchase = @p0", idPurchase, status, userId, progId);
        }
    }
}

namespace Lanlanix.BLCart.Shop
{
    public enum enumShopType : short { Store = 1, Salon = 2 }

    public class NearestShopAndDeliveryAreaResult
    {
        public int IDShop { get; set; }
        public int IDDeliveryArea { get; set; }

        private static NearestShopAndDeliveryAreaResult First(string sql, params object[] args)
        {
            var row = Db.Rows(sql, args).FirstOrDefault();
            return row == null ? new NearestShopAndDeliveryAreaResult()
                : new NearestShopAndDeliveryAreaResult { IDShop = Convert.ToInt32(row[0]), IDDeliveryArea = Convert.ToInt32(row[1] ?? 0) };
        }

        /// <summary>The active shop nearest to the point, with its delivery area.</summary>
        public static NearestShopAndDeliveryAreaResult GetNearestShopAndDeliveryArea(MapPoint point)
        {
            return First("SELECT IDShop, IDDeliveryArea FROM Shop WHERE IsActive = 1 AND Latitude IS NOT NULL " +
                "ORDER BY (Latitude - @p0) * (Latitude - @p0) + (Longitude - @p1) * (Longitude - @p1) LIMIT 1", point.Latitude, point.Longitude);
        }

        /// <summary>The district's delivery area and the first active shop delivering there.</summary>
        public static NearestShopAndDeliveryAreaResult GetNearestShopAndDeliveryAreaByProvinceCantonDistrict(int province, int canton, int district)
        {
            return First("SELECT IFNULL((SELECT MIN(d.IDShop) FROM ShopDeliveryArea d JOIN Shop s ON s.IDShop = d.IDShop WHERE s.IsActive = 1 AND d.IDDeliveryArea = x.IDDeliveryArea), 0), x.IDDeliveryArea " +
                "FROM District x WHERE x.IDProvince = @p0 AND x.IDCanton = @p1 AND x.IDDistrict = @p2", province, canton, district);
        }
    }
}

namespace Lanlanix.BLCart.Promotion.Coupon
{
    public class AddOrDeleteCouponResult
    {
        public string CODE { get; set; }
        public decimal ProductPriceWithDiscount { get; set; }
        public decimal Discount { get; set; }
        public decimal MinPurchaseAmount { get; set; }
        public bool DisplayDiscount { get; set; }
    }
}

namespace Lanlanix.BLCart.Product
{
    [XmlRoot(ElementName = "Product", IsNullable = false)]
    public class Product
    {
        [XmlAttribute]
        public int IDProduct { get; set; }

        [XmlAttribute]
        public string SKU { get; set; }

        [XmlAttribute]
        public string Name { get; set; }
    }
}
