using System;
using System.Collections.Generic;
using System.Linq;
using Lanlanix.BLPrilevo.Model;

namespace Lanlanix.BrivoTia.Shop
{
    public class Shop
    {
        public int IDShop { get; set; }

        private const string Serves = "FROM ShopDeliveryArea d JOIN Shop s ON s.IDShop = d.IDShop WHERE s.IsActive = 1 AND d.IDDeliveryMethod = @p1 AND (@p2 = 0 OR d.IDDeliveryArea = @p2)";

        /// <summary>True when the shop is active and serves the delivery method in the area (area 0: in any area).</summary>
        public static bool CheckShopAvailability(int IDShop, int IDDeliveryMethod, int IDDeliveryArea)
        {
            using (var db = new PELNEVOCartEntities())
            {
                return db.Rows("SELECT 1 " + Serves + " AND d.IDShop = @p0", IDShop, IDDeliveryMethod, IDDeliveryArea).Count > 0;
            }
        }

        public static bool CheckShopType(int IDShop, short IDShopType)
        {
            using (var db = new PELNEVOCartEntities())
            {
                return db.Rows("SELECT 1 FROM Shop WHERE IDShop = @p0 AND IDShopType = @p1", IDShop, IDShopType).Count > 0;
            }
        }

        /// <summary>The other active shops that serve the delivery method in the same area, by id.</summary>
        public static List<Shop> GetAvailableShopsFromSameDeliveryArea(int IDShop, int IDDeliveryMethod, int IDDeliveryArea)
        {
            using (var db = new PELNEVOCartEntities())
            {
                return db.Rows("SELECT DISTINCT d.IDShop " + Serves + " AND d.IDShop <> @p0 ORDER BY d.IDShop", IDShop, IDDeliveryMethod, IDDeliveryArea)
                    .Select(r => new Shop { IDShop = Convert.ToInt32(r["IDShop"]) }).ToList();
            }
        }
    }
}
