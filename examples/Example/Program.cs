/*
 * Rebuilds the demo SQLite database from schema.sql plus a small seed, then prints one catalog
 * query and one inventory query. Both queries go through library classes that open their own
 * connections from the same "PELNEVOCartEntities" connection string, so the seeding connection is
 * closed before either runs. Each run starts from an empty database file.
 */
using System;
using System.Configuration;
using System.Data.SQLite;
using System.IO;
using Lanlanix.BrivoTia.Inventory;

// Makes the store's database from schema.sql at the path App.config names, adds a few shops, products
// and stock rows, then prints one category's products and an inventory check of two SKUs for a shop.
var builder = new SQLiteConnectionStringBuilder(ConfigurationManager.ConnectionStrings["PELNEVOCartEntities"].ConnectionString);
// Deleting the file first gives every run a fresh database, so the fixed primary keys in the seed
// never collide with an earlier run; File.Delete does nothing when the file is absent.
File.Delete(builder.DataSource);
using (var connection = new SQLiteConnection(builder.ConnectionString))
{
    // The using block closes this connection before the queries below open their own.
    connection.Open();
    // One command runs the whole schema and then the seed; the unnamed-column inserts take their
    // column order from schema.sql.
    new SQLiteCommand(File.ReadAllText(Path.Combine(AppContext.BaseDirectory, "Model", "schema.sql")) + @"
        INSERT INTO Shop (IDShop, ShopCode, Alias) VALUES (1, 'CEN', 'Centro'), (2, 'NOR', 'Norte');
        INSERT INTO ProductCategory (IDProductCategory, Name) VALUES (10, 'Pain relief'), (20, 'Vitamins');
        INSERT INTO Product (IDProduct, SKU, Name, BasePrice, Taxes) VALUES
            (1, 'ASP-500', 'Aspirin 500mg', 4.50, 0.59), (2, 'IBU-400', 'Ibuprofen 400mg', 6.00, 0.78), (3, 'VIT-C', 'Vitamin C', 8.25, 1.07);
        INSERT INTO ProductByCategory VALUES (1, 10), (2, 10), (3, 20);
        INSERT INTO Inventory VALUES ('CEN', 'ASP-500', 3), ('NOR', 'ASP-500', 10), ('NOR', 'IBU-400', 2);", connection).ExecuteNonQuery();
}

Console.WriteLine("Products of category 10 at shop 1:");
// The 10 and the 1 are the category and the shop named in the heading above.
foreach (var product in new Lanlanix.BrivoTia.Product.Product().GetAllReducedProductsByFilter(10, 1))
{
    Console.WriteLine($"  {product.SKU,-8} {product.Name,-16} {product.PriceWithTaxes,6}  available: {product.IsAvailable}  at shop: {product.IsShopAvailable}");
}

Console.WriteLine("Inventory of ASP-500 x5 and IBU-400 x1 for shop 1:");
// In the seed, shop 1 is CEN with 3 of ASP-500 and no IBU-400, while NOR holds 10 of ASP-500 and 2
// of IBU-400. Neither requested line can therefore be filled from shop 1 alone.
foreach (var row in InventoryResponse.GetProductInventoryII(1, 0, 2, "ASP-500,IBU-400", "5,1"))
{
    Console.WriteLine($"  {row.Sku,-8} in stock: {row.ThereIsInventory}  total: {row.ProductTotalQuantity}  one shop: {row.AllInSameShop}  one hour: {row.DeliveryInOneHour}");
    // Each detail line is one shop's share of that SKU's quantity.
    foreach (var detail in row.InventoryDetailList)
    {
        Console.WriteLine($"    {detail.Quantity} from {detail.ShopCode}");
    }
}
