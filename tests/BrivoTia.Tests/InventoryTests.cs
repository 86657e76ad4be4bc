/*
 * Checks the static allocation and cleanup methods of InventoryResponse,
 * InventoryDetail.ValitadeDeliveryTime and DeletedProductCartWithoutInventory against two shops
 * with stock. Seed also places a hold by another cart in TempInventory, so the free stock at S2 is
 * its stock less that hold. Rows flattens a cart's TempInventory or InventoryDetail rows into one
 * sorted string, and Detail does the same for a returned allocation, so a single string assertion
 * covers a whole split. GetProductInventory is checked for writing and replacing holds.
 * GetProductsInventoryWithoutInventory and GetProductInventoryII are checked for leaving the
 * tables untouched.
 */
using System.Linq;
using Lanlanix.BrivoTia.Inventory;
using Xunit;

namespace BrivoTia.Tests
{
    public class InventoryTests : StoreTest
    {
        // Shop 1 (S1) has 2 A and 4 B; shop 2 (S2) has 5 A, of which another cart holds 2.
        private void Seed()
        {
            // Points is stored as text and the coordinates come back as floats, as
            // GetInventoryShopsPoints shows.
            Exec("INSERT INTO Shop (IDShop, ShopCode, Alias, Latitude, Longitude, Points, URL) VALUES (1, 'S1', 'Centro', 9.9, -84.1, '10', 'u1'), (2, 'S2', 'Norte', 10.5, -84.5, '20', 'u2')");
            // Only B and C are SoldByBox, so GetBoxInventorySkus on "A,B" returns just B.
            Exec("INSERT INTO Product (IDProduct, SKU, Name, SoldByBox) VALUES (1, 'A', 'Aspirina', 0), (2, 'B', 'Bandas', 1), (3, 'C', 'Crema', 1)");
            Exec("INSERT INTO Inventory VALUES ('S1', 'A', 2), ('S2', 'A', 5), ('S1', 'B', 4)");
            // The other cart holds 2 of S2's 5 A, leaving 3 free there.
            Exec("INSERT INTO TempInventory (IDCart, ProductSKU, ShopCode, Quantity) VALUES ('other', 'A', 'S2', 2)");
        }

        /// <summary>
        /// The ORDER BY 1 subquery makes group_concat join rows in a fixed order, and
        /// InventoryDetail rows gain DeliveryInOneHour as a fourth field.
        /// </summary>
        private string Rows(string table, string cart) => (string)Scalar("SELECT group_concat(r, ',') FROM (SELECT ProductSKU || ':' || ShopCode || ':' || Quantity" +
            (table == "InventoryDetail" ? " || ':' || DeliveryInOneHour" : "") + " AS r FROM " + table + " WHERE " + (table == "InventoryDetail" ? "IDInventoryDetail" : "IDCart") +
            " = @p0 ORDER BY 1)", cart);

        private static string Detail(InventoryResponse r) => string.Join(",", r.InventoryDetailList.Select(d => d.ProductSKU + ":" + d.ShopCode + ":" + d.Quantity));

        [Fact]
        public void GetProductInventoryAllocatesShopFirstAndReplacesTheCartsHolds()
        {
            Seed();
            // Shop 1 is the requested shop, and SKUs and quantities come as parallel comma
            // separated lists, so A asks for 4 and B for 1.
            var rows = InventoryResponse.GetProductInventory(1, 0, 2, "A,B", "4,1", "c1");
            // A, split: no shop covers 4, so 2 at the requested shop first, though S2 has 3 free (5 less the other cart's 2), then 2 at S2.
            var a = rows[0];
            // ProductTotalQuantity 5 is A's free stock (2 at S1 plus 5 less 2 at S2), and the 4
            // asked needs two shops, which clears AllInSameShop and DeliveryInOneHour.
            Assert.Equal(("A", true, false, false, 5, 4), (a.Sku, a.ThereIsInventory, a.AllInSameShop, a.DeliveryInOneHour, a.ProductTotalQuantity, a.InventoryQuantity));
            Assert.Equal("A:S1:2,A:S2:2", Detail(a));
            var b = rows[1];
            // S1 alone covers B's 1, so B is in one shop and can be delivered within the hour.
            Assert.Equal(("B", true, true, true, 4, 1), (b.Sku, b.ThereIsInventory, b.AllInSameShop, b.DeliveryInOneHour, b.ProductTotalQuantity, b.InventoryQuantity));
            Assert.Equal("B:S1:1", Detail(b));
            // Committed: read through another connection.
            Assert.Equal("A:S1:2,A:S2:2,B:S1:1", Rows("TempInventory", "c1"));
            // The fourth field is 1 on rows from the requested shop S1 and 0 on the S2 row.
            Assert.Equal("A:S1:2:1,A:S2:2:0,B:S1:1:1", Rows("InventoryDetail", "c1"));

            // More than all stock: everything available is held, no inventory; the first holds are replaced.
            a = Assert.Single(InventoryResponse.GetProductInventory(1, 0, 2, "A", "9", "c1"));
            Assert.Equal((false, false, false, 5, 5), (a.ThereIsInventory, a.AllInSameShop, a.DeliveryInOneHour, a.ProductTotalQuantity, a.InventoryQuantity));
            Assert.Equal("A:S1:2,A:S2:3", Rows("TempInventory", "c1"));
            Assert.Equal("A:S1:2:1,A:S2:3:0", Rows("InventoryDetail", "c1"));
            Assert.Equal("A:S2:2", Rows("TempInventory", "other"));
        }

