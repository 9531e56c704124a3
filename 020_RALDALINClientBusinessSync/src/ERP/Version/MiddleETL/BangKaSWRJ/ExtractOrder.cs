/*
 * Configures the base order extraction for this ERP: the bill names to extract, their mapping to
 * upload order types, the per-shop ERP database name and the prefix for the sync tables.
 */
using RALDALIN.Client.Business.Sync.MyDBHelper;
using RALDALIN.Client.Infrastructure;
using RALDALIN.Client.Model;
using RALDALIN.Client.Model.Enum;
using System.Collections.Generic;

namespace RALDALIN.Client.Business.Sync.ERP.Version.MiddleETL.BangKaSWRJ
{
    public class ExtractOrder : Base.ExtractOrder
    {
        /// <summary>
        /// 单据类型映射mapper
        /// </summary>
        protected override Dictionary<string, EnumUpOrderType> _dicBillTypeMapper
        {
            get
            {
                // A new dictionary is built on every read, so changes by a caller do not carry
                // over to later reads.
                var dic = new Dictionary<string, EnumUpOrderType>();
                dic.Add("销售单", EnumUpOrderType.XC);
                dic.Add("销售退货单", EnumUpOrderType.XT);
                dic.Add("采购单", EnumUpOrderType.JC);
                dic.Add("采购退货单", EnumUpOrderType.JT);
                return dic;
            }
        }

        protected override string GetErpDbName(int shopId)
        {
            // Looked up with the shop id as text and the key "dbname", giving each shop its own
            // ERP database.
            return WebConfigHelper.GetappSettings(shopId.ToString(), "dbname");
        }

        protected override string _dbFullName
        {
            get
            {
                // The double dot uses the default schema of raldalin_sys_data when this prefix
                // qualifies table names.
                return "raldalin_sys_data..";
            }
        }

        protected override List<string> _mutitleOrderType
        {
            get
            {
              // The same four bill names as the mapper keys, so every listed type has a mapping to
              // XC, XT, JC or JT.
              return new List<string>() {
                  "销售单","销售退货单","采购单","采购退货单"
              };
            }
        }


    }
}
