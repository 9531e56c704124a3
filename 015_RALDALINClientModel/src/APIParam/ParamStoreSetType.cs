namespace RALDALIN.Client.Model.APIParam
{
   
    /// <summary>
    /// 修改门店设置类型
    /// </summary>
    public class ParamStoreSetType
    {
        /// <summary>
        /// 点评门店Id
        /// </summary>
        public string storeId { get; set; }

        /// <summary>
        /// 门店类型Id
        /// </summary>
        public string typeId { get; set; }
    }
}