        [Fact]
        public void WithoutInventoryAndInventoryIIWriteNothing()
        {
            Seed();
            // A asks 6 of its 5 free, so A comes back without inventory and is the only row
            // returned; B, which S1 covers, does not appear.
            var a = Assert.Single(InventoryResponse.GetProductsInventoryWithoutInventory(1, 0, 2, "A,B", "6,1", "c1"));
            Assert.Equal(("A", false, 5, 5), (a.Sku, a.ThereIsInventory, a.ProductTotalQuantity, a.InventoryQuantity));

            // This call takes no cart id, and the counts below show it wrote no holds.
            var rows = InventoryResponse.GetProductInventoryII(1, 0, 2, "A,B", "3,1");
            Assert.Equal(new[] { "A", "B" }, rows.Select(r => r.Sku));
            Assert.Equal((true, true, 5), (rows[0].ThereIsInventory, rows[0].AllInSameShop, rows[0].ProductTotalQuantity));
            // S2 covers the 3 alone, so all of it comes from there.
            Assert.Equal("A:S2:3", Detail(rows[0]));
            // The one remaining TempInventory row is Seed's hold, so neither call wrote to
            // TempInventory or InventoryDetail.
            Assert.Equal(1L, Scalar("SELECT COUNT(*) FROM TempInventory"));
            Assert.Equal(0L, Scalar("SELECT COUNT(*) FROM InventoryDetail"));
        }

        [Fact]
        public void DeleteProductInventotyByIDCartTellsWhetherTheCartHadHolds()
        {
            Seed();
            // True when the cart had holds to delete, and false on a second call that finds none.
            Assert.True(InventoryResponse.DeleteProductInventotyByIDCart("other"));
            Assert.Equal(0L, Scalar("SELECT COUNT(*) FROM TempInventory"));
            Assert.False(InventoryResponse.DeleteProductInventotyByIDCart("other"));
        }

        [Fact]
        public void GetBoxInventorySkusAndShopsPoints()
        {
            Seed();
            Assert.Equal("B", InventoryResponse.GetBoxInventorySkus("A,B"));
            // c1 holds nothing, so no shop is returned.
            Assert.Empty(InventoryResponse.GetInventoryShopsPoints("c1", 0));
            // Only S2 has the 3 A held for the cart.
            Exec("INSERT INTO TempInventory (IDCart, ProductSKU, ShopCode, Quantity) VALUES ('c2', 'A', 'S2', 3)");
            var shop = Assert.Single(InventoryResponse.GetInventoryShopsPoints("c2", 0));
            Assert.Equal(("Norte", 10.5f, -84.5f, "20", "u2"), (shop.Alias, shop.Latitude, shop.Longitude, shop.Points, shop.URL));
        }

        [Fact]
        public void ValitadeDeliveryTimeIsTrueWhenARowIsNotOneHour()
        {
            // Cart 7 mixes a one-hour row with a non one-hour row and returns true; cart 8 has
            // only one-hour rows and cart 9 has none, and both return false.
            Exec("INSERT INTO InventoryDetail (IDInventoryDetail, ProductSKU, ShopCode, Quantity, DeliveryInOneHour) VALUES ('7', 'A', 'S1', 1, 1), ('7', 'A', 'S2', 1, 0), ('8', 'A', 'S1', 1, 1)");
            Assert.True(InventoryDetail.ValitadeDeliveryTime("7"));
            Assert.False(InventoryDetail.ValitadeDeliveryTime("8"));
            Assert.False(InventoryDetail.ValitadeDeliveryTime("9"));
        }

        [Fact]
        public void AddDeletedProductCartWithoutInventoryStoresTheRequest()
        {
            var request = new DeletedProductCartWithoutInventory { IDClient = 5, ProductSku = "A", Quantity = 3, StockQuantity = 1, IDCart = "c1", SendNotification = true, MaximumNoticePeriod = 7 };
            // The method runs on an empty instance with the request passed in, and the stored row
            // shows SendNotification as 1 and WS in both create columns.
            Assert.True(new DeletedProductCartWithoutInventory().AddDeletedProductCartWithoutInventory(request));
            Assert.Equal("5|A|3|1|c1|1|7|WS|WS", Scalar("SELECT IDClient || '|' || ProductSku || '|' || Quantity || '|' || StockQuantity || '|' || IDCart || '|' || " +
                "SendNotification || '|' || MaximumNoticePeriod || '|' || CreateUserId || '|' || CreateProgId FROM DeletedProductCartWithoutInventory"));
        }
    }
}
