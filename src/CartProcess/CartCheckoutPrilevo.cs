/*
 * Assigns a shop to a delivery address, pushes finished purchases to an external purchase service,
 * and falls back to notification emails when that push fails. AddReplaceClientAddress validates
 * the address, looks up a shop either by map point or by province, canton and district, and then
 * tries other shops in the same delivery area when validation returns ADDVAL0002. It then stores
 * the address on _purchaseInfo and writes the cart to the database. The three checkout overrides
 * follow one sequence: run the base checkout with its email off, relink inventory, set the status
 * to WaitingForMerchant, call SendToPrilevo, set flags, email the customer, and roll back when
 * both the push and the email fail. Static helpers run coupon and discount queries, cache service
 * discounts per cart and save purchase ratings.
 */
using BLEcommerce.Config.Error;
using Lanlanix.BrivoTia.srv_Purchase;
using Lanlanix.BLCart.Cart;
using Lanlanix.BLCart.Cart.Client.ClientAddress;
using Lanlanix.Shared.Maps;
using Lanlanix.Shared.Request;
using System;
using System.Collections.Generic;
using System.Configuration;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Xml.Serialization;
using Lanlanix.BLCart.Purchase;
using Lanlanix.BLCart.Client;
using Lanlanix.BLCart.Promotion.Coupon;
using Lanlanix.Shared.Utilities.Emails;
using System.Runtime.Serialization;
using Lanlanix.BrivoTia.Purchase;
using Lanlanix.BrivoTia.Inventory;
using Lanlanix.BrivoTia.CartProcess.BigShot;
using Newtonsoft.Json.Linq;
using Lanlanix.BLCart.Shop;
using Lanlanix.BLCart.Setting;
using Lanlanix.BLPrilevo.Model;
using Lanlanix.BLCart.Cart.Purchase;
using System.Data.Entity;
using Lanlanix.BrivoTia.srv_Discount;

namespace Lanlanix.BrivoTia.CartProcess
{
    /// <summary>
    /// The cart is serialized under the element name LanlanixCart. AddReplaceClientAddress sends
    /// this object through getCartXML and LoadCartByXML&lt;Cart&gt; before saving it, so any
    /// property marked XmlIgnore is not part of what gets written.
    /// </summary>
    [XmlRoot(ElementName = "LanlanixCart", IsNullable = false)]
    public class CartCheckoutPrilevo : CartWithNoMerchantNotification
    {
        /// <summary>
        /// Each checkout override sets this from the inventory relink and SendToPrilevo. When it is
        /// false, the not-sent notification is tried, and a rollback follows if the customer email
        /// also fails. It is not carried in the XML form.
        /// </summary>
        [XmlIgnore]
        public bool SendedToMerchant { get; set; }

        /// <summary>
        /// SendEmail puts this HTML in place of the [[PROMOTIONTEXT]] placeholder in the email
        /// body. If it is null, string.Replace removes the placeholder and inserts nothing.
        /// </summary>
        [XmlIgnore]
        public string HMLExtended { get; set; }

        /// <summary>
        /// It is marked for data-contract serialization but left out of the XML form, so it does
        /// not survive the XML round trip used when the cart is saved.
        /// </summary>
        [DataMember]
        [XmlIgnore]
        public List<InventoryDetail> InventoryDetailList { get; set; }

        /// <summary>
        /// XmlSerializer needs a public parameterless constructor to rebuild this type from XML.
        /// </summary>
        public CartCheckoutPrilevo() { }

        /// <summary>
        /// Ties the cart to an existing purchase. The checkout overrides and each Send method read
        /// _idPurchase to find the rows they relink, update, serialize or roll back.
        /// </summary>
        public CartCheckoutPrilevo(long pIdPurchase)
        {
            this._idPurchase = pIdPurchase;
        }

