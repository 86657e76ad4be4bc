/*
 * Checks the catalog queries of the Product class, used here as Catalog, and the static Exchange
 * and RedemptionRule lookups against seeded rows. Most tests call Seed first, which creates three
 * products, a child category under a parent, one product type, one attribute, one image and stock
 * at shop S2 only. Each test then checks which products the filter, brand, phonetic and molecule
 * queries return. It also checks how each reduced product is filled: taxed price, category with
 * parent name, attributes, types, images and per-shop availability. The exchange and redemption
 * tests seed their own tables and check matching by date and by name.
 */
using System;
using System.Linq;
using Lanlanix.BrivoTia.Exchange;
using Xunit;
using Catalog = Lanlanix.BrivoTia.Product.Product;

namespace BrivoTia.Tests
{
    public class CatalogTests : StoreTest
    {
        private readonly Catalog catalog = new Catalog();

        // Aspirina (brand 7) and Bayaspirina (brand 8) share an ingredient and category; Curitas is not for sale.
        private void Seed()
        {
            Exec("INSERT INTO Shop (IDShop, ShopCode) VALUES (1, 'S1'), (2, 'S2')");
            // Aspirina's base 10 plus taxes 1.3 gives the PriceWithTaxes of 11.3 checked below,
            // and Curitas has NotForSale 1, so the for-sale searches drop it while the APIS search
            // keeps it.
            Exec("INSERT INTO Product (IDProduct, SKU, Name, BasePrice, Taxes, IDProductBrand, ActiveIngredient, NotForSale) VALUES " +
                "(1, 'A', 'Aspirina', 10, 1.3, 7, 'AAS', 0), (2, 'B', 'Bayaspirina', 20, 0, 8, 'AAS', 0), (3, 'C', 'Curitas', 5, 0, 7, NULL, 1)");
            // Category 3 (Dolor) refers to 1 in its last column, and the test expects Salud as its
            // ParentName.
            Exec("INSERT INTO ProductCategory VALUES (1, 'Salud', 0), (3, 'Dolor', 1)");
            Exec("INSERT INTO ProductByCategory VALUES (1, 3), (2, 3), (3, 1)");
            Exec("INSERT INTO ProductType VALUES (5, 'Medicamento')");
            Exec("INSERT INTO ProductByProductType VALUES (1, 5)");
            // Attribute A-500 of product 1 carries 2, and the expected 13.3 equals the product's
            // 10 plus this 2 plus taxes 1.3.
            Exec("INSERT INTO ProductAttribute VALUES (9, 1, 'A-500', '500 mg', 2, 'Tabletas')");
            Exec("INSERT INTO ProductImage VALUES (1, 'frente', 'http://img/a.png')");
            // Stock exists only at S2 (5 of A, 1 of A-500, 1 of B), so every availability question
            // at shop 1 comes out false.
            Exec("INSERT INTO Inventory VALUES ('S2', 'A', 5), ('S2', 'A-500', 1), ('S2', 'B', 1)");
        }

        [Fact]
        public void ListsProductsByCategoryProductAndTop()
        {
            Seed();
            // Category 3 at shop 2 returns both Dolor products, Aspirina first, and Curitas in
            // category 1 is not among them.
            var products = catalog.GetAllReducedProductsByFilter(3, 2);
            Assert.Equal(new[] { "Aspirina", "Bayaspirina" }, products.Select(p => p.Name));
            var a = products[0];
            Assert.Equal(11.3m, a.PriceWithTaxes);
            Assert.Equal(7, a.IDProductBrand);
            var category = Assert.Single(a.Categories);
            Assert.Equal(("Dolor", 3, "Salud"), (category.Name, category.IDProductCategory, category.ParentName));
            var attribute = Assert.Single(a.ProductAttributes);
            Assert.Equal(("A-500", "500 mg", 13.3m, true), (attribute.SKU, attribute.Name, attribute.PriceWithTaxes, attribute.IsAvailable));
            var type = Assert.Single(a.ProductTypes);
            Assert.Equal((5, "Medicamento"), ((int)type.IDProductType, type.Name));
            Assert.Equal("http://img/a.png", Assert.Single(a.ProductImages).URL);

            // With the fourth argument 2 only product 2 (SKU B) is returned, and FilterTop 1 keeps
            // just the first of the two Dolor products; the unknown category 99 yields an empty
            // list.
            Assert.Equal("B", Assert.Single(catalog.GetAllReducedProductsByFilter(0, 2, 0, 2)).SKU);
            Assert.Equal("A", Assert.Single(catalog.GetAllReducedProductsByFilter(3, 2, FilterTop: 1)).SKU);
            Assert.Empty(catalog.GetAllReducedProductsByFilter(99));
        }

        [Fact]
        public void ProductIsUnavailableAtAShopWithoutItsStock()
        {
            Seed();
            // Shop 1 has no Inventory row for A, so IsShopAvailable and IsAvailable are both
            // false, while the same query at shop 2 reports A available.
            var atShop1 = Assert.Single(catalog.GetAllReducedProductsByFilter(0, 1, 0, 1));
            Assert.False(atShop1.IsShopAvailable);
            Assert.False(atShop1.IsAvailable);
            Assert.True(Assert.Single(catalog.GetAllReducedProductsByFilter(0, 2, 0, 1)).IsAvailable);
        }

