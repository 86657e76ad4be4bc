/*
 * The database's stored procedures written as SQL over the context's Execute and Rows. Catalog
 * methods build XML strings, one element per row with non-null columns as attributes, in the
 * shapes XmlSerializer reads for lists. Phonetic search first filters product names in memory by
 * Soundex codes, then runs the ids back through the product query. The inventory methods share
 * Allocate, which computes stock less other carts' holds and a greedy per-shop allocation; only
 * GetProductInventory writes that allocation to TempInventory and InventoryDetail. The discount
 * methods read a cart's rows in TempGiftCertificateProductDiscount.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text;
using System.Xml;
using System.Xml.Linq;

namespace Lanlanix.BLPrilevo.Model
{
    /// <summary>
    /// The database's stored procedures, each computed from the tables and all of its arguments
    /// (0 or "" means any).
    /// </summary>
    public partial class PELNEVOCartEntities
    {
        /// <summary>
        /// Counts only active shops with positive stock. The text ends at the SKU comparison, so
        /// each caller appends the SKU expression to compare with.
        /// </summary>
        private const string InShop = "FROM Inventory i JOIN Shop s ON s.ShopCode = i.ShopCode WHERE s.IsActive = 1 AND i.Quantity > 0 AND i.ProductSKU = ";

        public int InsertNPSInfo(string userId, string comment, int value)
        {
            return Execute("INSERT INTO NPS (UserId, Comment, Value, CreateDate) VALUES (@p0, @p1, @p2, @p3)", userId, comment, value, DateTime.Now);
        }

        public IEnumerable<string> GetXMLPurchase(long idPurchase)
        {
            // A missing purchase or a null XML column gives an empty sequence.
            return Rows("SELECT PurchaseXML FROM Purchase WHERE IDPurchase = @p0 AND PurchaseXML IS NOT NULL", idPurchase).Select(r => (string)r["PurchaseXML"]);
        }

        public IEnumerable<string> GetQualeDexXMLPurchase(long idPurchase)
        {
            return Rows("SELECT QualeDexXML FROM Purchase WHERE IDPurchase = @p0 AND QualeDexXML IS NOT NULL", idPurchase).Select(r => (string)r["QualeDexXML"]);
        }

        /// <summary>Moves the cart's InventoryDetail rows to the purchase id; answers the rows changed.</summary>
        public int UpdateInventoryID(string idPurchase, string idCart)
        {
            // Answers 0 when the cart has no InventoryDetail rows; GetProductInventory must
            // already have written them under the cart id.
            return Execute("UPDATE InventoryDetail SET IDInventoryDetail = @p0 WHERE IDInventoryDetail = @p1", idPurchase, idCart);
        }

        #region Catalog

        /// <summary>One element per row, its non-null columns as attributes in XmlSerializer's text forms.</summary>
        private List<XElement> Elements(string name, string sql, params object[] args)
        {
            // EXISTS columns arrive as 0 or 1, which xs:boolean accepts. Other values use
            // invariant culture, so decimals always use a dot.
            return Rows(sql, args).Select(r => new XElement(name, r.Where(c => c.Value != null).Select(c => new XAttribute(c.Key,
                c.Value is DateTime date ? XmlConvert.ToString(date, XmlDateTimeSerializationMode.RoundtripKind) : Convert.ToString(c.Value, CultureInfo.InvariantCulture))))).ToList();
        }

        /// <summary>
        /// The active products that pass the filter, as List&lt;Product&gt; XML, at most top of them, or null
        /// when none. Availability comes from stock anywhere, stock at the shop and the product's hours.
        /// </summary>
        private string ProductsXml(int shop, int method, int top, string filter, params object[] filterArgs)
        {
            // ProductsXml fixes @p0 as the shop, @p1 as the delivery method and @p2 as top, so the
            // filter's own parameters must start at @p3. A shop of 0 makes IsShopAvailable mean
            // any active shop. Method 0 skips the method check, and a product with method 0 passes
            // any method. The hours compare text, for example "13:05:00" BETWEEN "00:00" AND
            // "24:00", with null bounds opening the day. LIMIT -1 means no limit in SQLite, so a
            // top of 0 or less returns every match.
            var products = Elements("Product", "SELECT p.IDProduct, p.SKU, p.Name, p.BasePrice, p.Taxes, p.BasePrice + p.Taxes AS PriceWithTaxes, " +
                "p.IDProductBrand, p.URL, p.NotForSale, p.IsRecipeRequired, " +
                "EXISTS (SELECT 1 " + InShop + "p.SKU) AS IsAvailable, " +
                "EXISTS (SELECT 1 " + InShop + "p.SKU AND (@p0 = 0 OR s.IDShop = @p0)) AS IsShopAvailable, " +
                "time('now', 'localtime') BETWEEN IFNULL(p.AvailableFrom, '00:00') AND IFNULL(p.AvailableTo, '24:00') AS IsCurrentlyTimeAvailable " +
                "FROM Product p WHERE p.IsActive = 1 AND (@p1 = 0 OR p.IDDeliveryMethod IN (0, @p1)) AND " + filter +
                " ORDER BY p.Name LIMIT CASE WHEN @p2 > 0 THEN @p2 ELSE -1 END", new object[] { shop, method, top }.Concat(filterArgs).ToArray());
            // No match answers null rather than an empty ArrayOfProduct.
            if (products.Count == 0)
            {
                return null;
            }
            foreach (var product in products)
            {
                var id = (int)product.Attribute("IDProduct");
                // Each product costs four more queries. Numbering restarts with each Rows call, so
                // in the attribute query @p0 is the shop again and @p1 the product. A category
                // without a parent gets ParentName "".
                product.Add(
                    new XElement("Categories", Elements("ProductCategory", "SELECT c.IDProductCategory, c.Name, c.IDProductCategoryParent, IFNULL(pc.Name, '') AS ParentName " +
                        "FROM ProductByCategory x JOIN ProductCategory c ON c.IDProductCategory = x.IDProductCategory " +
                        "LEFT JOIN ProductCategory pc ON pc.IDProductCategory = c.IDProductCategoryParent WHERE x.IDProduct = @p0", id)),
                    new XElement("ProductAttributes", Elements("ProductAttribute", "SELECT a.IDProductAttribute, a.SKU, a.Name, a.AddedPrice, a.Description, " +
                        "p.BasePrice + a.AddedPrice + p.Taxes AS PriceWithTaxes, EXISTS (SELECT 1 " + InShop + "a.SKU) AS IsAvailable, " +
                        "EXISTS (SELECT 1 " + InShop + "a.SKU AND (@p0 = 0 OR s.IDShop = @p0)) AS IsShopAvailable " +
                        "FROM ProductAttribute a JOIN Product p ON p.IDProduct = a.IDProduct WHERE a.IDProduct = @p1", shop, id)),
                    new XElement("ProductImages", Elements("ImageFile", "SELECT Name, URL FROM ProductImage WHERE IDProduct = @p0", id)),
                    new XElement("ProductTypes", Elements("ProductByProductType", "SELECT t.IDProductType, t.Name FROM ProductByProductType x " +
                        "JOIN ProductType t ON t.IDProductType = x.IDProductType WHERE x.IDProduct = @p0", id)));
            }
            // ArrayOfProduct is the root name XmlSerializer uses for a List<Product>.
            return new XElement("ArrayOfProduct", products).ToString();
        }

        private const string InCategory = "(@p{0} = 0 OR EXISTS (SELECT 1 FROM ProductByCategory x WHERE x.IDProduct = p.IDProduct AND x.IDProductCategory = @p{0}))";

        public IEnumerable<string> GetAllActiveReducedProductByCategory(int IDShop, int IDProductBrand, int IDDeliveryMethod, int IDProductCategory, int IDProduct, int FilterTop)
        {
            // An empty brand list turns the list filter off.
            return GetAllActiveReducedProductByCategoryAndBrand(IDShop, IDProductBrand, IDDeliveryMethod, IDProductCategory, IDProduct, "", FilterTop);
        }

        /// <summary>brands: comma-separated brand ids.</summary>
        public IEnumerable<string> GetAllActiveReducedProductByCategoryAndBrand(int IDShop, int IDProductBrand, int IDDeliveryMethod, int IDProductCategory, int IDProduct, string brands, int FilterTop = 0)
        {
            // Being an iterator, the method runs nothing until the caller enumerates, so the
            // context must still be undisposed then. Here @p3 is the brand, @p4 the category, @p5
            // the product and @p6 the list. The list drops spaces and is wrapped in commas, so "3,
            // 7" becomes ",3,7," and brand 7 matches on ",7,".
            yield return ProductsXml(IDShop, IDDeliveryMethod, FilterTop, "(@p3 = 0 OR p.IDProductBrand = @p3) AND " + string.Format(InCategory, 4) +
                " AND (@p5 = 0 OR p.IDProduct = @p5) AND (@p6 = '' OR instr(',' || replace(@p6, ' ', '') || ',', ',' || p.IDProductBrand || ',') > 0)",
                IDProductBrand, IDProductCategory, IDProduct, brands ?? "");
        }

        /// <summary>American Soundex: the first letter and three digits.</summary>
        private static string Soundex(string word)
        {
            // Indexed by the letter's offset from 'A', so word must be non-empty and only A–Z,
            // which Sounds guarantees.
            const string codes = "01230120022455012623010202";
            var result = new StringBuilder().Append(word[0]);
            char last = codes[word[0] - 'A'];
            foreach (var letter in word.Skip(1))
            {
                char code = codes[letter - 'A'];
                // A '0' code is never written. A code equal to the previous one is skipped, so
                // runs of one code collapse.
                if (code != '0' && code != last) result.Append(code);
                // H and W leave last unchanged, so equal codes on both sides of them merge. A '0'
                // letter does reset last, so an equal code after it is written again.
                if (letter != 'H' && letter != 'W') last = code;
            }
            // Short codes are padded, so "A" becomes "A000"; longer ones are cut to four
            // characters.
            return result.ToString().PadRight(4, '0').Substring(0, 4);
        }

        /// <summary>The Soundex codes of the words of a text, accents dropped.</summary>
        private static List<string> Sounds(string text)
        {
            // FormD splits an accented letter into its base letter and a combining mark. The mark
            // is dropped and the base kept, while every other non A–Z character becomes a word
            // break. "Ibuprofén 400mg" thus gives the words IBUPROFEN and MG, and null gives no
            // words.
            var letters = new string((text ?? "").Normalize(NormalizationForm.FormD).ToUpperInvariant()
                .Select(c => c >= 'A' && c <= 'Z' ? c : CharUnicodeInfo.GetUnicodeCategory(c) == UnicodeCategory.NonSpacingMark ? '\0' : ' ').Where(c => c != '\0').ToArray());
            return letters.Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries).Select(Soundex).ToList();
        }

        /// <summary>Products every word of whose argument sounds like a word of their name.</summary>
        private string Phonetic(string argument, bool notForSale, int category, int type)
        {
            var sounds = Sounds(argument);
            // Here @p0 allows not-for-sale products, @p1 is the category and @p2 the product type.
            // Every matching name is loaded and compared in memory. An argument with no words
            // matches nothing.
            var ids = Rows("SELECT p.IDProduct, p.Name FROM Product p WHERE p.IsActive = 1 AND (@p0 = 1 OR p.NotForSale = 0) AND " + string.Format(InCategory, 1) +
                " AND (@p2 = 0 OR EXISTS (SELECT 1 FROM ProductByProductType t WHERE t.IDProduct = p.IDProduct AND t.IDProductType = @p2))", notForSale, category, type)
                .Where(r => sounds.Count > 0 && sounds.All(Sounds((string)r["Name"]).Contains)).Select(r => r["IDProduct"]);
            // The ids are joined as ",1,3," so instr finds ",3," exactly. With no ids the text is
            // ",," and ProductsXml returns null. Shop, method and top are 0: any shop, any method,
            // no limit.
            return ProductsXml(0, 0, 0, "instr(@p3, ',' || p.IDProduct || ',') > 0", "," + string.Join(",", ids) + ",");
        }

        public IEnumerable<string> PhoneticSearchReducedProduct(string argument, int IDProductCategory)
        {
            yield return Phonetic(argument, false, IDProductCategory, 0);
        }

        public IEnumerable<string> PhoneticSearchReducedProductLink(string argument, int IDProductType)
        {
            yield return Phonetic(argument, false, 0, IDProductType);
        }

        public IEnumerable<string> PhoneticSearchReducedProductAPIS(string argument, int IDProductCategory)
        {
            // The only phonetic variant that includes products marked NotForSale.
            yield return Phonetic(argument, true, IDProductCategory, 0);
        }

        /// <summary>The other active products with the same active ingredient, as XML of the platform's Product.</summary>
        public IEnumerable<string> GetMolecule(string SKU)
        {
            // A SKU with no ingredient, or one shared by no other active product, gives null. Only
            // IDProduct, SKU and Name become attributes.
            var products = Elements("Product", "SELECT o.IDProduct, o.SKU, o.Name FROM Product p JOIN Product o ON o.ActiveIngredient = p.ActiveIngredient " +
                "AND o.IDProduct <> p.IDProduct WHERE p.SKU = @p0 AND IFNULL(p.ActiveIngredient, '') <> '' AND o.IsActive = 1 ORDER BY o.Name", SKU);
            yield return products.Count == 0 ? null : new XElement("ArrayOfProduct", products).ToString();
        }

        /// <summary>The exchanges running today, with their images.</summary>
        public IEnumerable<string> GetAllExchange()
        {
            // Both ends are compared as local dates, so an exchange runs through its whole start
            // and end days.
            var exchanges = Elements("Exchange", "SELECT IDExchange, Laboratory, Code, Description, CustomerMessage, StartDate, EndDate, Stage, Maximum, " +
                "Minimum, Points, Mechanics, IDProduct, URL FROM Exchange WHERE date(StartDate) <= date('now', 'localtime') AND date('now', 'localtime') <= date(EndDate) ORDER BY StartDate");
            foreach (var exchange in exchanges)
            {
                var id = exchange.Attribute("IDExchange");
                // The id is read for the image query but left out of the output; the detached
                // attribute still holds its value.
                id.Remove();
                exchange.Add(new XElement("Images", Elements("ImageFile", "SELECT Name, URL FROM ExchangeImage WHERE IDExchange = @p0", (int)id)));
            }
            yield return exchanges.Count == 0 ? null : new XElement("ArrayOfExchange", exchanges).ToString();
        }

        /// <summary>The rules whose name contains argument and whose mechanics contain mechanics, one page (from 1).</summary>
        public IEnumerable<GetRedemptionRules_Result> GetRedemptionRules(string argument, string mechanics, int page, int pageSize)
        {
            // An empty argument or mechanics matches all. A null RuleName never matches LIKE.
            // Pages count from 1, so page 3 of size 10 skips 20 rows, and a negative offset acts
            // as zero in SQLite.
            return Rows("SELECT IDRule, RuleName, EcommerceMechanics FROM RedemptionRule WHERE RuleName LIKE '%' || @p0 || '%' " +
                "AND IFNULL(EcommerceMechanics, '') LIKE '%' || @p1 || '%' ORDER BY IDRule LIMIT @p3 OFFSET (@p2 - 1) * @p3", argument ?? "", mechanics ?? "", page, pageSize)
                .Select(r => new GetRedemptionRules_Result { IDRule = Convert.ToInt32(r["IDRule"]), RuleName = (string)r["RuleName"], EcommerceMechanics = (string)r["EcommerceMechanics"] }).ToList();
        }

        #endregion

        #region Inventory

        /// <summary>
        /// A row per SKU: stock overall and at the shop (the address's shop when IDShop is 0; only that
        /// shop for pickup, method 1), less what other carts hold, and the allocation: from one shop when
        /// one covers the quantity (the shop first), else from the shop first, then the largest stocks.
        /// </summary>
        private List<T> Allocate<T>(int IDShop, int IDClientAddress, int IDDeliveryMethod, string skus, string quantities, string IDCart,
            List<(string Sku, string ShopCode, int Quantity, bool OneHour)> allocation) where T : GetProductInventory_Result, new()
        {
            // An unknown address, or one with no shop, leaves IDShop at 0: any shop, and no line
            // counts as one-hour.
            if (IDShop == 0)
            {
                IDShop = Rows("SELECT IFNULL(IDShop, 0) AS IDShop FROM ClientAddress WHERE IDClientAddress = @p0", IDClientAddress).Select(r => Convert.ToInt32(r["IDShop"])).FirstOrDefault();
            }
            var quantityList = (quantities ?? "").Split(',');
            var results = new List<T>();
            // SKUs keep their list position even when empty entries are skipped, so "A,,B" with
            // "1,2,3" gives A 1 and B 3.
            foreach (var (sku, index) in (skus ?? "").Split(',').Select((s, i) => (s.Trim(), i)).Where(s => s.Item1 != ""))
            {
                // A missing or non-numeric quantity throws. A quantity of 0 allocates nothing and
                // still reports ThereIsInventory as true.
                int quantity = int.Parse(quantityList[index].Trim());
                // Available is the shop's stock less the holds of every other cart. A null cart
                // becomes "", so every cart's holds count. For pickup (method 1) with a known
                // shop, only that shop is read. Rows come with the request's shop first, then
                // larger stock first.
                var stock = Rows("SELECT s.IDShop, i.ShopCode, i.Quantity - IFNULL((SELECT SUM(t.Quantity) FROM TempInventory t WHERE t.ShopCode = i.ShopCode " +
                    "AND t.ProductSKU = i.ProductSKU AND t.IDCart <> @p1), 0) AS Available " + InShop + "@p0 AND (@p2 <> 1 OR @p3 = 0 OR s.IDShop = @p3) " +
                    "ORDER BY s.IDShop = @p3 DESC, Available DESC", sku, IDCart ?? "", IDDeliveryMethod, IDShop)
                    .Select(r => (Shop: Convert.ToInt32(r["IDShop"]), Code: (string)r["ShopCode"], Available: Convert.ToInt32(r["Available"]))).Where(s => s.Available > 0)
                    .OrderByDescending(s => s.Available >= quantity).ToList();
                // The total counts every shop's remaining stock, not only what is allocated. In
                // that example it is 13.
                int total = stock.Sum(s => s.Available), remaining = quantity;
                var detail = new XElement("ArrayOfInventoryDetail");
                // Greedy: shops are drained in order until the quantity is met. When the total
                // falls short, all stock is allocated and remaining stays above 0.
                foreach (var shop in stock.TakeWhile(s => remaining > 0))
                {
                    int taken = Math.Min(shop.Available, remaining);
                    remaining -= taken;
                    // A SKU listed twice is allocated twice from the same stock, since nothing is
                    // held until GetProductInventory writes.
                    allocation.Add((sku, shop.Code, taken, shop.Shop == IDShop));
                    detail.Add(new XElement("InventoryDetail", new XAttribute("ProductSKU", sku), new XAttribute("Quantity", taken), new XAttribute("ShopCode", shop.Code)));
                }
                results.Add(new T
                {
                    ProductSKU = sku,
                    ProductTotalQuantity = total,
                    InventoryQuantity = quantity - remaining,
                    ThereIsInventory = total >= quantity,
                    AllInSameShop = stock.Any(s => s.Available >= quantity),
                    DeliveryInOneHour = stock.Any(s => s.Shop == IDShop && s.Available >= quantity),
                    InventoryDetail = detail.ToString()
                });
            }
            return results;
        }

        /// <summary>The stock rows for the SKUs; with a cart id the cart's holds and InventoryDetail rows are replaced by the allocation.</summary>
        public IEnumerable<GetProductInventory_Result> GetProductInventory(int IDShop, int IDClientAddress, int IDDeliveryMethod, string ProductsSKU, string ProductsQuantity, string IDCart)
        {
            var allocation = new List<(string Sku, string ShopCode, int Quantity, bool OneHour)>();
            var results = Allocate<GetProductInventory_Result>(IDShop, IDClientAddress, IDDeliveryMethod, ProductsSKU, ProductsQuantity, IDCart, allocation);
            // Without a cart id nothing is written.
            if (!string.IsNullOrEmpty(IDCart))
            {
                // Deleting first makes repeated calls replace the cart's rows instead of adding to
                // them. Allocate has already ignored this cart's own holds, so the new allocation
                // is not reduced by the old one. Each Execute goes through EF, so all these writes
                // share an ambient transaction when there is one.
                Execute("DELETE FROM TempInventory WHERE IDCart = @p0", IDCart);
                Execute("DELETE FROM InventoryDetail WHERE IDInventoryDetail = @p0", IDCart);
                foreach (var row in allocation)
                {
                    Execute("INSERT INTO TempInventory (IDCart, ProductSKU, ShopCode, Quantity) VALUES (@p0, @p1, @p2, @p3)", IDCart, row.Sku, row.ShopCode, row.Quantity);
                    Execute("INSERT INTO InventoryDetail (IDInventoryDetail, ProductSKU, ShopCode, Quantity, DeliveryInOneHour) VALUES (@p0, @p1, @p2, @p3, @p4)",
                        IDCart, row.Sku, row.ShopCode, row.Quantity, row.OneHour);
                }
            }
            return results;
        }

        /// <summary>The same rows, only for the SKUs whose stock does not cover the quantity; writes nothing.</summary>
        public IEnumerable<GetProductsInventoryWithoutInventory_Result> GetProductsInventoryWithoutInventory(int IDShop, int IDClientAddress, int IDDeliveryMethod, string ProductsSKU, string ProductsQuantity, string IDCart)
        {
            // The allocation is collected into a throwaway list, so nothing is held. A cart id
            // still excludes that cart's own holds from the stock.
            return Allocate<GetProductsInventoryWithoutInventory_Result>(IDShop, IDClientAddress, IDDeliveryMethod, ProductsSKU, ProductsQuantity, IDCart,
                new List<(string, string, int, bool)>()).Where(r => r.ThereIsInventory == false).ToList();
        }

        /// <summary>The given SKUs that are sold by the box, comma-separated.</summary>
        public IEnumerable<string> GetBoxInventorySkus(string ProductsSKU)
        {
            // The aggregate always yields exactly one row, "" when no SKU matches; group_concat
            // fixes no order. Spaces are removed from the list, which is wrapped in commas, so
            // "ASP-500, VIT-C" becomes ",ASP-500,VIT-C,".
            return Rows("SELECT IFNULL(group_concat(SKU, ','), '') AS Skus FROM Product WHERE SoldByBox = 1 AND instr(',' || replace(@p0, ' ', '') || ',', ',' || SKU || ',') > 0",
                ProductsSKU ?? "").Select(r => (string)r["Skus"]);
        }

        /// <summary>The active shops whose stock covers everything held for the cart, nearest to the address first.</summary>
        public IEnumerable<GetInventoryShopsPoints_Result> GetInventoryShopsPoints(string IDCart, int IDClientAddress)
        {
            // A cart with no holds gives no shops. Held units are summed per SKU across all shops
            // and compared with the shop's raw stock, without subtracting other carts' holds. The
            // order is by squared latitude and longitude distance, with 0 for all shops when the
            // address is unknown, then by Alias.
            return Rows("SELECT s.Alias, s.Latitude, s.Longitude, s.Points, s.URL FROM Shop s WHERE s.IsActive = 1 AND EXISTS (SELECT 1 FROM TempInventory WHERE IDCart = @p0) " +
                "AND NOT EXISTS (SELECT 1 FROM (SELECT ProductSKU, SUM(Quantity) AS Quantity FROM TempInventory WHERE IDCart = @p0 GROUP BY ProductSKU) h " +
                "WHERE IFNULL((SELECT SUM(i.Quantity) FROM Inventory i WHERE i.ShopCode = s.ShopCode AND i.ProductSKU = h.ProductSKU), 0) < h.Quantity) " +
                "ORDER BY IFNULL((SELECT (s.Latitude - a.Latitude) * (s.Latitude - a.Latitude) + (s.Longitude - a.Longitude) * (s.Longitude - a.Longitude) " +
                "FROM ClientAddress a WHERE a.IDClientAddress = @p1), 0), s.Alias", IDCart, IDClientAddress)
                .Select(r => new GetInventoryShopsPoints_Result { Alias = (string)r["Alias"], Latitude = Convert.ToDouble(r["Latitude"]), Longitude = Convert.ToDouble(r["Longitude"]),
                    Points = (string)r["Points"], URL = (string)r["URL"] }).ToList();
        }

        #endregion

        #region Discounts

        private const string CartDiscounts = "FROM TempGiftCertificateProductDiscount d WHERE d.IDCart = @p0 AND (@p1 = '' OR d.Articulo = @p1) " +
            "AND (@p2 = 0 OR d.Articulo IN (SELECT SKU FROM Product WHERE IDProduct = @p2 UNION SELECT SKU FROM ProductAttribute WHERE IDProduct = @p2))";

        /// <summary>
        /// CODE "CUPVAL0001" for an unknown or inactive certificate; else the price times the quantity
        /// less the cart's stored discount rates (percent) for the SKU.
        /// </summary>
        public IEnumerable<ValidateAddGiftCertificateCuponToCart_Result> ValidateAddGiftCertificateCuponToCart(Guid IDCart, string code, string SKU, int IDProduct, int IDProductAttribute, int Quantity)
        {
            var certificate = Rows("SELECT MinPurchaseAmount, DisplayDiscount FROM GiftCertificate WHERE Code = @p0 AND IsActive = 1", code).FirstOrDefault();
            if (certificate == null)
            {
                return new[] { new ValidateAddGiftCertificateCuponToCart_Result { CODE = "CUPVAL0001" } };
            }
            // With an attribute id, only that attribute's row counts. No match gives a price of 0
            // through FirstOrDefault, so every amount is 0.
            decimal price = Rows("SELECT p.BasePrice + IFNULL(a.AddedPrice, 0) AS Price FROM Product p LEFT JOIN ProductAttribute a ON a.IDProduct = p.IDProduct " +
                "AND a.IDProductAttribute = @p2 WHERE (@p0 = '' OR p.SKU = @p0 OR a.SKU = @p0) AND (@p1 = 0 OR p.IDProduct = @p1) AND (@p2 = 0 OR a.IDProductAttribute IS NOT NULL)",
                SKU ?? "", IDProduct, IDProductAttribute).Select(r => Convert.ToDecimal(r["Price"])).FirstOrDefault() * Quantity;
            // Guid.ToString gives the lowercase hyphenated form, so stored cart ids must use it.
            // The SUM always yields one row, so index 0 exists.
            decimal rate = Convert.ToDecimal(Rows("SELECT IFNULL(SUM(d.DescCorporativo + d.DescProveedor), 0) AS Rate " + CartDiscounts, IDCart.ToString(), SKU ?? "", IDProduct)[0]["Rate"]);
            // For example, a price of 4.50 and Quantity 2 gives 9.00; a rate of 10 + 5 then gives
            // a discount of 1.35 and a total of 7.65. Math.Round rounds midpoints to even.
            decimal discount = Math.Round(price * rate / 100, 2);
            // The certificate's minimum is reported, not compared with the total.
            return new[] { new ValidateAddGiftCertificateCuponToCart_Result { TotalWithDiscount = price - discount, Discount = discount,
                MinPurchaseAmount = Convert.ToDecimal(certificate["MinPurchaseAmount"]), DisplayDiscount = Convert.ToBoolean(certificate["DisplayDiscount"]) } };
        }

        /// <summary>The cart's stored discounts for the SKU.</summary>
        public IEnumerable<GETProductDiscountFromDB_Result> GETProductDiscountFromDB(string SKU, int IDProduct, Guid? IDCart)
        {
            // A null cart binds as NULL, which equals no IDCart, so the list is empty.
            return Rows("SELECT d.DescCorporativo, d.DescProveedor " + CartDiscounts + " ORDER BY d.IDTempGiftCertificateProductDiscount", IDCart?.ToString(), SKU ?? "", IDProduct)
                .Select(r => new GETProductDiscountFromDB_Result { CorporationDiscount = Convert.ToDecimal(r["DescCorporativo"]), SupplierDiscount = Convert.ToDecimal(r["DescProveedor"]) }).ToList();
        }

        #endregion
    }
}
