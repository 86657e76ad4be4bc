/*
 * Runs CartCheckoutPrilevo through checkout and its separate send steps. It works against seeded
 * Purchase rows and the services of the StandInServices namespace, whose sent mails are collected
 * in Services.Messages. Seed writes a purchase with both XML payloads and one inventory row under
 * the cart id, then empties the mail list. Each test runs Checkout, FACCheckout or
 * PowerTranzCheckout, or a single send method. It then inspects the Purchase columns, the
 * InventoryDetail rows, cart.Messages and the mails. AssertCheckedOut and AssertNothingSent hold
 * the two end states that most tests reach.
 */
using System;
using System.Collections.Generic;
using System.Configuration;
using System.Linq;
using Lanlanix.BLCart.Cart;
using Lanlanix.BLCart.Cart.Client.ClientAddress;
using Lanlanix.BrivoTia.CartProcess;
using Lanlanix.BrivoTia.ProcessingPurchase;
using StandInServices;
using Lanlanix.Shared.Utilities;
using Xunit;
using BigShot = Lanlanix.BrivoTia.CartProcess.BigShot;

namespace BrivoTia.Tests
{
    public class CheckoutTests : StoreTest
    {
        /// <summary>Purchase row (id, client 5, ORD-id, home delivery to an address with '&' and '#') with or without lines, one inventory row on the cart; clears the sink.</summary>
        private CartCheckoutPrilevo Seed(long id, bool lines = true)
        {
            // The cart is built on purchase id, and its own IdCart differs from it, which lets
            // AssertCheckedOut see the inventory row move from IdCart to id.
            var cart = new CartCheckoutPrilevo(id) { Client = new Lanlanix.BLCart.Client.Client { IdClient = 5, Email = "c@x.com" } };
            cart.PurchaseInfo.Address = new CartAddress { IdDeliveryMethod = 2, DeliveryMethodName = "Express" };
            // With lines false, Details is null, and the merchant tests expect such a purchase not
            // to be sent to the merchant.
            var purchase = new Purchase { UserId = "5", Details = lines ? new List<Detail> { new Detail { Articulo = "A", Cantidad = 2 } } : null };
            // The shipping address carries '&' and '#', so the order XML holds characters that
            // need escaping in XML.
            var order = new BigShot.Purchase { formaEntrega = "ENVIO", direccionEnvio = new BigShot.direccionEnvio { direccion = "Av. 5 & Calle 3, casa #12" }, Details = new List<BigShot.Detail> { new BigShot.Detail { SKU = "A", COUNT = 2, PRECIO = 10 } } };
            // @p0 serves as both the id and the order id suffix, so id 80 gives OrderId ORD-80,
            // the number the mail subject shows.
            Exec("INSERT INTO Purchase (IDPurchase, IDClient, OrderId, PurchaseXML, QualeDexXML) VALUES (@p0, 5, 'ORD-' || @p0, @p1, @p2)", id, XMLManager.GetObjectXMl(purchase), XMLManager.GetObjectXMl(order));
            Exec("INSERT INTO InventoryDetail (IDInventoryDetail, ProductSKU, ShopCode, Quantity) VALUES (@p0, 'A', 'S1', 2)", cart.IdCart.ToString());
            // The mail list is shared and read under the same lock in Mails, and clearing it here
            // makes each test count only its own mails.
            lock (Services.Messages) Services.Messages.Clear();
            return cart;
        }

        private static List<MailMessageRecord> Mails()
        {
            lock (Services.Messages) return Services.Messages.ToList();
        }

        private object Column(string column, long id) => Scalar("SELECT " + column + " FROM Purchase WHERE IDPurchase = @p0", id);

        /// <summary>
        /// IDInventoryDetail is compared as text, so both the purchase id and the cart id are
        /// turned into strings before the lookup.
        /// </summary>
        private long InventoryRows(object idInventoryDetail) =>
            (long)Scalar("SELECT COUNT(*) FROM InventoryDetail WHERE IDInventoryDetail = @p0", idInventoryDetail.ToString());

