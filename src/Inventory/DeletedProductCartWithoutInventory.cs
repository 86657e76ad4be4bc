/*
 * Records one cart line in the DeletedProductCartWithoutInventories table through the cart
 * database context, and also serves as the data contract that carries it. The single method copies
 * the request's seven fields onto the model entity of the same name, stamps the creation audit
 * fields, and saves it in its own context.
 */
using System;
using System.Runtime.Serialization;
using Lanlanix.BLPrilevo.Model;

namespace Lanlanix.BrivoTia.Inventory {
    [DataContract]
    public class DeletedProductCartWithoutInventory {
        private int _iDClient;
        private string _productSku;
        private int _quantity;
        private int _stockQuantity;
        private string _iDCart;
        /// <summary>
        /// Nullable, so a request may leave SendNotification and MaximumNoticePeriod unset; null is
        /// copied onto the entity unchanged.
        /// </summary>
        private bool? _sendNotification;
        private int? _maximumNoticePeriod;

        [DataMember]
        public int IDClient {
            get { return _iDClient; }
            set { _iDClient = value; }
            
        }

        [DataMember]
        public string ProductSku {
            get { return _productSku; }
            set { _productSku = value; }
        }

        [DataMember]
        public int Quantity {
            get { return _quantity; }
            set { _quantity = value; }
        }

        [DataMember]
        public int StockQuantity {
            get { return _stockQuantity; }
            set { _stockQuantity = value; }
        }

        [DataMember]
        public string IDCart {
            get { return _iDCart; }
            set { _iDCart = value; }
        }

        [DataMember]
        public bool? SendNotification {
            get { return _sendNotification; }
            set { _sendNotification = value; }
        }

        [DataMember]
        public int? MaximumNoticePeriod {
            get { return _maximumNoticePeriod; }
            set { _maximumNoticePeriod = value; }
        }

        /// <summary>
        /// Reads only from request, never from this instance, so any instance can make the call. A
        /// null request throws NullReferenceException inside the try, and the catch rethrows it.
        /// </summary>
        public bool AddDeletedProductCartWithoutInventory(DeletedProductCartWithoutInventory request) {
            int result = 0;
            try {
                using (var db = new PELNEVOCartEntities()) {
                    // Fully qualified because this class has the same name as the model entity.
                    var elementToAdd = new BLPrilevo.Model.DeletedProductCartWithoutInventory();
                    elementToAdd.IDClient = request.IDClient;
                    elementToAdd.ProductSku = request.ProductSku;
                    elementToAdd.Quantity = request.Quantity;
                    elementToAdd.StockQuantity = request.StockQuantity;
                    elementToAdd.IDCart = request.IDCart;
                    elementToAdd.SendNotification = request.SendNotification;
                    elementToAdd.MaximumNoticePeriod = request.MaximumNoticePeriod;
                    // Server local time, not UTC. The audit user and program ids are both fixed to
                    // WS.
                    elementToAdd.CreateDate = DateTime.Now;
                    elementToAdd.CreateUserId = "WS";
                    elementToAdd.CreateProgId = "WS";

                    db.DeletedProductCartWithoutInventories.Add(elementToAdd);
                    result = db.SaveChanges();

                }

                // SaveChanges returns the count of rows written, so true means the single insert
                // landed; a database error throws instead of returning false.
                return result > 0;
            } catch (Exception ex) {

                throw ex;
            }
        }
    }
}
