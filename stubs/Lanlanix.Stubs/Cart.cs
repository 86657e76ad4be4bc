// Stand-in for the maker's cart platform (Lanlanix.BLCart.Cart, .Client): the base cart that the shop's
// checkout overrides, its address, purchase info and a card-payment gateway that answers unpaid unless a
// test's own call approves the purchase. Data lives in the store's SQLite database.
using System;
using System.Collections.Generic;
using System.Configuration;
using System.Xml.Serialization;
using Lanlanix.BLCart.Cart.Client.ClientAddress;
using Lanlanix.BLCart.Cart.Purchase;
using Lanlanix.BLCart.Setting;
using Lanlanix.Shared;
using Lanlanix.Shared.Maps;
using Lanlanix.Shared.Utilities;
using Lanlanix.Shared.Utilities.Emails;

namespace Lanlanix.BLCart.Client
{
    public class Client
    {
        public int IdClient { get; set; }
        public string Email { get; set; }
    }
}

namespace Lanlanix.BLCart.Cart.Client.ClientAddress
{
    public class CartAddress
    {
        public int IdClientAddress { get; set; }
        public int IdClient { get; set; }
        public string Name { get; set; }
        public int IdShop { get; set; }
        public int IdDeliveryMethod { get; set; }
        public int IdDeliveryArea { get; set; }
        public int IdAddressProvince { get; set; }
        public int IdAddressCanton { get; set; }
        public int IdAddressDistrict { get; set; }
        public MapPoint MapPoints { get; set; }
        public int TableNumber { get; set; }
        public string DeliveryMethodName { get; set; }
        public bool IsOpen { get; set; }
        public bool ToSave { get; set; }

        /// <summary>Stores the address as a new row of ClientAddress and keeps its id.</summary>
        public bool saveAddress()
        {
            var rows = Db.Rows("INSERT INTO ClientAddress (IDClient, Name, IDShop, IDDeliveryMethod, IDDeliveryArea, IDProvince, IDCanton, IDDistrict, Latitude, Longitude) " +
                "VALUES (@p0, @p1, @p2, @p3, @p4, @p5, @p6, @p7, @p8, @p9); SELECT last_insert_rowid();",
                IdClient, Name, IdShop, IdDeliveryMethod, IdDeliveryArea, IdAddressProvince, IdAddressCanton, IdAddressDistrict, MapPoints?.Latitude, MapPoints?.Longitude);
            IdClientAddress = Convert.ToInt32(rows[0][0]);
            return IdClientAddress > 0;
        }
    }
}

namespace Lanlanix.BLCart.Cart.Purchase
{
    public enum PurchaseStatus : byte { Created = 1, WaitingForMerchant = 2, Rollback = 3 }

    public class PurchaseInfo
    {
        public CartAddress Address { get; set; }
        public string OrderId { get; set; }
        public decimal Discount { get; set; }
        public bool PurchaseEmailSended { get; set; }
    }
}

namespace Lanlanix.BLCart.Cart
{
    /// <summary>Card-payment gateway stand-in: every purchase is unpaid until a test's own call approves it.</summary>
    public static class CardPayment
    {
        private static readonly HashSet<long> approved = new HashSet<long>();

        public static void Approve(long idPurchase)
        {
            lock (approved) approved.Add(idPurchase);
        }

        internal static bool IsPaid(long idPurchase)
        {
            lock (approved) return approved.Contains(idPurchase);
        }
    }

    [XmlRoot(ElementName = "LanlanixCart", IsNullable = false)]
    public class Cart
    {
        protected long _idPurchase;
        protected bool _isValid = true;
        protected PurchaseInfo _purchaseInfo = new PurchaseInfo();
        protected CartAddress _addedAddress;

        public Guid IdCart { get; set; } = Guid.NewGuid();
        public Lanlanix.BLCart.Client.Client Client { get; set; }
        public PurchaseInfo PurchaseInfo { get => _purchaseInfo; set => _purchaseInfo = value; }
        public List<string> Messages { get; set; } = new List<string>();
        public bool IsValid { get => _isValid; set => _isValid = value; }
        public long IDPurchase { get => _idPurchase; set => _idPurchase = value; }

        [XmlIgnore]
        public string Issues { get; set; }

        [XmlIgnore]
        public Lanlanix.BLCart.Client.Client MyUser => Client;

        public static T LoadCartByXML<T>(string xml)
        {
            return XMLManager.LoadCartByXML<T>(xml);
        }

        public static string getCartXML(Cart cart)
        {
            return XMLManager.GetObjectXMl(cart);
        }

        public static string ReturnBccToGo()
        {
            return ConfigurationManager.AppSettings["CARTPURCHASEBCCTOGO"] ?? "";
        }

        public bool UpdateCartToDB()
        {
            return Db.Execute("INSERT OR REPLACE INTO Cart (IDCart, IDClient, IDShop, CartXML) VALUES (@p0, @p1, @p2, @p3)",
                IdCart.ToString(), Client?.IdClient, _purchaseInfo?.Address?.IdShop, getCartXML(this)) > 0;
        }