        /// <summary>The whole checkout went through: rows moved, merchant flag, one customer mail.</summary>
        private void AssertCheckedOut(CartCheckoutPrilevo cart, long id)
        {
            Assert.Empty(cart.Messages);
            Assert.Equal(1L, InventoryRows(id));
            Assert.Equal(0L, InventoryRows(cart.IdCart));
            Assert.Equal(1L, Column("SendedToMerchant", id));
            Assert.Equal(2L, Column("Status", id));
            Assert.Equal(1L, Column("PurchaseEmailSended", id));
            Assert.Equal(5L, Column("DeliverStatus", id));
            var mail = Assert.Single(Mails());
            // The subject joins the order id with the delivery method name that Seed set on the
            // address.
            Assert.Equal("Your order ORD-" + id + " (Express)", mail.Subject);
            Assert.Contains("c@x.com", mail.To);
            Assert.Contains("audit@example.com", mail.To);
            // A method 2 order gets no to-go recipient; SendEmail_ToGoOrder shows that method 3
            // adds them.
            Assert.DoesNotContain("togo1@example.com", mail.To);
            // With no Discount the body contains a hidden row, while the to-go test sets Discount
            // 4 and expects a visible table row.
            Assert.Contains("style=\"display:none;mso-hide:all;\"", mail.Body);
        }

        private void AssertNothingSent(CartCheckoutPrilevo cart, long id, string code)
        {
            Assert.Contains(code, cart.Messages);
            Assert.Empty(Mails());
            Assert.Equal(1L, InventoryRows(cart.IdCart));
            Assert.Equal(0L, Column("SendedToMerchant", id));
            // Status stays 1 and the cart's inventory row stays in place, so a refused checkout
            // leaves the purchase as it was seeded.
            Assert.Equal(1L, Column("Status", id));
        }

        [Fact]
        public void Checkout_MovesInventory_SendsToMerchant_MailsCustomer()
        {
            var cart = Seed(80);
            cart.Checkout(true);
            AssertCheckedOut(cart, 80);
        }

        [Fact]
        public void Checkout_MerchantRefuses_NotifiesShop_StillMailsCustomer()
        {
            // The merchant send fails without lines, so the first mail goes only to the shop and
            // carries the order heading, the customer mail still follows, and Messages stays
            // empty.
            var cart = Seed(81, lines: false);
            cart.Checkout(true);
            Assert.Empty(cart.Messages);
            Assert.Equal(0L, Column("SendedToMerchant", 81));
            Assert.Equal(1L, Column("PurchaseEmailSended", 81));
            Assert.Equal(2L, Column("Status", 81));
            var mails = Mails();
            Assert.Equal(2, mails.Count);
            Assert.Equal(new[] { "orders@example.com" }, mails[0].To);
            Assert.Contains("ORD-81", mails[0].Subject);
            Assert.Contains("<h1>Order ORD-81</h1>", mails[0].Body);
            Assert.Contains("c@x.com", mails[1].To);
        }

        [Fact]
        public void Checkout_MerchantRefusesAndMailFails_RollsBack()
        {
            var cart = Seed(82, lines: false);
            string port = ConfigurationManager.AppSettings["SmtpPort"];
            // SmtpPort is swapped for a port from Servers.FreePort during the checkout only; with
            // it the test expects CARTVAL0033 then CARTVAL0032, Status 3, the mail flag still 0
            // and no mail captured.
            Configure(c => c.AppSettings.Settings["SmtpPort"].Value = Servers.FreePort().ToString());
            try
            {
                cart.Checkout(true);
            }
            finally
            {
                Configure(c => c.AppSettings.Settings["SmtpPort"].Value = port);
            }
            Assert.Equal(new[] { "CARTVAL0033", "CARTVAL0032" }, cart.Messages);
            Assert.Equal(3L, Column("Status", 82));
            Assert.Equal(0L, Column("PurchaseEmailSended", 82));
            Assert.Empty(Mails());
        }

