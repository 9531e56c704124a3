/*
 * Builds the customer warning list for one shop as a union of up to five sections, each tagged
 * with a Reason number and a message. The sections are new units (1), changed units (2), relations
 * whose unit is gone (3), duplicate codes or names (4) and recorded failures (5). ReasonType
 * chooses which sections are joined. The union is wrapped as derived table y, then optional code
 * and name filters are added and one page is read through db.
 */
using RALDALIN.Client.Business.Sync.ERP.Version.YY.T1;
using RALDALIN.Client.Infrastructure;
using RALDALIN.Client.Infrastructure.DataBase;
using RALDALIN.Client.Infrastructure.Extension;
using RALDALIN.Client.Model;
using RALDALIN.Msg.Push;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Text;

namespace RALDALIN.Client.Business.Sync.ERP.Version.YY.T1126
{
    /// <summary>
    /// 基础配置
    /// </summary>
    public class Config : T1.Config
    {
        /// <summary>
        /// 获取客户预警信息
        /// </summary>
        /// <param name="ErpCustomerNo"></param>
        /// <param name="ErpCustomerName"></param>
        /// <param name="ReasonType"></param>
        /// <param name="shopID"></param>
        /// <param name="pageCurrent"></param>
        /// <param name="pageSize"></param>
        /// <param name="rowCount"></param>
        /// <returns></returns>
        public override List<RaldalinCustomerRelations> GetCustomerCanNot(IDataBase db, string ErpCustomerNo, string ErpCustomerName, string ReasonType, int shopID, int pageCurrent, int pageSize, out int rowCount)
        {
            // Split always yields at least one element, so an empty ReasonType gives [""] and
            // selects every section, as does any list containing "0". "1,3" selects only the new
            // and deleted sections.
            string[] reasonTypeValue = ReasonType.Split(',');
            bool reasonTypeIsEmpty = reasonTypeValue.Length == 0 || reasonTypeValue.Contains("0") || reasonTypeValue.Contains("");
            //查询往来单位ERP预警信息
            StringBuilder sbSql = new StringBuilder();
            //新增==>ERP往来单位预警信息
            if (reasonTypeIsEmpty || reasonTypeValue.Contains("1"))
            {
                // New customers: no relation row and no failure row for this shop, and both code
                // and name are unique among customer leaf units (s_SonCount=0) that are not
                // marked s_Syb=-1.
                sbSql.Append(string.Format(@" select b.S_ID as ErpBtypeID,b.u_Code as ErpBtypeNo,b.u_Name as ErpBtypeName,b.mobileTel as ErpBtypeTel,
                b.Areceive as YsTotal,b.APayDue as YfTotal,1 as Reason,0 as EcShopStoreID,'新增' as message
                from Units b LEFT JOIN {0}RaldalinCustomerRelations qc on qc.ErpBtypeID=b.S_ID and qc.shopID={1}
                left join {2}RaldalinCustomerFail qpf on qpf.ErpBtypeID=b.S_ID and qpf.shopID={3}
                left join (select u_Code,count(0) as num from Units b where b.s_Syb != -1 and b.s_SonCount=0 and (b.UnitClass = '客户' or b.UnitClass = '两者皆是') GROUP BY b.u_Code )g1 on g1.u_Code=b.u_Code and g1.num>1
                left join (select u_Name,count(0) as num from Units b where b.s_Syb != -1 and b.s_SonCount=0 and (b.UnitClass = '客户' or b.UnitClass = '两者皆是') GROUP BY b.u_Name )g2 on g2.u_Name=b.u_Name and g2.num>1
                where b.s_Syb != -1 and b.s_SonCount=0 and qc.ErpBtypeID is NULL  and qpf.ErpBtypeID is null
                and g1.u_Code is null and g2.u_Name is null
                and (b.UnitClass = '客户' or b.UnitClass = '两者皆是')
               ", "raldalin_sys_data..", shopID, "raldalin_sys_data..", shopID));
            }
            //修改==>ERP往来单位预警信息
            if (reasonTypeIsEmpty || reasonTypeValue.Contains("2"))
            {
                // " union ALL " goes only between sections, so the first section chosen starts the
                // statement with no leading union.
                if (sbSql.Length > 0)
                {
                    sbSql.AppendLine(" union ALL ");
                }
                // Changed units are mapped leaf customers with no failure row whose name or code
                // differs from the relation. Differing receivable or payable totals also count,
                // with nulls compared as 0. They must still be unique by code and name, and they
                // carry the relation's EcShopStoreID.
                sbSql.Append(string.Format(@" 
                --修改 
                 select b.S_ID as ErpBtypeID,b.u_Code as ErpBtypeNo,b.u_Name as ErpBtypeName,b.mobileTel as ErpBtypeTel,
                 b.Areceive as YsTotal,b.APayDue as YfTotal,2 as Reason,qc.EcShopStoreID,'修改' as message
                 from Units b LEFT JOIN {0}RaldalinCustomerRelations qc on qc.ErpBtypeID=b.S_ID and qc.shopID={1}
                 left join {2}RaldalinCustomerFail qpf on qpf.ErpBtypeID=b.S_ID and qpf.shopID={3}
                left join (select u_Code,count(0) as num from Units b where b.s_Syb != -1 and b.s_SonCount=0 and (b.UnitClass = '客户' or b.UnitClass = '两者皆是') GROUP BY b.u_Code )g1 on g1.u_Code=b.u_Code and g1.num>1
                left join (select u_Name,count(0) as num from Units b where b.s_Syb != -1 and b.s_SonCount=0 and (b.UnitClass = '客户' or b.UnitClass = '两者皆是') GROUP BY b.u_Name )g2 on g2.u_Name=b.u_Name and g2.num>1
                 where b.s_Syb != -1 and b.s_SonCount=0 and qc.ErpBtypeID is not NULL and qpf.ErpBtypeID is null
                 and (b.u_Name!= qc.ErpBtypeName Or b.u_Code!=qc.ErpBtypeNo or isnull(b.Areceive,0)!=isnull(qc.YsTotal,0) or isnull(b.APayDue,0)!=isnull(qc.YfTotal,0) )
                 and g1.u_Code is null and g2.u_Name is null
                 and(b.UnitClass = '客户' or b.UnitClass = '两者皆是')
                 ", "raldalin_sys_data..", shopID, "raldalin_sys_data..", shopID));
            }
            //删除==>ERP往来单位预警信息
            if (reasonTypeIsEmpty || reasonTypeValue.Contains("3"))
            {
                if (sbSql.Length > 0)
                {
                    sbSql.AppendLine(" union ALL ");
                }
                // Unit rows with s_Syb = -1 fail the join condition, so relations for such units
                // are reported as deleted just like relations whose unit no longer exists. Phone
                // and totals are filled with blanks and zeros.
                sbSql.Append(string.Format(@" 
                --删除
                select qc.ErpBtypeID,qc.ErpBtypeNo,qc.ErpBtypeName,'' as ErpBtypeTel,0 as YsTotal ,0 as YfTotal,3 as Reason,qc.EcShopStoreID,'删除' as message
                from {0}RaldalinCustomerRelations qc 
                LEFT JOIN Units b on qc.ErpBtypeID = b.S_ID  and  b.s_Syb != -1  and qc.shopID ={1} 
                left join {2}RaldalinCustomerFail qpf on qpf.ErpBtypeID=qc.ErpBtypeID and qpf.shopID={4} 
                where b.S_ID is NULL and qpf.ErpBtypeID is  null and qc.shopID ={3}", "raldalin_sys_data..", shopID, "raldalin_sys_data..", shopID, shopID));
            }
            //重复==>ERP往来单位预警信息
            if (reasonTypeIsEmpty || reasonTypeValue.Contains("4"))
            {
                if (sbSql.Length > 0)
                {
                    sbSql.AppendLine(" union ALL ");
                }
                // Duplicates are counted over customer leaf units with no shop filter, so every
                // shop sees the same rows. The ID and the missing name or code come from a top 1
                // subquery over all Units rows sharing that code or name.
                sbSql.Append(@" 
               --编号重复
                select(select top 1 b1.S_ID from Units b1 where b1.u_Code = b.u_Code) as ErpBtypeID,
                b.u_Code as ErpBtypeNo,
                (select top 1 b1.u_name from Units b1 where b1.u_Code = b.u_Code) as ErpBtypeName,'' as ErpBtypeTel,0 as YsTotal ,0 as YfTotal,
                4 as Reason,0 as EcShopStoreID,'编号重复' as message
                 from Units b
                where b.s_Syb != -1 and b.s_SonCount = 0  and(b.UnitClass = '客户' or b.UnitClass = '两者皆是') GROUP BY b.u_Code HAVING count(1) > 1

                UNION all--名称重复
                select(select top 1 b1.S_ID from Units b1 where b1.u_Name = b.u_Name) as ErpBtypeID,
                (select top 1 b1.u_Code from Units b1 where b1.u_Name = b.u_Name) as ErpBtypeNo,
                b.u_Name as ErpBtypeName,'' as ErpBtypeTel,0 as YsTotal ,0 as YfTotal,
                4 as Reason,0 as EcShopStoreID,'名称重复' as message
                 from Units b
                where b.s_Syb != -1 and b.s_SonCount = 0  and(b.UnitClass = '客户' or b.UnitClass = '两者皆是') GROUP BY b.u_Name HAVING count(1) > 1  ");
            }
            //失败列表==>ERP往来单位预警信息
            if (reasonTypeIsEmpty || reasonTypeValue.Contains("5"))
            {
                if (sbSql.Length > 0)
                {
                    sbSql.AppendLine(" union ALL ");
                }
                // The left join keeps failure rows even when the unit is gone, in which case code
                // and name come back null. The message column comes from the failure row itself.
                sbSql.Append(string.Format(@"
                 ---失败列表
                 select qpf.ErpBtypeID,b.u_Code as ErpBtypeNo,b.u_Name as ErpBtypeName,'' as ErpBtypeTel,0 as YsTotal ,0 as YfTotal,5 as Reason,0 as EcShopStoreID,qpf.message
                 from {0}RaldalinCustomerFail qpf
                 left join Units b on qpf.ErpBtypeID=b.S_ID 
                 where qpf.shopID={1}
                ", "raldalin_sys_data..", shopID));
            }

            // Only reached empty when ReasonType names none of 0 to 5 and has no blank entry, for
            // example "7". The method then returns null with rowCount 0 and runs no query.
            if (string.IsNullOrEmpty(sbSql.ToString()))
            {
                rowCount = 0;
                return null;
            }

            db.PageSize = pageSize;
            // y.ErpBtypeID is passed with the wrapped union, and the later filters act on y's
            // columns, so they apply to every section together.
            db.AddSelect(string.Format("({0}) y", sbSql.ToString()), "y.ErpBtypeID");

            // A filter is added only for a non-empty code or name, so with both blank all rows of
            // the chosen sections are paged.
            if (!string.IsNullOrEmpty(ErpCustomerNo))
            {
                db.AddWhereByTextBox("y.ErpBtypeNo", ErpCustomerNo, QueryOperator.Like);
            }
            if (!string.IsNullOrEmpty(ErpCustomerName))
            {
                db.AddWhereByTextBox("y.ErpBtypeName", ErpCustomerName, QueryOperator.Like);
            }

            int pageCount;
            // rowCount is the total over all pages, and only the page selected by pageCurrent is
            // turned into RaldalinCustomerRelations.
            DataTable dt = db.GetResultToTable(pageCurrent, out rowCount, out pageCount);
            return dt.ToEntitiyList<RaldalinCustomerRelations>();
        }
    }
}