        /// <summary>
        /// Changes pAddress directly: it sets IdClient, IdShop, IdDeliveryArea, IsOpen,
        /// DeliveryMethodName and ToSave. Returns the result of the cart database update when the
        /// address is accepted. Otherwise it returns false and Messages holds the validation codes.
        /// </summary>
        public override bool AddReplaceClientAddress(CartAddress pAddress)
        {
            //AddressName cant be null
            pAddress.Name = pAddress.Name == null ? " " : pAddress.Name;

            var lAddressVal = new List<string>();
            // This is the shop the caller supplied. It is kept so that saveAddress below stores
            // this shop rather than the shop chosen here.
            var originalShopId = pAddress.IdShop;
            // In the home-delivery branch, ToSave is set to false before each ValidateAddress call
            // and reset from this value afterwards.
            var wantsToSave = pAddress.ToSave;
            pAddress.IdClient = base.Client.IdClient;
            // Holds the id of a shop in the same delivery area that passed validation without
            // ADDVAL0002. A non-zero value alone lets the final check accept the address.
            int searchedShop = 0;
            // Set to true when ADDVAL0002 is the only validation code and Settings.AddCloseAnyWay
            // is on. The address is then accepted, and the code is left in Messages.
            bool sobreVenta = false;
            // Method 2 goes through shop assignment, and method 1 is only validated. Any other
            // method leaves lAddressVal as an empty list, so the address is accepted as given.
            if (pAddress.IdDeliveryMethod == 2)
            {
                #region Home Delivery

                //Getting MapPoints
                MapPoint lClientMapPoint = new MapPoint();

                // lClientMapPoint is never null because it is built just above. Without MapPoints
                // both coordinates stay null, which sends the flow to the province, canton and
                // district lookup.
                if (pAddress.MapPoints != null)
                {
                    lClientMapPoint.Latitude = pAddress.MapPoints.Latitude;
                    lClientMapPoint.Longitude = pAddress.MapPoints.Longitude;
                }

                #region Validate only the DB address, throw Rule2 if it exists

                // The first validation uses the shop the caller supplied. If ADDVAL0002 is absent,
                // hasAdValidation is true and no shop reassignment takes place, so this list alone
                // decides the outcome.
                pAddress.ToSave = false;
                lAddressVal = this.ValidateAddress(pAddress);
                bool hasAdValidation = !this.ValidateAddress(pAddress).Contains("ADDVAL0002");
                pAddress.ToSave = wantsToSave;

                #endregion

                if (!hasAdValidation && lClientMapPoint != null)
                {
                    // Both coordinates are required. If only one of them is set, neither this
                    // block nor the province block (which needs both missing) runs, and the first
                    // validation result stands.
                    if (lClientMapPoint.Latitude.HasValue)
                    {
                        if (lClientMapPoint.Longitude.HasValue)
                        {
                            // IdShop and IdDeliveryArea are overwritten with the lookup result
                            // even when the returned shop id is 0.
                            NearestShopAndDeliveryAreaResult nearestShopAndDeliveryArea = NearestShopAndDeliveryAreaResult.GetNearestShopAndDeliveryArea(lClientMapPoint);

                            pAddress.IdShop = nearestShopAndDeliveryArea.IDShop;
                            pAddress.IdDeliveryArea = nearestShopAndDeliveryArea.IDDeliveryArea;

                            // A shop id above 0 means a shop was found. Otherwise NOSAD is added
                            // to the ADDVAL0002 already in the list, so the address is rejected.
                            if (nearestShopAndDeliveryArea.IDShop > 0)
                            {
                                pAddress.ToSave = false;
                                // Validates again against the nearest shop. This list replaces the
                                // first result and is what the success check reads.
                                lAddressVal = this.ValidateAddress(pAddress);
                                pAddress.ToSave = wantsToSave;
                                sobreVenta = (lAddressVal != null && lAddressVal.Count == 1 && lAddressVal.Contains("ADDVAL0002") && Settings.AddCloseAnyWay);

                                // Runs when ADDVAL0002 is the only code for the nearest shop; the
                                // other shops in that delivery area are then tried in list order.
                                if (pAddress.IdDeliveryMethod == 2 &&
                                    lAddressVal.Count == 1 && lAddressVal.Contains("ADDVAL0002"))
                                {
                                    var availableShopSameZone = Shop.Shop.GetAvailableShopsFromSameDeliveryArea(pAddress.IdShop, pAddress.IdDeliveryMethod, pAddress.IdDeliveryArea);
                                    if (availableShopSameZone != null)
                                    {
                                        // The first shop whose validation lacks ADDVAL0002 wins,
                                        // and other codes are not checked. For example, if nearest
                                        // shop 5 fails and the area shops are [7, 9], with 7
                                        // failing and 9 passing, searchedShop becomes 9.
                                        for (int i = 0; i < availableShopSameZone.Count(); i++)
                                        {
                                            // If no shop in the area passes, IdShop is left at the
                                            // last shop tried, not at the nearest shop.
                                            pAddress.IdShop = availableShopSameZone[i].IDShop;
                                            pAddress.ToSave = false;
                                            if (!this.ValidateAddress(pAddress).Contains("ADDVAL0002"))
                                            {
                                                searchedShop = availableShopSameZone[i].IDShop;
                                                break;
                                            }
                                        }
                                        pAddress.ToSave = wantsToSave;
                                    }
                                    if (searchedShop > 0)
                                    {
                                        pAddress.IdShop = searchedShop;
                                        // The list held only ADDVAL0002, so removing it leaves the
                                        // list empty.
                                        lAddressVal.RemoveAll(a => a == "ADDVAL0002");
                                    }
                                }
                            }
                            else
                            {
                                lAddressVal.Add("NOSAD");
                            }
                        }
                    }
                }


                #region Validate by Province, Canton and District if the One based on location didn't achieve to get results

                // This lookup runs only when ADDVAL0002 was reported and the address has no
                // coordinates at all. Its steps match the map-point block above.
                if (!hasAdValidation)
                {
                    if (lClientMapPoint == null || (!lClientMapPoint.Latitude.HasValue && !lClientMapPoint.Longitude.HasValue))
                    {
                        // Looks up the shop from the address's province, canton and district ids
                        // instead of coordinates. As above, the result overwrites IdShop and
                        // IdDeliveryArea even when no shop is found.
                        NearestShopAndDeliveryAreaResult nearestShopAndDeliveryArea = NearestShopAndDeliveryAreaResult.GetNearestShopAndDeliveryAreaByProvinceCantonDistrict(pAddress.IdAddressProvince, pAddress.IdAddressCanton, pAddress.IdAddressDistrict);

                        pAddress.IdShop = nearestShopAndDeliveryArea.IDShop;
                        pAddress.IdDeliveryArea = nearestShopAndDeliveryArea.IDDeliveryArea;

                        if (nearestShopAndDeliveryArea.IDShop > 0)
                        {
                            pAddress.ToSave = false;
                            lAddressVal = this.ValidateAddress(pAddress);
                            pAddress.ToSave = wantsToSave;
                            // Accepts a lone ADDVAL0002 as in the map-point path, but only when
                            // Settings.AddCloseAnyWay is on.
                            sobreVenta = (lAddressVal != null && lAddressVal.Count == 1 && lAddressVal.Contains("ADDVAL0002") && Settings.AddCloseAnyWay);

                            if (pAddress.IdDeliveryMethod == 2 &&
                                lAddressVal.Count == 1 && lAddressVal.Contains("ADDVAL0002"))
                            {
                                var availableShopSameZone = Shop.Shop.GetAvailableShopsFromSameDeliveryArea(pAddress.IdShop, pAddress.IdDeliveryMethod, pAddress.IdDeliveryArea);
                                if (availableShopSameZone != null)
                                {
                                    // Tries the other shops in the delivery area in order and
                                    // stops at the first that passes without ADDVAL0002.
                                    for (int i = 0; i < availableShopSameZone.Count(); i++)
                                    {
                                        pAddress.IdShop = availableShopSameZone[i].IDShop;
                                        pAddress.ToSave = false;
                                        if (!this.ValidateAddress(pAddress).Contains("ADDVAL0002"))
                                        {
                                            searchedShop = availableShopSameZone[i].IDShop;
                                            break;
                                        }
                                    }
                                    pAddress.ToSave = wantsToSave;
                                }
                                if (searchedShop > 0)
                                {
                                    pAddress.IdShop = searchedShop;
                                    lAddressVal.RemoveAll(a => a == "ADDVAL0002");
                                }
                            }
                        }
                        else
                        {
                            // No shop matched the province, canton and district. Adding NOSAD to
                            // the list means the address is rejected.
                            lAddressVal.Add("NOSAD");
                        }
                    }
                }

                #endregion

                #endregion
            }
            else if (pAddress.IdDeliveryMethod == 1)
            {
                // Method 1 gets a single validation against the shop the caller supplied, with
                // ToSave left as the caller set it.
                lAddressVal = this.ValidateAddress(pAddress);
                sobreVenta = (lAddressVal != null && lAddressVal.Count == 1 && lAddressVal.Contains("ADDVAL0002") && Settings.AddCloseAnyWay);
            }


            // Three outcomes accept the address: an empty code list, a tolerated ADDVAL0002, or a
            // shop found in the same area. For example, ["ADDVAL0002"] with AddCloseAnyWay on is
            // accepted, and Messages becomes ["ADDVAL0002"].
            if ((lAddressVal.Count == 0) | sobreVenta | searchedShop > 0)
            {
                // Codes that are still present on an accepted path are passed on through Messages
                // even though the method can return true.
                if (lAddressVal != null && lAddressVal.Count > 0)
                {
                    this.Messages = lAddressVal;
                }

                // With UseShopExpressSch set, area id 0 is passed to the availability check
                // instead of the address's delivery area.
                int areaIDForValidation = Settings.UseShopExpressSch ? 0 : pAddress.IdDeliveryArea;
                // The result is stored on the address and does not block acceptance.
                pAddress.IsOpen = Shop.Shop.CheckShopAvailability(pAddress.IdShop, pAddress.IdDeliveryMethod, areaIDForValidation);

                if (pAddress.ToSave)
                {
                    // The address is saved with the shop id the caller supplied, not the one
                    // computed here. Afterwards IdShop is set back to the computed shop.
                    var computedShop = pAddress.IdShop;
                    pAddress.IdShop = originalShopId;
                    // If the save fails, ToSave is cleared and the address is not attached to
                    // _purchaseInfo, but the cart is still written below.
                    if (pAddress.saveAddress())
                    {
                        _purchaseInfo.Address = pAddress;
                        pAddress.ToSave = true;
                        _addedAddress = pAddress;
                    }
                    else
                    {
                        pAddress.ToSave = false;
                    }
                    pAddress.IdShop = computedShop;
                }
                else
                {
                    // An address that is not being saved is always attached to the purchase info.
                    _purchaseInfo.Address = pAddress;
                    // A salon shop with a table number above 0 gets Settings.SalonMethodName, and
                    // _addedAddress is not set in that case.
                    if (Shop.Shop.CheckShopType(pAddress.IdShop, (short)enumShopType.Salon) && pAddress.TableNumber > 0)
                    {
                        pAddress.DeliveryMethodName = Settings.SalonMethodName;
                    }
                    else
                    {
                        pAddress.DeliveryMethodName = PurchaseManager.getDeliveryMethodName(pAddress.IdDeliveryMethod);
                        _addedAddress = pAddress;
                    }
                }

                // Rebuilds a base Cart from this object's XML and saves it. The result of
                // UpdateCartToDB becomes this method's return value.
                return Cart.LoadCartByXML<Cart>(Cart.getCartXML(this)).UpdateCartToDB();
            }

            // On rejection, Messages is replaced by the validation codes, including NOSAD or
            // ADDVAL0002.
            this.Messages = lAddressVal;
            return false;
        }

