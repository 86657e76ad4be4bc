/*
 * Tests the purchase, survey, inventory and discount calls against the per-test SQLite database,
 * seeding rows with Exec and checking them with Scalar. Calls that fail by logging are run through
 * Logged, which captures what they write to stderr, so one test can check both the message and the
 * returned value.
 */
using System;
using System.Collections.Generic;
using System.IO;
using Lanlanix.BrivoTia.CartProcess;
using Lanlanix.BrivoTia.ProcessingPurchase;
using Lanlanix.BrivoTia.srv_Discount;
using Newtonsoft.Json.Linq;
using Lanlanix.Shared.Utilities;
using Xunit;
using BigShotPurchase = Lanlanix.BrivoTia.CartProcess.BigShot.Purchase;
using CartPurchase = Lanlanix.BrivoTia.CartProcess.Purchase;
using NPS = Lanlanix.BrivoTia.NPS.NPS;

namespace BrivoTia.Tests
{
    public class PurchaseTests : StoreTest
    {
        /// <summary>
        /// Seeds one cart discount row with DescConvenio fixed at 0; the parameters are the cart
        /// id, the article, DescCorporativo and DescProveedor, in that order.
        /// </summary>
        private const string AddDiscount = "INSERT INTO TempGiftCertificateProductDiscount (IDCart, Articulo, DescConvenio, DescCorporativo, DescProveedor, CreateDate) VALUES (@p0, @p1, 0, @p2, @p3, '2024-01-01')";

        /// <summary>Runs the call with stderr captured and answers what it logged.</summary>
        private static string Logged(Action call)
        {
            var stderr = Console.Error;
            var log = new StringWriter();
            Console.SetError(log);
            // Restoring in finally keeps stderr redirected for no later test, even if the call
            // throws.
            try { call(); } finally { Console.SetError(stderr); }
            return log.ToString();
        }

        [Fact]
        public void SaveNPSStoresTheScoreOrLogsAndAnswersFalse()
        {
            Assert.True(NPS.SaveNPS(new NPS { UserId = "u1", Npsvalue = 9 }));
            // No comment was given, so the stored comment is expected to be N/A.
            Assert.Equal("u1 N/A 9", Scalar("SELECT UserId || ' ' || Comment || ' ' || Value FROM NPS"));
            Exec("DROP TABLE NPS");
            bool saved = true;
            // Dropping the table makes the insert fail. saved starts true, so the next assert
            // proves that false was really returned and not just left over.
            Assert.Contains("no such table: NPS", Logged(() => saved = NPS.SaveNPS(new NPS { UserId = "u1", Npsvalue = 3 })));
            Assert.False(saved);
        }

        [Fact]
        public void GetPurchaseByIDPurchaseReadsBothStoredForms()
        {
            var purchase = new CartPurchase
            {
                UserId = "u1",
                Details = new List<Detail> { new Detail { Articulo = "SKU-001", Cantidad = 2, Precio = 10 } },
                WaysToPay = new List<WayToPay> { new WayToPay { FormaPago = "TC", Monto = 20 } }
            };
            // Row 7 carries both XML forms, and each reader below must pick its own one out of the
            // same row.
            Exec("INSERT INTO Purchase (IDPurchase, PurchaseXML, QualeDexXML) VALUES (7, @p0, @p1)", XMLManager.GetObjectXMl(purchase), XMLManager.GetObjectXMl(new BigShotPurchase { total = 20, nombre = "Ana" }));

            var read = CartPurchase.GetPurchaseByIDPurchase(7);
            Assert.Equal("u1", read.UserId);
            Assert.Equal(("SKU-001", 2, 10.0), (read.Details[0].Articulo, read.Details[0].Cantidad, read.Details[0].Precio));
            Assert.Equal(("TC", 20.0), (read.WaysToPay[0].FormaPago, read.WaysToPay[0].Monto));
            var unknown = CartPurchase.GetPurchaseByIDPurchase(8);
            // An unknown id gives back an object with empty fields instead of null; reading UserId
            // off a null object would throw.
            Assert.True(unknown.UserId == null && unknown.Details == null);

            var json = JObject.Parse(CartPurchase.GetPurchaseByIDPurchaseJson(7));
            Assert.Equal(("u1", "SKU-001", "TC"), ((string)json["UserId"], (string)json["Details"][0]["Articulo"], (string)json["WaysToPay"][0]["FormaPago"]));

            var bigShot = BigShotPurchase.GetPurchaseByIDPurchase(7);
            Assert.Equal((20.0, "Ana"), (bigShot.total, bigShot.nombre));
        }

