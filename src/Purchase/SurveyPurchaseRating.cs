/*
 * A data contract carrying one purchase's survey: invoice, purchase and shipping ratings, user
 * identification and source, matching PurchaseRating without its id and audit columns.
 */
using System.Runtime.Serialization;

namespace Lanlanix.BrivoTia.Purchase
{
    [DataContract]
    public class SurveyPurchaseRating
    {
        [DataMember]
        public string InvoiceNumber { get; set; }

        [DataMember]
        public int PurchaseRating { get; set; }

        [DataMember]
        public int ShippingRating { get; set; }

        [DataMember]
        public string UserIdentification { get; set; }

        [DataMember]
        public string Source { get; set; }
    }
}