        /// <summary>
        /// Passes false to the base checkout so it sends no email. This override sends its own
        /// customer email through SendEmail whatever pSendEmail holds.
        /// </summary>
        public override void Checkout(bool pSendEmail)
        {
            base.Checkout(false);

            // Continues only if the base checkout reported none of CARTVAL0030, CARTVAL0031 or
            // CARTVAL0043 and left the cart valid. Otherwise the base messages are returned
            // unchanged.
            if (!this.Messages.Contains("CARTVAL0030") &&
                !this.Messages.Contains("CARTVAL0031") &&
                 !this.Messages.Contains("CARTVAL0043") &&
                _isValid)
            {
                try
                {
                    // Earlier base messages are discarded here. The rollback codes below are added
                    // to this new list.
                    this.Messages = new List<string>();
                    this.IsValid = true;
                      
                    // The status is set to WaitingForMerchant and the push is attempted only after
                    // the inventory detail ids move to this purchase. The status is not reverted
                    // when the push fails.
                    if (Purchase.ChangeInventoryDetailID(_idPurchase, this.IdCart.ToString()))
                    {
                        Cart objcart = new Cart();
                        objcart.UpdatePurchaseStatus(_idPurchase, (byte)PurchaseStatus.WaitingForMerchant);

                        SendedToMerchant = this.SendToPrilevo();
                    }
                    else
                    {
                        SendedToMerchant = false;
                    }

                    if (SendedToMerchant)
                    {
                        // In this override the SendedToMerchant flag is written only on success.
                        PurchaseManager.UpdateFlags(PurchaseManager.PurchaseFlags.SendedToMerchant, _idPurchase, SendedToMerchant);
                    }
                }
                catch (System.Exception ex)
                {
                    ErrorHandler errorHandler = new ErrorHandler();
                    // Logging needs the IDSourceApp app setting to parse as a short.
                    errorHandler.ErrorLog(ex, short.Parse(ConfigurationManager.AppSettings["IDSourceApp"]));
                }

                // Fallback step: renders the purchase HTML, stores the body in Attachment, then
                // calls NotMerchantSendedNotification. Failures are logged and do not stop the
                // customer email.
                if (!SendedToMerchant)
                {
                    try
                    {
                        Emails emailHandler = new Emails();
                        this.generateHtml(ref emailHandler);

                        this.Attachment = emailHandler.Body;

                        this.NotMerchantSendedNotification();
                    }
                    catch (System.Exception ex)
                    {
                        ErrorHandler errorHandler = new ErrorHandler();
                        errorHandler.ErrorLog(ex, short.Parse(ConfigurationManager.AppSettings["IDSourceApp"]));
                    }
                }

                // The customer email is sent whether or not the push succeeded.
                _purchaseInfo.PurchaseEmailSended = SendEmail();

                if (_purchaseInfo.PurchaseEmailSended)
                {
                    // Only a sent email updates the delivery status, sets base.IDPurchase and
                    // writes the PurchaseEmailSended flag.
                    BLCart.Purchase.PurchaseByUser.UpdatePurchaseDeliverStatus(_idPurchase, EmailSettings.PurchasePrimaryDeliveryStatus, "CHKO", "CHKO");

                    base.IDPurchase = _idPurchase;
                    PurchaseManager.UpdateFlags(PurchaseManager.PurchaseFlags.PurchaseEmailSended, _idPurchase, _purchaseInfo.PurchaseEmailSended);
                }

                // Rolls back only when both the push and the customer email failed, and adds two
                // codes so the caller can report it.
                if (!SendedToMerchant && !_purchaseInfo.PurchaseEmailSended)
                {
                    this.Messages.Add("CARTVAL0033");
                    this.Messages.Add("CARTVAL0032");
                    this.PurchaseRollback(_idPurchase, this.Client.IdClient, Convert.ToByte(PurchaseStatus.Rollback));
                }
            }
        }

