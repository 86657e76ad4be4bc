/*
 * The EF6 context for the store's SQLite database, plus the entity and result shapes it works
 * with. SQLiteConfiguration registers the System.Data.SQLite providers. The context opens a
 * connection from the "PELNEVOCartEntities" connection string and owns it. Writes go through
 * Execute, which uses EF's ExecuteSqlCommand, and reads go through Rows, which runs a raw command
 * on the same open connection and returns rows as dictionaries keyed by column name. The partial
 * class's procedure methods build every query on these two helpers. The *_Result classes are plain
 * shapes that those methods fill by hand.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using System.Configuration;
using System.Data.Common;
using System.Data.Entity;
using System.Data.Entity.Core.Common;
using System.Data.SQLite;
using System.Data.SQLite.EF6;
using System.Linq;

namespace Lanlanix.BLPrilevo.Model
{
    /// <summary>Registers System.Data.SQLite as the EF6 provider of the store's database.</summary>
    public class SQLiteConfiguration : DbConfiguration
    {
        /// <summary>
        /// EF6 picks up a DbConfiguration subclass found in the context's assembly, so this
        /// constructor runs before the context is first used.
        /// </summary>
        public SQLiteConfiguration()
        {
            SetProviderFactory("System.Data.SQLite", SQLiteFactory.Instance);
            SetProviderFactory("System.Data.SQLite.EF6", SQLiteProviderFactory.Instance);
            // EF6 finds provider services by the connection's invariant name, so they are
            // registered under "System.Data.SQLite" and taken from the EF6 factory's GetService.
            SetProviderServices("System.Data.SQLite", (DbProviderServices)SQLiteProviderFactory.Instance.GetService(typeof(DbProviderServices)));
        }
    }

    /// <summary>
    /// The store's database. The context opens and owns one SQLite connection, so every command of
    /// a context runs on it and enlists once in an ambient TransactionScope.
    /// </summary>
    public partial class PELNEVOCartEntities : DbContext
    {
        static PELNEVOCartEntities()
        {
            // A null initializer stops EF from creating or checking the schema, so the tables must
            // already exist, as the example's schema.sql provides.
            Database.SetInitializer<PELNEVOCartEntities>(null);
        }

        /// <summary>
        /// Passing true makes the context own the connection, which is disposed with the context.
        /// Because the connection arrives already open, it stays open for the context's whole life.
        /// </summary>
        public PELNEVOCartEntities() : base(Open(), true) { }

        private static DbConnection Open()
        {
            var connection = new SQLiteConnection(ConfigurationManager.ConnectionStrings["PELNEVOCartEntities"].ConnectionString);
            connection.Open();
            return connection;
        }

        public virtual DbSet<TempInventory> TempInventories { get; set; }
        public virtual DbSet<InventoryDetailRow> InventoryDetails { get; set; }
        public virtual DbSet<DeletedProductCartWithoutInventory> DeletedProductCartWithoutInventories { get; set; }
        public virtual DbSet<TempGiftCertificateProductDiscount> TempGiftCertificateProductDiscounts { get; set; }
        public virtual DbSet<PurchaseRating> PurchaseRatings { get; set; }

        private SQLiteParameter[] Parameters(object[] args)
        {
            return args.Select((a, i) => new SQLiteParameter("@p" + i, a ?? DBNull.Value)).ToArray();
        }

        /// <summary>Runs a write through EF, so that it enlists in an ambient transaction.</summary>
        internal int Execute(string sql, params object[] args)
        {
            // Answers the number of rows affected.
            return Database.ExecuteSqlCommand(sql, Parameters(args));
        }

        /// <summary>Reads every row of a parameterised query (@p0, @p1, ...) by column name; DBNull becomes null.</summary>
        internal List<Dictionary<string, object>> Rows(string sql, params object[] args)
        {
            // No rows gives an empty list. If two columns share a name, the later one overwrites
            // the earlier in the row.
            var rows = new List<Dictionary<string, object>>();
            // The command goes straight to the context's connection, which is already open,
            // without EF translation.
            using (var command = Database.Connection.CreateCommand())
            {
                command.CommandText = sql;
                command.Parameters.AddRange(Parameters(args));
                using (var reader = command.ExecuteReader())
                {
                    while (reader.Read())
                    {
                        var row = new Dictionary<string, object>();
                        for (int i = 0; i < reader.FieldCount; i++)
                        {
                            // Values keep the reader's runtime type, so callers here convert them
                            // with Convert.ToInt32 and similar instead of casting.
                            row[reader.GetName(i)] = reader.IsDBNull(i) ? null : reader.GetValue(i);
                        }
                        rows.Add(row);
                    }
                }
            }
            return rows;
        }
    }

    /// <summary>
    /// Units of a SKU held for a cart at a shop. Allocate subtracts the holds of other carts from
    /// shop stock, and GetProductInventory replaces a cart's holds.
    /// </summary>
    [Table("TempInventory")]
    public class TempInventory
    {
        [Key]
        public int IDTempInventory { get; set; }
        public string IDCart { get; set; }
        public string ProductSKU { get; set; }
        public string ShopCode { get; set; }
        public int Quantity { get; set; }
    }

    /// <summary>A stock allocation row; IDInventoryDetail is the cart id, later the purchase id.</summary>
    [Table("InventoryDetail")]
    public class InventoryDetailRow
    {
        [Key]
        public int IDInventoryDetailRow { get; set; }
        public string IDInventoryDetail { get; set; }
        public string ProductSKU { get; set; }
        public string ShopCode { get; set; }
        public int Quantity { get; set; }
        /// <summary>
        /// Set when the units come from the request's own shop.
        /// </summary>
        public bool DeliveryInOneHour { get; set; }
    }

    [Table("DeletedProductCartWithoutInventory")]
    public class DeletedProductCartWithoutInventory
    {
        [Key]
        public int IDDeletedProductCartWithoutInventory { get; set; }
        public int IDClient { get; set; }
        public string ProductSku { get; set; }
        public int Quantity { get; set; }
        public int StockQuantity { get; set; }
        public string IDCart { get; set; }
        public bool? SendNotification { get; set; }
        public int? MaximumNoticePeriod { get; set; }
        public DateTime CreateDate { get; set; }
        public string CreateUserId { get; set; }
        public string CreateProgId { get; set; }
    }

    /// <summary>
    /// Articulo is matched against SKUs. DescCorporativo plus DescProveedor, summed over matching
    /// rows, is the percent rate applied by ValidateAddGiftCertificateCuponToCart.
    /// </summary>
    [Table("TempGiftCertificateProductDiscount")]
    public class TempGiftCertificateProductDiscount
    {
        [Key]
        public int IDTempGiftCertificateProductDiscount { get; set; }
        public string IDCart { get; set; }
        public string Articulo { get; set; }
        public decimal DescConvenio { get; set; }
        public decimal DescCorporativo { get; set; }
        public decimal DescProveedor { get; set; }
        public DateTime CreateDate { get; set; }
        public string CreateUserId { get; set; }
        public string CreateProgId { get; set; }
    }

    [Table("PurchaseRating")]
    public class PurchaseRating
    {
        [Key]
        public int IDPurchaseRating { get; set; }
        public string InvoiceNumber { get; set; }
        /// <summary>
        /// A member cannot share its enclosing type's name, so the property carries a 1. With no
        /// [Column] attribute, EF maps it to a column of that same name.
        /// </summary>
        public int PurchaseRating1 { get; set; }
        public int ShippingRating { get; set; }
        public string UserIdentification { get; set; }
        public string Source { get; set; }
        public DateTime CreateDate { get; set; }
        public string CreateUserId { get; set; }
        public string CreateProgId { get; set; }
    }

    /// <summary>
    /// Filled by Allocate, which sets every property. InventoryDetail holds an
    /// ArrayOfInventoryDetail XML string of the shops chosen for the SKU.
    /// </summary>
    public class GetProductInventory_Result
    {
        public string ProductSKU { get; set; }
        public bool? ThereIsInventory { get; set; }
        public bool? AllInSameShop { get; set; }
        public bool? DeliveryInOneHour { get; set; }
        public int? ProductTotalQuantity { get; set; }
        public int? InventoryQuantity { get; set; }
        public string InventoryDetail { get; set; }
    }

    /// <summary>
    /// A separate type so the method that returns only uncovered SKUs has its own result type;
    /// Allocate builds either through its new() constraint.
    /// </summary>
    public class GetProductsInventoryWithoutInventory_Result : GetProductInventory_Result { }

    /// <summary>
    /// One row of GetInventoryShopsPoints; Points and URL are copied as stored.
    /// </summary>
    public class GetInventoryShopsPoints_Result
    {
        public string Alias { get; set; }
        public double Latitude { get; set; }
        public double Longitude { get; set; }
        public string Points { get; set; }
        public string URL { get; set; }
    }

    /// <summary>
    /// CODE is set only on the unknown or inactive certificate path; otherwise it stays null and
    /// the amounts are filled.
    /// </summary>
    public class ValidateAddGiftCertificateCuponToCart_Result
    {
        public string CODE { get; set; }
        public decimal TotalWithDiscount { get; set; }
        public decimal Discount { get; set; }
        public decimal MinPurchaseAmount { get; set; }
        public bool DisplayDiscount { get; set; }
    }

    /// <summary>
    /// Filled from the discount rows' two rate columns.
    /// </summary>
    public class GETProductDiscountFromDB_Result
    {
        public decimal? CorporationDiscount { get; set; }
        public decimal? SupplierDiscount { get; set; }
    }

    public class GetRedemptionRules_Result
    {
        public int? IDRule { get; set; }
        public string RuleName { get; set; }
        public string EcommerceMechanics { get; set; }
    }
}