        [Fact]
        public void ChangeInventoryDetailIDMovesOnlyTheCartRows()
        {
            // Cart c1 has two rows and c2 has one, so a move that ignored the id filter would be
            // visible in the c2 count.
            Exec("INSERT INTO InventoryDetail (IDInventoryDetail, ProductSKU, ShopCode, Quantity) VALUES ('c1', 'A', 'S1', 2), ('c1', 'B', 'S1', 1), ('c2', 'A', 'S1', 1)");
            Assert.True(CartPurchase.ChangeInventoryDetailID(7, "c1"));
            // The numeric purchase id 7 is stored as the text '7'.
            Assert.Equal("A,B", Scalar("SELECT group_concat(ProductSKU) FROM (SELECT ProductSKU FROM InventoryDetail WHERE IDInventoryDetail = '7' ORDER BY ProductSKU)"));
            Assert.Equal(1L, Scalar("SELECT COUNT(*) FROM InventoryDetail WHERE IDInventoryDetail = 'c2'"));
            // Cart c3 has no rows, so nothing is moved and false is returned.
            Assert.False(CartPurchase.ChangeInventoryDetailID(8, "c3"));
        }

        [Fact]
        public void SavePurchaseRatingStoresTheRating()
        {
            Assert.True(CartCheckoutPrilevo.SavePurchaseRating(new Lanlanix.BrivoTia.Purchase.SurveyPurchaseRating
                { InvoiceNumber = "F1", PurchaseRating = 4, ShippingRating = 5, UserIdentification = "ID1", Source = "APP" }));
            // The PurchaseRating property is stored in the PurchaseRating1 column.
            Assert.Equal("F1 4 5 ID1 APP", Scalar("SELECT InvoiceNumber || ' ' || PurchaseRating1 || ' ' || ShippingRating || ' ' || UserIdentification || ' ' || Source FROM PurchaseRating"));
        }

        [Fact]
        public void GiftCertificateGivesTheDiscountedTotalOrItsCode()
        {
            var cart = Guid.NewGuid();
            Exec("INSERT INTO Product (IDProduct, SKU, Name, BasePrice) VALUES (1, 'SKU-001', 'Aspirina', 40)");
            Exec("INSERT INTO GiftCertificate (Code, MinPurchaseAmount) VALUES ('GC1', 15)");
            Exec(AddDiscount, cart.ToString(), "SKU-001", 5, 2.5);

            var coupon = CartCheckoutPrilevo.ValidateAddGiftCertificateCuponToCart(cart, "GC1", "SKU-001", 1, 0, 2);
            // The expected numbers fit the seeded 5% corporate and 2.5% supplier discounts on
            // twice the base price of 40. That is 7.5% of 80, so 6 off, leaving 74. CODE stays
            // null when the certificate is applied.
            Assert.Equal((null, 74m, 6m, 15m, true), (coupon.CODE, coupon.ProductPriceWithDiscount, coupon.Discount, coupon.MinPurchaseAmount, coupon.DisplayDiscount));
            // For a code with no GiftCertificate row, only a result code comes back.
            Assert.Equal("CUPVAL0001", CartCheckoutPrilevo.ValidateAddGiftCertificateCuponToCart(cart, "GC2", "SKU-001", 1, 0, 2).CODE);
        }

        [Fact]
        public void GetProductsDiscountReplacesTheCartRowsOrLogs()
        {
            var cart = Guid.NewGuid();
            Exec(AddDiscount, cart.ToString(), "SKU-001", 1, 1);
            Exec(AddDiscount, "other", "SKU-001", 1, 1);

            Assert.True(CartCheckoutPrilevo.GetProductsDiscount(cart.ToString(), new List<InfoArticulo> { new InfoArticulo { Articulo = "SKU-001" }, new InfoArticulo { Articulo = "SKU-002" } }));
            // The seeded row of 1 and 1 for SKU-001 has been replaced by the values from the
            // discount URL, which the test HTTP server answers. SKU-002 has been added.
            Assert.Equal("SKU-001 0 5 2.5,SKU-002 1 10 0", Scalar("SELECT group_concat(r) FROM (SELECT Articulo || ' ' || DescConvenio || ' ' || DescCorporativo || ' ' || DescProveedor AS r " +
                "FROM TempGiftCertificateProductDiscount WHERE IDCart = @p0 ORDER BY Articulo)", cart.ToString()));
            // Rows that belong to another cart are left alone.
            Assert.Equal(1L, Scalar("SELECT COUNT(*) FROM TempGiftCertificateProductDiscount WHERE IDCart = 'other'"));
            var read = CartCheckoutPrilevo.GETProductDiscountFromDB("", 0, "SKU-002", cart);
            Assert.Equal(("SKU-002", 10f, 0f), (read.Articulo, read.DescCorporativo, read.DescProveedor));

            bool ok = true;
            Assert.Contains("no articles", Logged(() => ok = CartCheckoutPrilevo.GetProductsDiscount(cart.ToString(), new List<InfoArticulo>())));
            Assert.False(ok);
            // The empty list is refused before anything is removed, so the cart keeps both of its
            // rows.
            Assert.Equal(2L, Scalar("SELECT COUNT(*) FROM TempGiftCertificateProductDiscount WHERE IDCart = @p0", cart.ToString()));
        }
    }
}