        /// <summary>
        /// Uses the same sequence as Checkout but after base.FACCheckout. A change to one of them
        /// usually has to be made in the other as well.
        /// </summary>
        public override void FACCheckout(bool pSendEmail)
        {
            base.FACCheckout(false);

            // Uses the same gate as Checkout: the three blocking codes must be absent and _isValid
            // must be true.
            if (!this.Messages.Contains("CARTVAL0030") &&
           !this.Messages.Contains("CARTVAL0031") &&
                !this.Messages.Contains("CARTVAL0043") &&
            _isValid)
            {
                try
                {
                    this.Messages = new List<string>();
                    this.IsValid = true;

                    if (Purchase.ChangeInventoryDetailID(_idPurchase, this.IdCart.ToString()))
                    {
                        Cart objcart = new Cart();
                        objcart.UpdatePurchaseStatus(_idPurchase, (byte)PurchaseStatus.WaitingForMerchant);

                        // As in Checkout, the push is attempted only after the inventory relink
                        // succeeds and the status is set to WaitingForMerchant.
                        SendedToMerchant = this.SendToPrilevo();
                    }
                    else
                    {
                        SendedToMerchant = false;
                    }

                    if (SendedToMerchant)
                    {
                        PurchaseManager.UpdateFlags(PurchaseManager.PurchaseFlags.SendedToMerchant, _idPurchase, SendedToMerchant);
                    }
                }
                catch (System.Exception ex)
                {
                    ErrorHandler errorHandler = new ErrorHandler();
                    errorHandler.ErrorLog(ex, short.Parse(ConfigurationManager.AppSettings["IDSourceApp"]));
                }

                if (!SendedToMerchant)
                {
                    try
                    {
                        Emails emailHandler = new Emails();
                        this.generateHtml(ref emailHandler);

                        this.Attachment = emailHandler.Body;

                        this.NotMerchantSendedNotification();
                    }
                    catch (System.Exception ex)
                    {
                        ErrorHandler errorHandler = new ErrorHandler();
                        errorHandler.ErrorLog(ex, short.Parse(ConfigurationManager.AppSettings["IDSourceApp"]));
                    }
                }


                // As in Checkout, the customer email goes out whatever the push result, and its
                // result decides the status update and a possible rollback.
                _purchaseInfo.PurchaseEmailSended = SendEmail();

                if (_purchaseInfo.PurchaseEmailSended)
                {
                    BLCart.Purchase.PurchaseByUser.UpdatePurchaseDeliverStatus(_idPurchase, EmailSettings.PurchasePrimaryDeliveryStatus, "CHKO", "CHKO");

                    base.IDPurchase = _idPurchase;
                    PurchaseManager.UpdateFlags(PurchaseManager.PurchaseFlags.PurchaseEmailSended, _idPurchase, _purchaseInfo.PurchaseEmailSended);
                }

                if (!SendedToMerchant && !_purchaseInfo.PurchaseEmailSended)
                {
                    this.Messages.Add("CARTVAL0033");
                    this.Messages.Add("CARTVAL0032");
                    this.PurchaseRollback(_idPurchase, this.Client.IdClient, Convert.ToByte(PurchaseStatus.Rollback));
                }
            }
        }

