/*
 * Maps one Ecshop storage, given by string ID, number and name, to an ERP storage and a stype for
 * a shop.
 */
namespace RALDALIN.Client.Model
{
    public class RaldalinStorageRelations
    {
        public int ID { get; set; }

        public string EcShopStorageID { get; set; }

        public string EcShopStorageNo { get; set; }

        public string EcShopStorageName { get; set; }
        /// <summary>
        /// ERP中的仓库ID，对应于ERP的仓库
        /// 自己平台暂存的时候不需要
        /// </summary>
        public int ErpStorageID { get; set; }
        /// <summary>
        /// ERP类型
        /// </summary>
        public string ERPType { get; set; }

        /// <summary>
        /// Erp的仓库编号
        /// </summary>
        public string ErpStorageNo { get; set; }
        /// <summary>
        /// Erp的仓库名称
        /// </summary>
        public string ErpStorageName { get; set; }

        /// <summary>
        /// CargoID and SId are strings with no default, so they stay null when not supplied.
        /// </summary>
        public string CargoID { get; set; }
        /// <summary>
        /// 电商的分仓货主
        /// </summary>
        public string SId { get; set; }

        /// <summary>
        /// The Stype set is kept alongside the ErpStorage set; this class does not link the two.
        /// </summary>
        public string StypeId { get; set; }

        public string StypeNo { get; set; }

        public string StypeName { get; set; }

        /// <summary>
        /// CreateTime is a string here, not a DateTime.
        /// </summary>
        public string CreateTime { get; set; }

        public int ShopID { get; set; }


        public string Reason { get; set; }

        public string message { get; set; }
        /// <summary>
        /// IsEcDelete is an int flag, like the member of the same name on RaldalinProductRelations.
        /// </summary>
        public int IsEcDelete { get; set; }


        public string DbName { get; set; }
    }
}
