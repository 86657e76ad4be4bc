/*
 * Defines the serializable records for exchange offers, their shop links and redemption rules, and
 * reads them from the cart database through PELNEVOCartEntities. GetAllExchanges takes the first
 * value returned by GetAllExchange and passes it to XMLManager.LoadCartByXML, which builds the
 * whole list in one step. GetRedemptionRules instead copies each returned row into a new
 * RedemptionRule by hand. Each read opens and disposes its own context, so calls share no state.
 * The data classes carry both DataContract and XML serialization attributes, so the same object
 * can go through either serializer.
 */
using BLEcommerce.Config.Error;
using Lanlanix.BrivoTia.Product;
using Lanlanix.BLPrilevo.Model;
using Lanlanix.Shared.Utilities;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Serialization;
using System.Xml.Serialization;

namespace Lanlanix.BrivoTia.Exchange
{
    /// <summary>
    /// XmlRoot names the element Detail when an Exchange is the root of an XML document.
    /// </summary>
    [DataContract()]
    [XmlRoot("Detail", IsNullable = false)]
    public class Exchange
    {
        private string _laboratorio;
        private string _Codigo;
        private string _Descripcion;
        private string _Mensaje_cliente;


        [DataMember()]
        [XmlAttribute("Laboratory")]
        public String Laboratory
        {
            get { return _laboratory; }
            set { _laboratory = value; }
        }

        private string _laboratory;
        [DataMember()]
        [XmlAttribute()]
        public string Code
        {
            get { return _code; }
            set { _code = value; }
        }

        private string _code;
        [DataMember()]
        [XmlAttribute()]
        public string Description
        {
            get { return _description; }
            set { _description = value; }
        }

        private string _description;
        [DataMember()]
        [XmlAttribute()]
        public string CustomerMessage
        {
            get { return _customerMessage; }
            set { _customerMessage = value; }
        }

        private string _customerMessage;

        private DateTime _startDate;
        private DateTime _endDate;
        private Int32 _stage;
        private List<ImageFile> _images;
        private Int32 _maximum;
        private Int32 _minimum;
        private Int32 _points;
        private string _mechanics;

        /// <summary>
        /// XmlSerializer writes DateTime attributes in xs:dateTime form, and an unset date is
        /// DateTime.MinValue rather than null.
        /// </summary>
        [DataMember()]
        [XmlAttribute()]
        public DateTime StartDate
        {
            get { return _startDate; }
            set { _startDate = value; }
        }

        [DataMember()]
        [XmlAttribute()]
        public DateTime EndDate
        {
            get { return _endDate; }
            set { _endDate = value; }
        }

        [DataMember()]
        [XmlAttribute()]
        public Int32 Stage
        {
            get { return _stage; }
            set { _stage = value; }
        }

        /// <summary>
        /// Images has no XmlAttribute because a list cannot be an attribute, so XmlSerializer
        /// writes it as nested elements; it stays null until assigned.
        /// </summary>
        [DataMember()]
        public List<ImageFile> Images
        {
            get { return _images; }
            set { _images = value; }
        }

        [DataMember()]
        [XmlAttribute()]
        public Int32 Maximum
        {
            get { return _maximum; }
            set { _maximum = value; }
        }

        [DataMember()]
        [XmlAttribute()]
        public Int32 Minimum
        {
            get { return _minimum; }
            set { _minimum = value; }
        }

        [DataMember()]
        [XmlAttribute()]
        public int Points
        {
            get { return _points; }
            set { _points = value; }
        }

        [DataMember()]
        [XmlAttribute()]
        public string Mechanics
        {
            get { return _mechanics; }
            set { _mechanics = value; }
        }

        [DataMember()]
        [XmlAttribute()]
        public int IDProduct
        {
            get { return _iDProduct; }
            set { _iDProduct = value; }
        }

        private int _iDProduct;
        [DataMember()]
        [XmlAttribute()]
        public string URL
        {
            get { return _uRL; }
            set { _uRL = value; }
        }

        /// <summary>
        /// Unlike the other string fields, this one starts as an empty string, so URL reads as
        /// empty rather than null on a new object or when the attribute is absent.
        /// </summary>
        private string _uRL = string.Empty;

        public static List<Exchange> GetAllExchanges()
        {
            try
            {
                using (PELNEVOCartEntities dbContext = new PELNEVOCartEntities())
                {
                    // Only the first returned value is used; FirstOrDefault gives null when the
                    // call returns nothing, which leads to the empty list below.
                    var lsExchange = dbContext.GetAllExchange().FirstOrDefault();
                    if (lsExchange != null)
                    {
                        // The single value is deserialized as a whole List of Exchange, so every
                        // exchange comes back from this one call.
                        return XMLManager.LoadCartByXML<List<Exchange>>(lsExchange);
                    }
                    else
                    {
                        return new List<Exchange>();
                    }
                }
            }
            catch (Exception ex)
            {

                throw ex;
            }
        }
    }

    /// <summary>
    /// Pairs an exchange ID with a shop ID; both are int attributes, so a missing value reads as 0.
    /// </summary>
    [DataContract()]
    public class ExchangeByShop
    {
        private int _iDExchange;
        private int _iDShop;

        [DataMember()]
        [XmlAttribute()]
        public int IDExchange
        {
            get { return _iDExchange; }
            set { _iDExchange = value; }
        }

        [DataMember()]
        [XmlAttribute()]
        public int IDShop
        {
            get { return _iDShop; }
            set { _iDShop = value; }
        }
    }

    /// <summary>
    /// IDRule is nullable, so a row without an ID keeps null instead of becoming 0.
    /// </summary>
    [DataContract()]
    public class RedemptionRule
    {
        [DataMember()]
        public Int32? IDRule { get; set; }

        [DataMember()]
        public string EcommerceMechanics { get; set; }

        [DataMember()]
        public string RuleName { get; set; }

        public static List<RedemptionRule> GetRedemptionRules(string pArgument)
        {
            // Created before the query, so a call that yields no rows returns an empty list rather
            // than null.
            List<RedemptionRule> result = new List<RedemptionRule>();

            try
            {
                using (PELNEVOCartEntities dbContext = new PELNEVOCartEntities())
                {
                    // Only pArgument varies between calls; the other three arguments are fixed
                    // values sent unchanged each time.
                    var queryResult = dbContext.GetRedemptionRules(pArgument, "", 1, 1000000);

                    foreach (var item in queryResult)
                    {
                        var redemptionRule = new RedemptionRule();

                        redemptionRule.IDRule = item.IDRule;
                        redemptionRule.EcommerceMechanics = item.EcommerceMechanics;
                        redemptionRule.RuleName = item.RuleName;

                        result.Add(redemptionRule);
                    }
                }
                return result;
            }
            catch (Exception Exc)
            {
                throw Exc;
            }
        }
    }
}