        /// <summary>
        /// Differs from Checkout in three ways: any message from the base blocks the flow, the
        /// SendedToMerchant flag is also written as false, and recommended products are marked
        /// completed.
        /// </summary>
        public override void PowerTranzCheckout(bool pSendEmail)
        {
            base.PowerTranzCheckout(false);

            // The gate is stricter than in the other overrides: the base checkout must leave no
            // messages at all.
            if (this.Messages.Count == 0 && _isValid)
            {
                try
                {
                    this.Messages = new List<string>();
                    this.IsValid = true;

                    if (Purchase.ChangeInventoryDetailID(_idPurchase, this.IdCart.ToString()))
                    {
                        Cart objcart = new Cart();
                        objcart.UpdatePurchaseStatus(_idPurchase, (byte)PurchaseStatus.WaitingForMerchant);

                        SendedToMerchant = this.SendToPrilevo();
                    }
                    else
                    {
                        SendedToMerchant = false;
                    }

                    if (SendedToMerchant)
                    {
                        PurchaseManager.UpdateFlags(PurchaseManager.PurchaseFlags.SendedToMerchant, _idPurchase, SendedToMerchant);
                    }
                    else
                    {
                        // Unlike the other overrides, a failed push is also stored as a false
                        // flag.
                        PurchaseManager.UpdateFlags(PurchaseManager.PurchaseFlags.SendedToMerchant, _idPurchase, false);
                    }

                    // This runs after the SendedToMerchant flag update, so if it throws the flag is
                    // already stored.
                    Product.Product.SetRecommendedProductAsCompleted(_idPurchase, this.IdCart.ToString(), this.Client.IdClient.ToString());
                }
                catch (System.Exception ex)
                {
                    ErrorHandler errorHandler = new ErrorHandler();
                    errorHandler.ErrorLog(ex, short.Parse(ConfigurationManager.AppSettings["IDSourceApp"]));
                }

                // Same fallback as the other overrides: on a failed push the purchase HTML is
                // placed in Attachment and the not-sent notification is tried.
                if (!SendedToMerchant)
                {
                    try
                    {
                        Emails emailHandler = new Emails();
                        this.generateHtml(ref emailHandler);

                        this.Attachment = emailHandler.Body;

                        this.NotMerchantSendedNotification();
                    }
                    catch (System.Exception ex)
                    {
                        ErrorHandler errorHandler = new ErrorHandler();
                        errorHandler.ErrorLog(ex, short.Parse(ConfigurationManager.AppSettings["IDSourceApp"]));
                    }
                }


                _purchaseInfo.PurchaseEmailSended = SendEmail();

                if (_purchaseInfo.PurchaseEmailSended)
                {
                    BLCart.Purchase.PurchaseByUser.UpdatePurchaseDeliverStatus(_idPurchase, EmailSettings.PurchasePrimaryDeliveryStatus, "CHKO", "CHKO");

                    base.IDPurchase = _idPurchase;
                    PurchaseManager.UpdateFlags(PurchaseManager.PurchaseFlags.PurchaseEmailSended, _idPurchase, _purchaseInfo.PurchaseEmailSended);
                }

                // Rollback here also requires both the push and the customer email to have failed.
                if (!SendedToMerchant && !_purchaseInfo.PurchaseEmailSended)
                {
                    this.Messages.Add("CARTVAL0033");
                    this.Messages.Add("CARTVAL0032");
                    this.PurchaseRollback(_idPurchase, this.Client.IdClient, Convert.ToByte(PurchaseStatus.Rollback));
                }
            }
        }

        /// <summary>
        /// Posts the purchase JSON for _idPurchase to PrilevoPurchaseURLService and returns the
        /// response's Ok flag. Any exception is logged, appended to Issues, and yields false.
        /// </summary>
        public bool SendToPrilevo()
        {
            bool sent = false;
            try
            {
                #region CallWsPrilevo
                string Url = ConfigurationManager.AppSettings["PrilevoPurchaseURLService"];

                #region Send data to Service
                // The JSON is built from the stored purchase for _idPurchase alone, not from this
                // object's state in memory.
                string Json = Purchase.GetPurchaseByIDPurchaseJson(_idPurchase);
                WebClient web = new WebClient();
                web.Headers[HttpRequestHeader.ContentType] = "application/json";
                web.Encoding = System.Text.Encoding.UTF8;

                // WebClient.UploadString throws WebException when the response has an HTTP error
                // status. That goes to the catch below and results in false.
                srv_Purchase.ResponseObject response = Lanlanix.Shared.Request.ResponseObject.Deserialize<srv_Purchase.ResponseObject>(web.UploadString(Url, "POST", Json));
                sent = response.Ok;

                // A failure reported by the service is logged but not added to Issues, unlike
                // exceptions.
                if (!response.Ok)
                {
                    System.Exception exResp = new System.Exception("Error al enviar la trama |  " + Convert.ToString(response.Messages), null);
                    ErrorHandler errorHandler = new ErrorHandler();
                    errorHandler.ErrorLog(exResp, short.Parse(ConfigurationManager.AppSettings["IDSourceApp"]));
                }
                #endregion
                #endregion
            }
            catch (System.Exception Ex)
            {
                ErrorHandler errorHandler = new ErrorHandler();
                errorHandler.ErrorLog(Ex, short.Parse(ConfigurationManager.AppSettings["IDSourceApp"]));

                // Messages are added to Issues with no separator, so several failures run
                // together.
                base.Issues += Ex.Message;
                sent = false;
            }
            return sent;
        }

