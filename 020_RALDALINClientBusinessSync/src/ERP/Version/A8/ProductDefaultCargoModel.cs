using System;

namespace RALDALIN.Client.Business.Sync.ERP.Version.A8
{
    /// <summary>
    /// Holds a product's default expense type, warehouse and cargo location, each as an id with its
    /// full name.
    /// </summary>
    public class ProductDefaultCargoModel
    {
        // 商品ERP内码
        public string PtypeId { get; set; }
        /// <summary>
        /// 仓库id
        /// </summary>
        public string StypeId { get; set; }
        /// <summary>
        /// 仓库全名
        /// </summary>
        public string Sfullname { get; set; }
        /// <summary>
        /// 仓库id
        /// </summary>
        public string KtypeId { get; set; }
        /// <summary>
        /// 仓库全名
        /// </summary>
        public string Kfullname { get; set; }
        /// <summary>
        /// 货位id
        /// </summary>
        public string CargoId { get; set; }
        /// <summary>
        /// 货位全名
        /// </summary>
        public string CargoFullname { get; set; }
    }
}
