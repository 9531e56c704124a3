/*
 * Overrides the ERP version 21.0 configuration on top of the T9V208 configuration. It sends the
 * accounting-set lookup through the base overload with the version tag "21.0". It builds the list
 * of customers that could not be linked from SQL that CMCustomerHelper supplies. For sync tasks
 * that list is a single top-N slice; otherwise the SQL goes to the paging helper on the shared
 * IDataBase, which carries page size, select and sort state into the fetch. It also reads numeric
 * header fields from the voucher configuration procedure after pushing four input parameters onto
 * the same database object.
 */
using System;
using RALDALIN.Client.Business.Sync.ERP.Version.CM.CMSQIIV210;
using RALDALIN.Client.Business.Sync.ERP.Version.GM.T9V208;
using RALDALIN.Client.Infrastructure.DataBase;
using RALDALIN.Client.Model;
using System.Data;
using RALDALIN.Client.Model.QueryParam;
using RALDALIN.Client.Model.CustomField;
using System.Collections.Generic;
using RALDALIN.Client.Infrastructure.Extension;

namespace RALDALIN.Client.Business.Sync.ERP.Version.GM.T9V210
{
    /// <summary>
    /// //配置 ERP版本：【V15.8/V21.0（1022/1124）/V23.0】
    /// </summary>
    public class Config : T9V208.Config
    {
        /// <summary>
        /// 备注( 需要增加 21.0 关于VIP打折和积分)
        /// </summary>
        /// <param name="dbServer"></param>
        /// <param name="dbUser"></param>
        /// <param name="dbPsw"></param>
        /// <returns></returns>
        public override List<ZTModel> GetAccounting(string dbServer, string dbUser, string dbPsw)
        {
            // Delegates to the base overload, passing "21.0" so the shared lookup applies this
            // version's rules.
            return GetAccounting(dbServer, dbUser, dbPsw, "21.0");
        }

        /// <summary>
        /// 获取无法关联列表
        /// </summary>
        /// <param name="cfg"></param>
        /// <param name="query"></param>
        /// <returns></returns>
        public override QueryListResult<RaldalinCustomerRelations> GetCustomerCanNot(IDataBase db, RaldalinConfig cfg, GetCustomerCanNotQuery query)
        {
            // Page index and size are set up front, so even the early return below carries them
            // back to the caller.
            QueryListResult<RaldalinCustomerRelations> result = new QueryListResult<RaldalinCustomerRelations>() { pageindex = query.pageIndex, pagesize = query.pageSize };

            // The false flag is the only difference from the Customer2 version of this method,
            // which passes true to the same helper.
            string strSql = CMCustomerHelper.GetCustomerCanNotSql(db, query, false);

            // A blank query means there is nothing to list, so the result goes back with only its
            // page index and size set.
            if (string.IsNullOrWhiteSpace(strSql))
            {
                return result;
            }

            if (query.isSyncTask)
            {
                // Sync tasks take only the first pageSize rows with no ordering, e.g. pageSize 50
                // wraps the query as select top 50 * from (...) y.
                string str2 = string.Format("select top {0} * from ({1}) y", query.pageSize, strSql);

                List<RaldalinCustomerRelations> customerList = db.GetDataTable(str2).ToEntitiyList<RaldalinCustomerRelations>();

                result.list = customerList;
                // count is set to the requested size rather than the number of rows returned, and
                // the slice is reported as page 1 of 1.
                result.count = query.pageSize;
                result.pagecount = 1;
                result.pageindex = 1;
            }
            else
            {
                // Page size, the wrapped select and the sort order are set on the shared db object
                // before GetResultToTable fetches the requested page and hands back total rows and
                // pages through its out parameters.
                db.PageSize = query.pageSize;
                db.AddSelect("(" + strSql + ") y", "y.ErpBtypeID");
                // Rows come back ordered by Reason ascending.
                db.SortColumnNames = "y.Reason asc";
                int count,pagecount;
                var dt = db.GetResultToTable(query.pageIndex, out count, out pagecount);
                result.list = dt.ToEntitiyList<RaldalinCustomerRelations>();
                result.count = count;
                result.pagecount = pagecount;
            }



            return result;
        }

        public override List<CustomFieldData> GetQtyCustomFieldData(IDataBase db, string billType, int inOrOut)
        {
            List<CustomFieldData> cfdList = new List<CustomFieldData>();

            DataTable dt = null;
            // Only bill type "16" with inOrOut 1 asks the procedure for extension-version data
            // (nDataArea 1). Every other combination asks for standard data (nDataArea 0), and the
            // two branches are otherwise identical.
            if (billType == "16" && inOrOut == 1)
            {
                //21.0或者标准版      
                db.AddInParam("nTabType", 2); //2:表头 ,4:表体 ,1一定在头 , 999：不论在表头表体
                db.AddInParam("nDataArea", 1); //0:标准版数据 ,1:扩展版数据,2:增强版数据 ,999：取和扩展版一样的数据

                db.AddInParam("VchType", billType);
                db.AddInParam("IsPlugInVchtype", 0); //0,1

                // The parameters queued above are consumed by this call; a null or empty table
                // yields an empty list.
                dt = db.GetDataTableByProc("P_XIWA_LoadVchConfig");
                if (dt == null || dt.Rows.Count == 0)
                {
                    return cfdList;
                }
                DataRow[] drs = dt.Select();
                for (int i = 0; i < drs.Length; i++)
                {
                    DataRow dr = drs[i];
                    //只需要输入的字段和隐藏域
                    if (dr["visible"].ToBoolean() && dr["Type"].ToString() == "数值")
                    {
                        CustomFieldData m = new CustomFieldData()
                        {
                            Label = dr["showName"].ToString(),
                            DataField = dr["columnName"].ToString()
                        };
                        cfdList.Add(m);
                    }
                }
            }
            else
            {
                //21.0或者标准版      
                db.AddInParam("nTabType", 2); //2:表头 ,4:表体 ,1一定在头 , 999：不论在表头表体
                // nDataArea 0 is the only difference from the branch above.
                db.AddInParam("nDataArea", 0); //0:标准版数据 ,1:扩展版数据,2:增强版数据 ,999：取和扩展版一样的数据

                db.AddInParam("VchType", billType);
                db.AddInParam("IsPlugInVchtype", 0); //0,1

                dt = db.GetDataTableByProc("P_XIWA_LoadVchConfig");
                if (dt == null || dt.Rows.Count == 0)
                {
                    return cfdList;
                }
                DataRow[] drs = dt.Select();
                for (int i = 0; i < drs.Length; i++)
                {
                    DataRow dr = drs[i];
                    //只需要输入的字段和隐藏域
                    if (dr["visible"].ToBoolean() && dr["Type"].ToString() == "数值")
                    {
                        CustomFieldData m = new CustomFieldData()
                        {
                            Label = dr["showName"].ToString(),
                            DataField = dr["columnName"].ToString()
                        };
                        cfdList.Add(m);
                    }
                }
            }

            return cfdList;
        }
    }
}