        /// <summary>
        /// Gets a bearer token, then sends the order as a GET request with each part serialized and
        /// URL-encoded in the query string. Returns true only when the response JSON has RESULT
        /// equal to "OK", and false on any exception.
        /// </summary>
        public bool SendToBigShot()
        {
            bool sent = false;
            try
            {
                string UrlToken = ConfigurationManager.AppSettings["BigShotTokenURLService"];
                string CreateOrderUrl = ConfigurationManager.AppSettings["BigShotCreateOrderURLService"];
                string User = ConfigurationManager.AppSettings["BigShotUser"];
                string Password = ConfigurationManager.AppSettings["BigShotPassword"];

                BigShot.Purchase lPurchase = BigShot.Purchase.GetPurchaseByIDPurchase(_idPurchase);

                #region Get Token
                // The parameters are appended straight onto the setting, so BigShotTokenURLService
                // must already end with its query separator.
                string urlRequest = UrlToken + "user=" + User + "&password=" + Password;
                string token = "";

                // ServicePointManager settings apply to the whole process and affect later
                // requests as well.
                ServicePointManager.Expect100Continue = true;
                ServicePointManager.SecurityProtocol = SecurityProtocolType.Tls12;
                HttpWebRequest tokenRequest = (HttpWebRequest)WebRequest.Create(urlRequest);
                using (WebResponse tokenResponse = tokenRequest.GetResponse())
                {
                    using (StreamReader sr = new StreamReader(tokenResponse.GetResponseStream()))
                    {
                        // The whole response body is used as the token, unparsed, after "Bearer ".
                        token = sr.ReadToEnd();
                    }
                }
                #endregion

                #region Create Order
                string user, direccionEnvio, order, codigoPromocion;

                user = Lanlanix.Shared.Request.ResponseObject.Serialize<user>(lPurchase.user);
                direccionEnvio = Lanlanix.Shared.Request.ResponseObject.Serialize<direccionEnvio>(lPurchase.direccionEnvio);
                order = Lanlanix.Shared.Request.ResponseObject.Serialize<List<Detail>>(lPurchase.Details);
                codigoPromocion = Lanlanix.Shared.Request.ResponseObject.Serialize<codigoPromocion>(lPurchase.codigoPromocion);

                // Numbers are formatted with the current culture's ToString. The promotion code is
                // sent only when present, and the address only when formaEntrega equals "ENVIO"
                // exactly; otherwise those parameters are empty.
                string urlCreateOrder = CreateOrderUrl +
                    "user=" + WebUtility.UrlEncode(user) +
                    "&total=" + lPurchase.total.ToString() +
                    "&subtotal=" + lPurchase.subtotal.ToString() +
                    "&descuento=" + lPurchase.descuento.ToString() +
                    "&iva=" + lPurchase.iva.ToString() +
                     (lPurchase.codigoPromocion != null ? "&codigoPromocion=" + WebUtility.UrlEncode(codigoPromocion) : "&codigoPromocion=") +
                    "&formaEntrega=" + WebUtility.UrlEncode(lPurchase.formaEntrega) +
                    (lPurchase.formaEntrega == "ENVIO" ? "&direccionEnvio=" + WebUtility.UrlEncode(direccionEnvio) : "&direccionEnvio=") +
                    "&horaRecoleccion=" + WebUtility.UrlEncode(lPurchase.horaRecoleccion) +
                    "&orden=" + WebUtility.UrlEncode(order) +
                    "&tienda=" + WebUtility.UrlEncode(lPurchase.tienda) +
                    "&comprobantePago=" + WebUtility.UrlEncode(lPurchase.comprobantePago);



                ServicePointManager.Expect100Continue = true;
                ServicePointManager.SecurityProtocol = SecurityProtocolType.Tls12;
                HttpWebRequest orderRequest = (HttpWebRequest)WebRequest.Create(urlCreateOrder);
                orderRequest.Headers["Authorization"] = "Bearer " + token;
                using (WebResponse response = orderRequest.GetResponse())
                {
                    using (StreamReader sr = new StreamReader(response.GetResponseStream()))
                    {
                        string strJSON = sr.ReadToEnd();
                        // JObject.Parse throws on a body that is not a JSON object. A missing
                        // RESULT returns null, so ToString throws, and either case goes to the
                        // catch as false.
                        if (JObject.Parse(strJSON)["RESULT"].ToString() == "OK")
                        {
                            sent = true;
                        }
                    }
                }
                #endregion

                return sent;
            }
            catch (System.Exception Ex)
            {
                ErrorHandler errorHandler = new ErrorHandler();
                errorHandler.ErrorLog(Ex, short.Parse(ConfigurationManager.AppSettings["IDSourceApp"]));

                base.Issues += Ex.Message;
                return false;
            }
        }

