/*
 * Holds one row about an ERP customer's scope and licence data for a shop, with SyncState and
 * ErrorMsg recording the sync result. Each licence field is paired with a separate date string,
 * and the two Str properties render the nullable timestamps as text.
 */
using System;

namespace RALDALIN.Client.Model
{
    public class RaldalinCustomerScopeLog
    {
        public int Id { get; set; }

        public int ShopId { get; set; }

        public string ErpCustomerId { get; set; }

        public string ErpCustomerNo { get; set; }

        public string ErpCustomerName { get; set; }

        public string ScopeInfo { get; set; }

        public int SyncState { get; set; }

        public string ErrorMsg { get; set; }

        public DateTime? CreateTime { get; set; }

        /// <summary>
        /// Null when CreateTime is null; otherwise 24-hour year-month-day hour:minute:second text.
        /// </summary>
        public string CreateTimeStr { get { return CreateTime?.ToString("yyyy-MM-dd HH:mm:ss"); } }

        public DateTime? UpdateTime { get; set; }

        /// <summary>
        /// Same rule as CreateTimeStr, applied to UpdateTime.
        /// </summary>
        public string UpdateTimeStr { get { return UpdateTime?.ToString("yyyy-MM-dd HH:mm:ss"); } }

        public int EcShopCustomerId { get; set; }

        public string Scope { get; set; }

        public string MedBizLic { get; set; }

        public string MedBizLicDate { get; set; }

        public string MedApparatusBizLic { get; set; }

        public string MedApparatusBizLicDate { get; set; }

        public string FoodCirculateLic { get; set; }

        public string FoodCirculateLicDate { get; set; }

        public string GSPLic { get; set; }

        public string GSPLicDate { get; set; }

        public string MedInstitutionLic { get; set; }

        public string MedInstitutionLicDate { get; set; }

        public string LegalPowerLic { get; set; }

        public string LegalPowerLicDate { get; set; }

        public string FirmType { get; set; }

        public string FirmTypeName { get; set; }
    }
}
