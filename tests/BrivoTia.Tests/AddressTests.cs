/*
 * Exercises CartCheckoutPrilevo.AddReplaceClientAddress against seeded shops, delivery areas, one
 * district and two delivery methods. Each test builds a CartAddress with the Address helper and
 * passes it to the shared cart. It then checks three things: the fields the call filled in on the
 * address, the codes left in cart.Messages, and the IDShop stored on the Cart row, which CartShop
 * reads back. The cases cover choosing a shop by coordinates, choosing by district when there are
 * none, pickup at a fixed shop, the AddCloseAnyWay setting and saving the address with ToSave.
 */
using Lanlanix.BLCart.Cart.Client.ClientAddress;
using Lanlanix.BrivoTia.CartProcess;
using Lanlanix.Shared.Maps;
using Xunit;

namespace BrivoTia.Tests
{
    public class AddressTests : StoreTest
    {
        /// <summary>
        /// Client 5 is the IdClient the home delivery test expects to find copied onto the address,
        /// and the cart's IdCart keys the Cart row that CartShop reads.
        /// </summary>
        private readonly CartCheckoutPrilevo cart = new CartCheckoutPrilevo { Client = new Lanlanix.BLCart.Client.Client { IdClient = 5, Email = "ana@example.com" } };

        // Shops 1 and 2 in area 10 (1 delivers home, 2 only pickup), shop 3 delivers home in area 20 (district 1/2/3).
        public AddressTests()
        {
            // Shop 1 sits at (9.9, -84.0) and shop 2 at (10.0, -84.1), so a point at (9.91,
            // -84.01) is nearest shop 1 and a point at (10.0, -84.1) lands exactly on shop 2.
            Exec("INSERT INTO Shop (IDShop, ShopCode, IDDeliveryArea, Latitude, Longitude) VALUES (1, 'S1', 10, 9.9, -84.0), (2, 'S2', 10, 10.0, -84.1), (3, 'S3', 20, 11.0, -85.0)");
            // Read with the comment above, the last column is the delivery method a shop serves in
            // its area: 2 (Express) for shops 1 and 3, 1 (Pickup) for shop 2.
            Exec("INSERT INTO ShopDeliveryArea VALUES (1, 10, 2), (2, 10, 1), (3, 20, 2)");
            Exec("INSERT INTO District VALUES (1, 2, 3, 20)");
            Exec("INSERT INTO DeliveryMethod VALUES (1, 'Pickup'), (2, 'Express')");
        }

        /// <summary>
        /// When lat is null, MapPoints stays null, and the address goes through the district path
        /// that WithoutCoordinatesTheDistrictDecides checks.
        /// </summary>
        private static CartAddress Address(int method, int shop, double? lat = null, double? lon = null) => new CartAddress
        {
            IdDeliveryMethod = method, IdShop = shop, IdAddressProvince = 1, IdAddressCanton = 2, IdAddressDistrict = 3,
            MapPoints = lat == null ? null : new MapPoint { Latitude = lat, Longitude = lon }
        };

        /// <summary>
        /// The refused cases expect null here, so a refused address leaves no shop on the cart.
        /// </summary>
        private object CartShop() => Scalar("SELECT IDShop FROM Cart WHERE IDCart = @p0", cart.IdCart.ToString());

        [Fact]
        public void HomeDeliveryTakesNearestShopAndUpdatesCart()
        {
            var address = Address(2, 0, 9.91, -84.01);
            Assert.True(cart.AddReplaceClientAddress(address));
            Assert.Equal((1, 10, 5), (address.IdShop, address.IdDeliveryArea, address.IdClient));
            Assert.Equal("Express", address.DeliveryMethodName);
            Assert.True(address.IsOpen);
            Assert.Equal(1L, CartShop());
        }

        [Fact]
        public void NearestShopNotDeliveringGivesAnotherShopOfTheArea()
        {
            // The nearest shop is 2, which only offers pickup, so express delivery falls to shop 1
            // in the same area 10 and leaves no message.
            var address = Address(2, 0, 10.0, -84.1);
            Assert.True(cart.AddReplaceClientAddress(address));
            Assert.Equal(1, address.IdShop);
            Assert.Empty(cart.Messages);
            Assert.Equal(1L, CartShop());
        }

        [Fact]
        public void NoShopFoundGivesNosad()
        {
            // With every shop inactive there is no candidate, so the call returns false with NOSAD
            // and the cart gets no shop.
            Exec("UPDATE Shop SET IsActive = 0");
            Assert.False(cart.AddReplaceClientAddress(Address(2, 0, 9.9, -84.0)));
            Assert.Contains("NOSAD", cart.Messages);
            Assert.Null(CartShop());
        }

        [Fact]
        public void WithoutCoordinatesTheDistrictDecides()
        {
            // With no coordinates, province 1, canton 2, district 3 picks area 20, whose only shop
            // is 3.
            var address = Address(2, 0);
            Assert.True(cart.AddReplaceClientAddress(address));
            Assert.Equal((3, 20), (address.IdShop, address.IdDeliveryArea));
            Assert.Equal(3L, CartShop());
        }

        [Fact]
        public void PickupValidatesOnceWithoutSearch()
        {
            var address = Address(1, 1);
            address.IdDeliveryArea = 10;
            // Shop 1 serves method 2, not pickup, in area 10, so the call fails with ADDVAL0002
            // and keeps shop 1 instead of searching for another.
            Assert.False(cart.AddReplaceClientAddress(address));
            Assert.Equal(new[] { "ADDVAL0002" }, cart.Messages);
            Assert.Equal(1, address.IdShop);
            Assert.Null(CartShop());

            // Shop 2 serves pickup in area 10, so the same address now passes and the cart takes
            // shop 2.
            address.IdShop = 2;
            Assert.True(cart.AddReplaceClientAddress(address));
            Assert.Equal("Pickup", address.DeliveryMethodName);
            Assert.Equal(2L, CartShop());
        }

        [Fact]
        public void AddCloseAnyWayAcceptsUndeliveredAddressKeepingMessage()
        {
            // The setting is switched on only for this test, and the finally block sets it back to
            // false so later tests see the usual refusal.
            Configure(c => c.AppSettings.Settings["AddCloseAnyWay"].Value = "true");
            try
            {
                // The pickup at shop 1 is still refused, yet the call returns true and stores shop
                // 1, with ADDVAL0002 kept in Messages.
                Assert.True(cart.AddReplaceClientAddress(Address(1, 1)));
                Assert.Equal(new[] { "ADDVAL0002" }, cart.Messages);
                Assert.Equal(1L, CartShop());
            }
            finally
            {
                Configure(c => c.AppSettings.Settings["AddCloseAnyWay"].Value = "false");
            }
        }

        [Fact]
        public void ToSaveStoresAddressAndKeepsComputedShop()
        {
            var address = Address(2, 0, 9.91, -84.01);
            address.ToSave = true;
            Assert.True(cart.AddReplaceClientAddress(address));
            Assert.True(address.IdClientAddress > 0);
            // The saved row keeps IDShop 0 as it was given, while the address and the cart carry
            // the computed shop 1, so the concatenation reads 5/10/0.
            Assert.Equal("5/10/0", Scalar("SELECT IDClient || '/' || IDDeliveryArea || '/' || IDShop FROM ClientAddress WHERE IDClientAddress = @p0", address.IdClientAddress));
            Assert.Equal(1, address.IdShop);
            Assert.Equal(1L, CartShop());
        }
    }
}