        /// <summary>
        /// Uses the same token step as SendToBigShot, but sends the whole purchase as a JSON POST
        /// body instead of query parameters.
        /// </summary>
        public bool SendToBigShotPOST()
        {
            bool sent = false;
            try
            {
                string UrlToken = ConfigurationManager.AppSettings["BigShotTokenURLService"];
                string CreateOrderUrl = ConfigurationManager.AppSettings["BigShotCreateOrderURLService"];
                string User = ConfigurationManager.AppSettings["BigShotUser"];
                string Password = ConfigurationManager.AppSettings["BigShotPassword"];

                BigShot.Purchase lPurchase = BigShot.Purchase.GetPurchaseByIDPurchase(_idPurchase);

                string jsonObjectBS = Lanlanix.Shared.Request.ResponseObject.Serialize<BigShot.Purchase>(lPurchase);

                // The Replace renames the "Details" key to "orden" by plain text substitution. It
                // matches the quoted key with its colon, so a value containing "Details" stays.
                jsonObjectBS = jsonObjectBS.Replace("\"Details\":", "\"orden\":");

                if (lPurchase.codigoPromocion == null)
                {
                    // Removes the property only when it appears exactly as
                    // ,"codigoPromocion":null. It stays if it is the first property or is
                    // formatted with spaces.
                    jsonObjectBS = jsonObjectBS.Replace(",\"codigoPromocion\":null", "");
                }

                #region Get Token
                string urlRequest = UrlToken + "user=" + User + "&password=" + Password;
                string token = "";

                ServicePointManager.Expect100Continue = true;
                ServicePointManager.SecurityProtocol = SecurityProtocolType.Tls12;
                HttpWebRequest tokenRequest = (HttpWebRequest)WebRequest.Create(urlRequest);
                using (WebResponse tokenResponse = tokenRequest.GetResponse())
                {
                    using (StreamReader sr = new StreamReader(tokenResponse.GetResponseStream()))
                    {
                        token = sr.ReadToEnd();
                    }
                }
                #endregion

                #region Create Order
                // Only this request is a POST. The token request uses the default GET, and the
                // ServicePointManager values set above still apply here.
                HttpWebRequest httpWebRequest = (HttpWebRequest)WebRequest.Create(CreateOrderUrl);
                httpWebRequest.Method = "POST";
                httpWebRequest.Headers[HttpRequestHeader.Authorization] = "Bearer " + token;
                httpWebRequest.ContentType = "application/json; charset=utf-8";


                // Disposing the writer closes the request stream, which must happen before
                // GetResponse. StreamWriter writes UTF-8 here, which matches the declared charset.
                using (var streamWriter = new StreamWriter(httpWebRequest.GetRequestStream()))
                {
                    streamWriter.Write(jsonObjectBS);
                }
                using (WebResponse response = httpWebRequest.GetResponse())
                {
                    using (StreamReader sr = new StreamReader(response.GetResponseStream()))
                    {
                        string strJSON = sr.ReadToEnd();
                        // Succeeds only when RESULT is "OK". Other values leave sent false, and a
                        // parse or missing-key failure is caught below.
                        if (JObject.Parse(strJSON)["RESULT"].ToString() == "OK")
                        {
                            sent = true;
                        }
                    }
                }

                #endregion

                return sent;
            }
            catch (System.Exception Ex)
            {
                ErrorHandler errorHandler = new ErrorHandler();
                errorHandler.ErrorLog(Ex, short.Parse(ConfigurationManager.AppSettings["IDSourceApp"]));

                base.Issues += Ex.Message;
                return false;
            }
        }

        private bool SavePurchaseXml()
        {
            return false;
        }

        /// <summary>
        /// Renders the purchase HTML, fills in the placeholders, adds the BCC lists, applies the
        /// SMTP settings and returns the result of sendEmail. Exceptions are logged and return
        /// false.
        /// </summary>
        public override bool SendEmail()
        {
            try
            {
                Emails emailHandler = new Emails();

                this.generateHtml(ref emailHandler);

                emailHandler.To.Add(MyUser.Email);
                emailHandler.From = Settings.EmailFrom;

                emailHandler.Body = emailHandler.Body.Replace("[[PROMOTIONTEXT]]", HMLExtended);
                // A zero discount hides the discount row with an inline style. Otherwise the row
                // is shown as a table row.
                emailHandler.Body = emailHandler.Body.Replace("[[DISCOUNTDISPLAY]]", _purchaseInfo.Discount == 0 ? "display:none;mso-hide:all;" : "display:table-row");

                // Orders with the to-go delivery method also copy the addresses returned by
                // Cart.ReturnBccToGo.
                if (base.PurchaseInfo.Address.IdDeliveryMethod == Settings.DeliveryMethodToGo)
                {
                    emailHandler.Bcc.AddRange(Cart.ReturnBccToGo().Split(';'));
                }

                // Split keeps empty entries, so "x;y;" adds "x", "y" and an empty string to Bcc.
                emailHandler.Bcc.AddRange(Settings.CARTPURCHASEBCC.Split(';'));

                emailHandler.Smtp = Settings.SMTP;
                emailHandler.Port = Settings.SmtpPort;
                emailHandler.Subject = FormatSubject(Settings.CARTPURCHASESUBJECT);
                emailHandler.IsHtml = Settings.CARTPURCHASEISHTML;
                emailHandler.Login = Settings.SmtpLogin;
                emailHandler.Password = Settings.SmtpPassword;

                emailHandler.IsSecure = Settings.CARTPURCHASEISSECURE;
                emailHandler.AllowPoolName = Settings.AllowPoolName;
                emailHandler.SmtpPoolName = Settings.SmtpPoolName;

                return emailHandler.sendEmail();
            }
            catch (System.Exception ex)
            {
                ErrorHandler errorHandler = new ErrorHandler();
                errorHandler.ErrorLog(ex, short.Parse(ConfigurationManager.AppSettings["IDSourceApp"]));

                return false;
            }
        }

        private string FormatSubject(string pSubject)
        {
            // Always fills [[ORDERID]]. Address.DeliveryMethodName is read only when its
            // placeholder is present, so a subject without it never touches the address.
            string lSubject = pSubject.Replace("[[ORDERID]]", _purchaseInfo.OrderId);

            if (lSubject.IndexOf("[[DELIVERYMETHODNAME]]") > -1)
            {
                lSubject = lSubject.Replace("[[DELIVERYMETHODNAME]]", _purchaseInfo.Address.DeliveryMethodName);
            }

            return lSubject;
        }

