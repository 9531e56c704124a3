/*
 * A logic-free data carrier that pairs one store customer, given by the EcShopStore fields, with
 * an ERP B-type record and its sync status. Times and totals are kept as strings, so this class
 * enforces no date or number format. The state field holds the edit status codes listed beside it.
 */
using System.Collections.Generic;

namespace RALDALIN.Client.Model
{
    public class RaldalinCustomerRelations
    {
        public int ID { get; set; }
        public int EcShopStoreID { get; set; }
        public string EcShopStoreNo { get; set; }
        public string EcShopStoreName { get; set; }
        public string ErpBtypeID { get; set; }

        public string ErpBtypeId2 { get; set; }

        public string ERPType { get; set; }
        public string ErpBtypeNo { get; set; }
        public string ErpBtypeName { get; set; }
        public string ErpBtypeTel { get; set; }
        public string CreateTime { get; set; }
        public string ErpCreateTime { get; set; }
        public string ErpUpdateTime { get; set; }
        public int shopID { get; set; }
        public string Reason { get; set; }
        //-1新增，0默认，1待修改，2已修改，3修改失败
        public int state { get; set; }
        public string message { get; set; }

        /// <summary>
        /// Receivable and payable totals are strings, so any arithmetic needs parsing by the
        /// caller.
        /// </summary>
        public string YsTotal { get; set; }
        public string YfTotal { get; set; }

        public string EcshopPriceID { get; set; }

        /// <summary>
        /// IsEcDelete and Deleted are separate int flags, and nothing in this class ties one to the
        /// other.
        /// </summary>
        public int IsEcDelete { get; set; }
        public int Deleted { get; set; }

        public string dbName { get; set; }

        public string Province { get; set; }
        public string City { get; set; }
        public string County { get; set; }
        public string Address { get; set; }
        public string Remark { get; set; }

        public string parName { get; set; }

        /// <summary>
        /// Has no initializer, so it is null unless assigned. Check it before iterating.
        /// </summary>
        public List<string> OFullName { get; set; }

        public string CID { get; set; }
        public string ErpSendWay { get; set; }

        public string Area { get; set; }

        public string Erec { get; set; }
    }
}