        /// <summary>"ADDVAL0002" when the address's shop does not deliver to its area by its method.</summary>
        public List<string> ValidateAddress(CartAddress address)
        {
            var messages = new List<string>();
            if (Db.Rows("SELECT 1 FROM ShopDeliveryArea d JOIN Shop s ON s.IDShop = d.IDShop WHERE s.IsActive = 1 AND d.IDShop = @p0 AND d.IDDeliveryMethod = @p1 AND (@p2 = 0 OR d.IDDeliveryArea = @p2)",
                address.IdShop, address.IdDeliveryMethod, address.IdDeliveryArea).Count == 0)
            {
                messages.Add("ADDVAL0002");
            }
            return messages;
        }

        public virtual bool AddReplaceClientAddress(CartAddress address)
        {
            Messages = ValidateAddress(address);
            if (Messages.Count > 0) return false;
            _purchaseInfo.Address = address;
            return UpdateCartToDB();
        }

        /// <summary>Checks client, address and the purchase row, then fills PurchaseInfo from that row.</summary>
        private void CheckCart()
        {
            Messages = new List<string>();
            if (Client == null || Client.IdClient <= 0) Messages.Add("CARTVAL0030");
            if (_purchaseInfo?.Address == null) Messages.Add("CARTVAL0031");
            var rows = Db.Rows("SELECT OrderId, Discount FROM Purchase WHERE IDPurchase = @p0 AND IDClient = @p1", _idPurchase, Client?.IdClient);
            if (rows.Count == 0)
            {
                Messages.Add("CARTVAL0043");
            }
            else if (_purchaseInfo != null)
            {
                _purchaseInfo.OrderId = Convert.ToString(rows[0][0]);
                _purchaseInfo.Discount = Convert.ToDecimal(rows[0][1] ?? 0m);
            }
            _isValid = Messages.Count == 0;
        }

        public virtual void Checkout(bool pSendEmail)
        {
            CheckCart();
            if (_isValid && pSendEmail) _purchaseInfo.PurchaseEmailSended = SendEmail();
        }

        private void CardCheckout(bool pSendEmail)
        {
            CheckCart();
            if (_isValid && !CardPayment.IsPaid(_idPurchase))
            {
                Messages.Add("CARTVAL0040");
                _isValid = false;
            }
            if (_isValid && pSendEmail) _purchaseInfo.PurchaseEmailSended = SendEmail();
        }

        public virtual void FACCheckout(bool pSendEmail)
        {
            CardCheckout(pSendEmail);
        }

        public virtual void PowerTranzCheckout(bool pSendEmail)
        {
            CardCheckout(pSendEmail);
        }

        public void UpdatePurchaseStatus(long idPurchase, byte status)
        {
            Db.Execute("UPDATE Purchase SET Status = @p1 WHERE IDPurchase = @p0", idPurchase, status);
        }

        public void PurchaseRollback(long idPurchase, int idClient, byte status)
        {
            Db.Execute("UPDATE Purchase SET Status = @p2 WHERE IDPurchase = @p0 AND IDClient = @p1", idPurchase, idClient, status);
        }

        /// <summary>Fills a plain HTML confirmation that keeps the [[PROMOTIONTEXT]] and [[DISCOUNTDISPLAY]] marks.</summary>
        public void generateHtml(ref Emails email)
        {
            email.Body = "<html><body><h1>Order " + _purchaseInfo.OrderId + "</h1>" +
                "<p>[[PROMOTIONTEXT]]</p><table><tr style=\"[[DISCOUNTDISPLAY]]\"><td>Discount</td><td>" + _purchaseInfo.Discount + "</td></tr>" +
                "<tr><td>Delivery</td><td>" + _purchaseInfo.Address?.DeliveryMethodName + "</td></tr></table></body></html>";
        }

        public virtual bool SendEmail()
        {
            var email = new Emails { From = Settings.EmailFrom, Subject = Settings.CARTPURCHASESUBJECT, Smtp = Settings.SMTP, Port = Settings.SmtpPort, IsHtml = true };
            generateHtml(ref email);
            email.To.Add(MyUser.Email);
            return email.sendEmail();
        }
    }

    /// <summary>A cart that, when the merchant did not get the order, mails the order's HTML to the shop.</summary>
    public class CartWithNoMerchantNotification : Cart
    {
        [XmlIgnore]
        public string Attachment { get; set; }

        public bool NotMerchantSendedNotification()
        {
            var email = new Emails { From = Settings.EmailFrom, Smtp = Settings.SMTP, Port = Settings.SmtpPort, IsHtml = true, Body = Attachment };
            email.Subject = "Order " + _purchaseInfo.OrderId + " not received by the merchant";
            email.To.Add(Settings.MerchantNotificationEmail);
            return email.sendEmail();
        }
    }
}