        /// <summary>
        /// Runs the coupon query for the cart and item. If several rows come back, the last one
        /// wins; if none come back, a default result object is returned.
        /// </summary>
        public static AddOrDeleteCouponResult ValidateAddGiftCertificateCuponToCart(Guid IDCart, string cupon, string SKU, int IDProduct, int IDAttribute, int Quantity)
        {
            var coupon = new AddOrDeleteCouponResult();

            try
            {
                using (PELNEVOCartEntities entities = new PELNEVOCartEntities())
                {
                    foreach (var c in entities.ValidateAddGiftCertificateCuponToCart(IDCart, cupon, SKU, IDProduct, IDAttribute, Quantity))
                    {
                        coupon = new AddOrDeleteCouponResult()
                        {
                            CODE = c.CODE,
                            ProductPriceWithDiscount = c.TotalWithDiscount,
                            Discount = c.Discount,
                            MinPurchaseAmount = c.MinPurchaseAmount,
                            DisplayDiscount = c.DisplayDiscount
                        };
                    }
                }

                return coupon;
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        /// <summary>
        /// Sends the products to the discount service and, on success, replaces the cart's
        /// temporary discount rows with the returned values. Returns the service's Ok flag, and on
        /// error logs twice and rethrows.
        /// </summary>
        public static bool GetProductsDiscount(string IDCart, List<InfoArticulo> products)
        {
            try
            {
                Criterio request = new Criterio();
                request.ListaArticulos = products.ToArray();
                // The articles are carried in one Criterio object, which is the request body sent
                // to the service.
                string RequestJson = Lanlanix.Shared.Request.ResponseObject.Serialize<List<Criterio>>(request);

                #region CallWsDiscounts
                string Url = System.Configuration.ConfigurationManager.AppSettings["PrilevoDiscountsURLService"];

                #region Send data to Service
                WebClient web = new WebClient();

                web.Headers[HttpRequestHeader.ContentType] = "application/json";
                web.Encoding = Encoding.UTF8;

                srv_Discount.ResponseObject response = Lanlanix.Shared.Request.ResponseObject.Deserialize<srv_Discount.ResponseObject>(web.UploadString(Url, "POST", RequestJson));

                bool result = response.Ok;

                if (!response.Ok)
                {
                    System.Exception exResp = new System.Exception("Error al consultar descuento |  " + Convert.ToString(response.Messages), null);
                    ErrorHandler errorHandler = new ErrorHandler();
                    errorHandler.ErrorLog(exResp, short.Parse(System.Configuration.ConfigurationManager.AppSettings["IDSourceApp"]));
                }

                #region Save in temporary Discount table
                if (response.Ok)
                {
                    var productsDiscount = Lanlanix.Shared.Request.ResponseObject.Deserialize<List<InfoArticulo>>(Convert.ToString(response.Value));

                    using (PELNEVOCartEntities db = new PELNEVOCartEntities())
                    {
                        // Deletes the cart's old rows and saves before the inserts, in a separate
                        // SaveChanges. If an insert then fails, the cart is left with no rows.
                        db.TempGiftCertificateProductDiscounts.Where(a => a.IDCart == IDCart).ToList().ForEach(b => db.TempGiftCertificateProductDiscounts.Remove(b));
                        db.SaveChanges();

                        foreach (var pro in productsDiscount)
                        {
                            TempGiftCertificateProductDiscount productDiscount = new TempGiftCertificateProductDiscount()
                            {
                                Articulo = pro.Articulo,
                                DescConvenio = (decimal)pro.DescConvenio,
                                DescCorporativo = (decimal)pro.DescCorporativo,
                                DescProveedor = (decimal)pro.DescProveedor,
                                IDCart = IDCart,
                                CreateDate = DateTime.Now,
                                CreateProgId = "SERVICE",
                                CreateUserId = "SERVICE"
                            };

                            db.TempGiftCertificateProductDiscounts.Add(productDiscount);

                        }
                        db.SaveChanges();
                    }
                }
                #endregion

                return result;
                #endregion


                #endregion
            }
            catch (System.Exception Ex)
            {
                ErrorHandler errorHandler = new ErrorHandler();
                errorHandler.ErrorLog(Ex, short.Parse(ConfigurationManager.AppSettings["IDSourceApp"]));

                // A second log entry records the serialized product list that failed, then the
                // original exception is rethrown.
                System.Exception exResp = new System.Exception("Error al Obtener descuento:  " + Lanlanix.Shared.Request.ResponseObject.Serialize<List<InfoArticulo>>(products), null);
                errorHandler.ErrorLog(exResp, short.Parse(ConfigurationManager.AppSettings["IDSourceApp"]));

                throw Ex;
            }
        }

        /// <summary>
        /// Reads discounts for the SKU, product and cart. The last row wins and DescConvenio is
        /// always 0. Calling .Value on a null discount throws InvalidOperationException, which is
        /// rethrown. With no rows, an empty object comes back with Articulo unset.
        /// </summary>
        public static InfoArticulo GETProductDiscountFromDB(string coupon, int IDProduct, string SKU, Guid? IDCart)
        {
            var discounts = new InfoArticulo();

            try
            {
                using (PELNEVOCartEntities db = new PELNEVOCartEntities())
                {
                    foreach (var p in db.GETProductDiscountFromDB(SKU, IDProduct, IDCart))
                    {
                        discounts = new InfoArticulo()
                        {
                            Articulo = SKU,
                            DescConvenio = 0,
                            DescCorporativo = (float)p.CorporationDiscount.Value,
                            DescProveedor = (float)p.SupplierDiscount.Value
                        };
                    }
                }
                return discounts;
            }
            catch (Exception Ex)
            {
                throw Ex;
            }
        }

        /// <summary>
        /// Inserts one rating row stamped with "WS" as creator. Returns true when SaveChanges
        /// reports at least one entity written, and rethrows any exception.
        /// </summary>
        public static bool SavePurchaseRating(SurveyPurchaseRating request)
        {
            int number = 0;

            try
            {
                using (PELNEVOCartEntities entities = new PELNEVOCartEntities())
                {
                    // Fields are copied from the request as they are, with no checks; the date is
                    // local server time.
                    PurchaseRating purchaseRating = new PurchaseRating()
                    {
                        InvoiceNumber = request.InvoiceNumber,
                        PurchaseRating1 = request.PurchaseRating,
                        ShippingRating = request.ShippingRating,
                        UserIdentification = request.UserIdentification,
                        Source = request.Source,
                        CreateDate = DateTime.Now,
                        CreateProgId = "WS",
                        CreateUserId = "WS"
                    };

                    entities.PurchaseRatings.Add(purchaseRating);
                    number = entities.SaveChanges();
                }

                return number > 0;
            }
            catch (Exception)
            {
                throw;
            }
        }
    }
}
