namespace RALDALIN.Client.Model.APIParam
{
    /// <summary>
    /// Store licence data. Each licence name pairs with a ...Date field holding its validity
    /// period, and all dates are plain strings. FirmType is "1" for an enterprise and "2" for a
    /// medical institution.
    /// </summary>
    public class ParamStoreSetCertificates
    {
        /// <summary>
        /// 门店Id
        /// </summary>
        public string StoreId { get; set; }

        /// <summary>
        /// 经营范围
        /// </summary>
        public string Scope { get; set; }

        /// <summary>
        /// 药品经营/使用质量管理规范认证证书名称
        /// </summary>
        public string MedBizLic { get; set; }

        /// <summary>
        /// 药品经营/使用质量管理规范认证证书有效限期
        /// </summary>
        public string MedBizLicDate { get; set; }

        /// <summary>
        /// 药品经营许可证名称
        /// </summary>
        public string MedApparatusBizLic { get; set; }

        /// <summary>
        /// 药品经营许可证有效期限
        /// </summary>
        public string MedApparatusBizLicDate { get; set; }

        /// <summary>
        /// 食品流通许可证名称
        /// </summary>
        public string FoodCirculateLic { get; set; }

        /// <summary>
        /// 食品流通许可证有效期限
        /// </summary>
        public string FoodCirculateLicDate { get; set; }

        /// <summary>
        /// GSP认证证书名称
        /// </summary>
        public string GSPLic { get; set; }

        /// <summary>
        /// GSP认证证书有效期限
        /// </summary>
        public string GSPLicDate { get; set; }

        /// <summary>
        /// 医疗机构执业许可证或诊所备案证书名称
        /// </summary>
        public string MedInstitutionLic { get; set; }

        /// <summary>
        /// 医疗机构执业许可证或诊所备案证书有效期限
        /// </summary>
        public string MedInstitutionLicDate { get; set; }

        /// <summary>
        /// 营业执照名称
        /// </summary>
        public string LegalPowerLic { get; set; }

        /// <summary>
        /// 营业执照有效期限
        /// </summary>
        public string LegalPowerLicDate { get; set; }

        /// <summary>
        /// 单位类型（1企业2医疗机构）
        /// </summary>
        public string FirmType { get; set; }
    }
}
