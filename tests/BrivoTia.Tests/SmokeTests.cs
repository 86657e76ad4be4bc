using System.Linq;
using Lanlanix.BrivoTia.Inventory;
using Xunit;

namespace BrivoTia.Tests
{
    public class SmokeTests : StoreTest
    {
        [Fact]
        public void ListsCategoryAndChecksInventory()
        {
            Exec("INSERT INTO Shop (IDShop, ShopCode, Alias) VALUES (1, 'S1', 'Centro'), (2, 'S2', 'Norte')");
            Exec("INSERT INTO Product (IDProduct, SKU, Name, BasePrice) VALUES (1, 'A', 'Aspirina', 10), (2, 'B', 'Bandas', 5)");
            Exec("INSERT INTO ProductCategory (IDProductCategory, Name) VALUES (3, 'Dolor')");
            Exec("INSERT INTO ProductByCategory VALUES (1, 3)");
            Exec("INSERT INTO Inventory VALUES ('S1', 'A', 2), ('S2', 'A', 5), ('S2', 'B', 1)");
            var products = new Lanlanix.BrivoTia.Product.Product().GetAllReducedProductsByFilter(3, 1);
            Assert.Equal("Aspirina", Assert.Single(products).Name);
            Assert.Equal("Dolor", products[0].Categories.Single().Name);
            var rows = InventoryResponse.GetProductInventory(1, 0, 2, "A,B", "3,1", "cart-1");
            Assert.Equal(2, rows.Count);
            Assert.Equal(2, rows[0].InventoryDetailList.Count);
            Assert.Equal(2L, Scalar("SELECT COUNT(*) FROM TempInventory WHERE IDCart = 'cart-1' AND ProductSKU = 'A'"));
        }
    }
}