        [Fact]
        public void ListsOnlyTheGivenBrands()
        {
            Seed();
            // Brands arrive as a comma separated string, and "8, 7" still matches both brands
            // despite the space.
            Assert.Equal("B", Assert.Single(catalog.GetAllActiveReducedProductByCategoryAndBrand("8", 3)).SKU);
            Assert.Equal(2, catalog.GetAllActiveReducedProductByCategoryAndBrand("8, 7", 3).Count);
        }

        [Fact]
        public void PhoneticSearchFindsSoundAlikesForSaleInTheCategory()
        {
            Seed();
            // "asperina" is spelled differently from Aspirina and still matches it alone;
            // Bayaspirina is not matched.
            var found = Assert.Single(catalog.GetProductsByPhoneticSearch("asperina"));
            Assert.Equal("Aspirina", found.Name);
            Assert.Equal("Dolor", found.Categories.Single().Name);
            // The second argument limits the search to a category: 3 (Dolor) keeps Aspirina and 1
            // (Salud) drops it.
            Assert.Single(catalog.GetProductsByPhoneticSearch("asperina", 3));
            Assert.Empty(catalog.GetProductsByPhoneticSearch("asperina", 1));
            Assert.Empty(catalog.GetProductsByPhoneticSearch("zorro"));
            // "curitaz" would reach Curitas, but Curitas is not for sale, so the plain search
            // returns nothing.
            Assert.Empty(catalog.GetProductsByPhoneticSearch("curitaz"));
        }

        [Fact]
        public void PhoneticSearchLinkKeepsToTheProductType()
        {
            Seed();
            // The second argument is the product type, and only Aspirina is linked to type 5.
            Assert.Equal("A", Assert.Single(catalog.PhoneticSearchReducedProductLink("asperina", 5)).SKU);
            Assert.Empty(catalog.PhoneticSearchReducedProductLink("asperina", 6));
        }

        [Fact]
        public void PhoneticSearchApisIncludesProductsNotForSale()
        {
            Seed();
            // Curitas belongs only to category 1, so the APIS search finds it with 1 and not with
            // 3.
            var found = Assert.Single(catalog.GetProductsByPhoneticSearchAPIS("curitaz", 1));
            Assert.True(found.NotForSale);
            Assert.Empty(catalog.GetProductsByPhoneticSearchAPIS("curitaz", 3));
        }

        [Fact]
        public void MoleculeListsTheOtherProductsWithTheSameIngredient()
        {
            Seed();
            // A and B share the ingredient AAS, so A's molecule list holds B but not A itself; C
            // has a NULL ingredient and matches nothing.
            var other = Assert.Single(catalog.GetMolecule("A"));
            Assert.Equal((2, "B", "Bayaspirina"), (other.IDProduct, other.SKU, other.Name));
            Assert.Empty(catalog.GetMolecule("C"));
        }

        [Fact]
        public void ListsOnlyTheExchangesRunningToday()
        {
            // The dates are relative to today's local date, so only NOW spans today: OLD ends
            // yesterday and NEXT starts tomorrow, and both are left out.
            Exec("INSERT INTO Exchange (IDExchange, Code, StartDate, EndDate, URL) VALUES " +
                "(1, 'NOW', date('now', 'localtime', '-1 day'), date('now', 'localtime', '+1 day'), 'http://x/now'), " +
                "(2, 'OLD', date('now', 'localtime', '-9 day'), date('now', 'localtime', '-1 day'), NULL), " +
                "(3, 'NEXT', date('now', 'localtime', '+1 day'), date('now', 'localtime', '+9 day'), NULL)");
            // Image rows are keyed by exchange id, so only image 1 belongs to the listed exchange,
            // and OLD's image never appears.
            Exec("INSERT INTO ExchangeImage VALUES (1, 'banner', 'http://x/now.png'), (2, 'old', 'http://x/old.png')");
            var exchange = Assert.Single(Exchange.GetAllExchanges());
            Assert.Equal(("NOW", "http://x/now"), (exchange.Code, exchange.URL));
            Assert.Equal((DateTime.Today.AddDays(-1), DateTime.Today.AddDays(1)), (exchange.StartDate, exchange.EndDate));
            Assert.Equal("http://x/now.png", Assert.Single(exchange.Images).URL);
        }

        [Fact]
        public void RedemptionRulesMatchTheArgument()
        {
            Exec("INSERT INTO RedemptionRule VALUES (1, 'Canje dolor', '2x1'), (2, 'Puntos', '3x2'), (3, 'Canje gripe', NULL)");
            // Lower-case "canje" matches "Canje dolor" and "Canje gripe" but not "Puntos", so the
            // match ignores case, and rule 3 comes back even with NULL mechanics.
            var rules = RedemptionRule.GetRedemptionRules("canje");
            Assert.Equal(new int?[] { 1, 3 }, rules.Select(r => r.IDRule));
            Assert.Equal(("Canje dolor", "2x1"), (rules[0].RuleName, rules[0].EcommerceMechanics));
        }
    }
}
