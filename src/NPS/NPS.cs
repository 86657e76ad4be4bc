/*
 * Carries one user's NPS score and stores it through the context's InsertNPSInfo call, reporting
 * success as a bool.
 */
using System;
using BLEcommerce.Config.Error;
using Lanlanix.BLPrilevo.Model;
using System.Data.Entity;
using System.Runtime.Serialization;

namespace Lanlanix.BrivoTia.NPS
{
    [DataContract]
    public class NPS
    {

        private string _userId;
        private int _npsvalue;

        [DataMember]
        public string UserId
        {
            get { return _userId; }
            set { _userId = value; }

        }

        [DataMember]
        public int Npsvalue
        {
            get { return _npsvalue; }
            set { _npsvalue = value; }

        }

        /// <summary>
        /// Returns true once the insert call returns; any exception is logged under the IDSourceApp
        /// id and turned into false.
        /// </summary>
        public static bool SaveNPS(NPS obj)
        {
            try
            {
                using (var db = new PELNEVOCartEntities())
                {
                    // The middle argument is always the literal N/A; callers cannot supply it.
                    db.InsertNPSInfo(obj.UserId, "N/A", obj.Npsvalue);
                }
                return true;

            }
            catch (Exception ex)
            {
                ErrorHandler err = new ErrorHandler();
                err.ErrorLog(ex, Int16.Parse(System.Configuration.ConfigurationManager.AppSettings["IDSourceApp"]));
                return false;
            }
        }


    }
}
