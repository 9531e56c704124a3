/*
 * A logic-free data carrier that pairs one store supplier with an ERP B-type record and its sync
 * status, shaped like RaldalinCustomerRelations. Unlike that class, it has no second ERP id, no
 * dbName and no delete flags.
 */
using System.Collections.Generic;

namespace RALDALIN.Client.Model
{
    public class RaldalinSupplierRelations
    {
        public int ID { get; set; }
        /// <summary>
        /// A string here, while the customer mapping uses an int store id, so code shared by the
        /// two classes cannot treat the ids alike.
        /// </summary>
        public string EcShopSupplierID { get; set; }
        public string EcShopSupplierNo { get; set; }
        public string EcShopSupplierName { get; set; }
        public string ErpBtypeID { get; set; }
        public string ERPType { get; set; }
        public string ErpBtypeNo { get; set; }
        public string ErpBtypeName { get; set; }
        public string ErpBtypeTel { get; set; }
        /// <summary>
        /// Kept as a string, so no time format is checked or parsed here.
        /// </summary>
        public string CreateTime { get; set; }
        public int shopID { get; set; }
        public string Reason { get; set; }
        //-1新增，0默认，1待修改，2已修改，3修改失败
        public int state { get; set; }
        public string message { get; set; }

        public string YsTotal { get; set; }
        public string YfTotal { get; set; }

        public string EcshopPriceID { get; set; }

        public string Province { get; set; }
        public string City { get; set; }
        public string County { get; set; }
        public string Address { get; set; }
        public string Remark { get; set; }

        public string parName { get; set; }

        /// <summary>
        /// Can be null; the same role as in RaldalinCustomerRelations.
        /// </summary>
        public List<string> OFullName { get; set; }

        public string Area { get; set; }
    }
}