        [Fact]
        public void Checkout_BlockingCode_SendsNothing()
        {
            var cart = Seed(83);
            // The purchase now belongs to client 6 while the cart's client is 5, and checkout
            // stops with CARTVAL0043.
            Exec("UPDATE Purchase SET IDClient = 6");
            cart.Checkout(true);
            AssertNothingSent(cart, 83, "CARTVAL0043");
        }

        [Fact]
        public void FACCheckout_UnpaidSendsNothing_ApprovedChecksOut()
        {
            var cart = Seed(8801);
            // Before CardPayment.Approve the payment is not approved, so FACCheckout stops with
            // CARTVAL0040; after approval the same cart checks out completely.
            cart.FACCheckout(true);
            AssertNothingSent(cart, 8801, "CARTVAL0040");
            CardPayment.Approve(8801);
            cart.FACCheckout(true);
            AssertCheckedOut(cart, 8801);
        }

        [Fact]
        public void PowerTranzCheckout_UnpaidSendsNothing_ApprovedChecksOutAndCompletesRecommended()
        {
            var cart = Seed(8802);
            // Only the recommendation stored under this cart should be completed, and it gets
            // IDPurchase 8802 after approval, while the row for the other cart stays open.
            Exec("INSERT INTO RecommendedProduct (IDClient, IDCart, ProductSKU) VALUES ('5', @p0, 'A'), ('5', 'other', 'B')", cart.IdCart.ToString());
            cart.PowerTranzCheckout(true);
            AssertNothingSent(cart, 8802, "CARTVAL0040");
            Assert.Equal(0L, Scalar("SELECT COUNT(*) FROM RecommendedProduct WHERE IsCompleted = 1"));
            CardPayment.Approve(8802);
            cart.PowerTranzCheckout(true);
            AssertCheckedOut(cart, 8802);
            Assert.Equal("A", Scalar("SELECT group_concat(ProductSKU) FROM RecommendedProduct WHERE IsCompleted = 1 AND IDPurchase = 8802"));
        }

        [Fact]
        public void SendToPrilevo_AcceptsStoredPurchaseWithLines()
        {
            Assert.True(Seed(84).SendToPrilevo());
        }

        [Fact]
        public void SendToBigShot_GetAndPost_ReachOrderService_WrongPasswordFails()
        {
            var cart = Seed(85);
            // The configured password is kept so the finally block can put it back after the wrong
            // one is tried.
            string password = ConfigurationManager.AppSettings["BigShotPassword"];
            Assert.True(cart.SendToBigShot());
            Assert.True(cart.SendToBigShotPOST());
            // Issues stays null after two successful sends, and each failed send leaves a 401 in
            // it, so the test clears Issues between the two calls.
            Assert.Null(cart.Issues);
            Configure(c => c.AppSettings.Settings["BigShotPassword"].Value = "wrong");
            try
            {
                Assert.False(cart.SendToBigShot());
                Assert.Contains("401", cart.Issues);
                cart.Issues = null;
                Assert.False(cart.SendToBigShotPOST());
                Assert.Contains("401", cart.Issues);
            }
            finally
            {
                Configure(c => c.AppSettings.Settings["BigShotPassword"].Value = password);
            }
        }

        [Fact]
        public void SendEmail_ToGoOrder_AddsToGoBcc()
        {
            var cart = Seed(86);
            // Method 3 makes this a to-go order, which adds both to-go recipients to the customer
            // and the remaining copy.
            cart.PurchaseInfo.Address.IdDeliveryMethod = 3;
            cart.PurchaseInfo.OrderId = "ORD-86";
            cart.PurchaseInfo.Discount = 4;
            Assert.True(cart.SendEmail());
            var mail = Assert.Single(Mails());
            // The key a != customer is false only for the customer, so OrderBy puts the customer
            // first, and being a stable sort it keeps the rest in their original order.
            Assert.Equal(new[] { "c@x.com", "togo1@example.com", "togo2@example.com", "audit@example.com" }, mail.To.OrderBy(a => a != "c@x.com").ToArray());
            Assert.Equal("Your order ORD-86 (Express)", mail.Subject);
            Assert.Contains("style=\"display:table-row\"", mail.Body);
        }
    }
}
