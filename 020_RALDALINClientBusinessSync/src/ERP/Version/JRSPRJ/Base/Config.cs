/*
 * Reads one ERP's SQL Server data and maps it into the shared info models: it lists candidate
 * account databases, and reads customers and their classes, departments, employees, warehouses and
 * products and their classes. It also reads and prunes the relation tables in raldalin_sys_data
 * that link shop-side ids to ERP customer codes, and sorts customers into new, changed, deleted,
 * duplicate and failed categories. Every query runs through the IDataBase passed in. Parameters
 * added with AddInParam, and paging state set with AddSelect, AddFilter, ColumnNames, PageSize and
 * AddWhereByTextBox, build up on that object. So all of them must be in place before the call that
 * finally runs the SQL. GetErpType builds on GetBtypeInfoByBrec, and the customer relation
 * overloads share the jrjp_cust/RaldalinCustomerRelations join with the aliases b, c and qc.
 */
using RALDALIN.Client.Business.Sync.MyDBHelper;
using RALDALIN.Client.Infrastructure;
using RALDALIN.Client.Infrastructure.DataBase;
using RALDALIN.Client.Infrastructure.Extension;
using RALDALIN.Client.Model;
using RALDALIN.Client.Model.QueryParam;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Text;

namespace RALDALIN.Client.Business.Sync.ERP.Version.JRSPRJ.Base
{
    /// <summary>
    /// The class declares no fields, so every method depends only on its arguments and on the state
    /// already placed on the IDataBase it receives.
    /// </summary>
    public class Config : ERP.Interface.IConfig
    {
        #region 账套信息
        /// <summary>
        /// Connects to the server's master database with the given credentials and lists every user
        /// database. It then probes each one for an object whose name starts with jrjp_, and
        /// returns only the databases that pass the probe as account entries.
        /// </summary>
        public override List<ZTModel> GetAccounting(string dbServer, string dbUser, string dbPsw)
        {
            IDataBase db = DataBaseHelper.GetDataBase(DataBaseHelper.GetConnStr(dbServer, dbUser, dbPsw, "master", 30));
            // System and sample databases are excluded by name, so they are never probed.
            string sql = @"select name from master..sysdatabases where name not in('master','model','msdb','tempdb','northwind','pubs')";
            DataTable dt = db.GetDataTable(sql);
            List<ZTModel> listZt = new List<ZTModel>();
            ZTModel model;
            StringBuilder strSql = new StringBuilder();
            for (int i = 0, length = dt.Rows.Count; i < length; i++)
            {
                string dbName = dt.Rows[i]["name"].ToString();
                // The builder is reused across the loop, so it must be cleared each time;
                // otherwise each probe would append to the previous database's batch.
                strSql.Clear();
                // Any ] in the database name is doubled so the name stays inside the bracketed
                // identifier. In the LIKE pattern, [_] matches a literal underscore, so jrjp_cust
                // matches but jrjpXcust does not.
                strSql.Append("if exists(select * from  [" + dbName.Replace("]", "]]") + "]..sysobjects where name like 'jrjp[_]%' )");
                // Quotes in the name are doubled so it can sit in a string literal. When the probe
                // fails, the batch returns no row, and a null row is skipped at the check below.
                strSql.Append(" select '' as ZTName,'" + dbName.Replace("'", "''") + "' as ztdb");
                strSql.AppendLine("");
                DataRow dr;
                try
                {
                    // Any exception from a probe drops just that database and continues the loop,
                    // so one unreadable database does not stop the whole listing.
                    dr = db.GetDataRow(strSql.ToString());
                }
                catch (System.Exception)
                {
                    continue;
                }
                if (dr != null)
                {
                    model = new ZTModel();
                    model.ZT = dr["ztdb"].ToString();
                    model.ZTName = dr["ZTName"].ToString();
                    // The probe always selects ZTName as an empty string, so the display name
                    // falls back to the database name. For example, a database named jrdata yields
                    // ZT = ZTName = "jrdata".
                    if(string.IsNullOrEmpty(model.ZTName))
                    {
                        model.ZTName = model.ZT;
                    }
                    listZt.Add(model);
                }
            }
            return listZt;
        }
        #endregion
        #region 客户信息
        /// <summary>
        /// Maps one jrjp_cust row to BtypeInfo by its numeric Id. Id fills both Brec and the string
        /// BtypeID, ParID is empty and Soncount is 0, so customers look like flat leaves. Rows with
        /// PartnerType N'226' are never found.
        /// </summary>
        public override BtypeInfo GetBtypeInfoByBrec(IDataBase db, string brec)
        {
            // The parameter is registered on db before the query text is built, and its name must
            // match @brec in the SQL.
            db.AddInParam("brec", brec);
            string strSql = @"select Id as Brec,cast(Id as varchar) as BtypeID,'' as ParID,Code as BUserCode,Name as BFullName,0 as Soncount from jrjp_cust where 1=1 and PartnerType <>  N'226' and id=@brec ";
            return db.GetEntity<BtypeInfo>(strSql);
        }

        /// <summary>
        /// Runs the same query as the Brec lookup. Both identifiers are compared against
        /// jrjp_cust.Id, so they resolve to the same row.
        /// </summary>
        public override BtypeInfo GetBtypeInfoByBTypeID(IDataBase db, string btypeid)
        {
            db.AddInParam("btypeid", btypeid);
            string strSql = @"select Id as Brec,cast(Id as varchar) as BtypeID,'' as ParID,Code as BUserCode,Name as BFullName,0 as Soncount from jrjp_cust where 1=1 and PartnerType <>  N'226' and id=@btypeid";
            return db.GetEntity<BtypeInfo>(strSql);
        }

        /// <summary>
        /// Defaults to listing customers rather than customer classes.
        /// </summary>
        public override List<BtypeInfo> GetBtypeInfoListByParID(IDataBase db, string parid)
        {
            return GetBtypeInfoListByParID(db, parid, false);
        }

        /// <summary>
        /// Works in two modes. With onlyType false it lists customers from jrjp_cust, optionally
        /// limited to one class through idpartnerclass. With onlyType true it lists classes from
        /// t_bs_customerClass: the top level when no parent is given, otherwise the direct children
        /// of that parent.
        /// </summary>
        public override List<BtypeInfo> GetBtypeInfoListByParID(IDataBase db, string parid, bool onlyType)
        {
            string strSql;
            if (!onlyType)
            {
                string where = "";
                // A blank parid or "00000" adds no class filter, so all customers (except
                // PartnerType N'226') are returned. Otherwise parid is converted with
                // ToInt32IfNullOrEmpty(0) before binding, so "12" keeps customers whose
                // idpartnerclass is 12.
                if (!string.IsNullOrWhiteSpace(parid) && parid != "00000")
                {
                    db.AddInParam("parid", parid.ToInt32IfNullOrEmpty(0));
                    where = " and b.idpartnerclass=@parid";
                }
                strSql = @"select 
                                Id as Brec,
                                cast(Id as varchar) as BtypeID,
                                '' as ParID,
                                Code as BUserCode,
                                Name as BFullName,
                                0 as Soncount 
                            from jrjp_cust b
                            where 1=1 and PartnerType<>N'226' " + where;
            }
            else
            {
                string where;
                // Blank or "00000" selects classes at depth 1. Any other value, for example "12",
                // selects classes whose idparent is 12, so a caller can walk the class tree one
                // level per call.
                if (string.IsNullOrWhiteSpace(parid) || parid == "00000")
                {
                    where = " and c.depth=1";
                }
                else
                {
                    db.AddInParam("parid", parid.ToInt32IfNullOrEmpty(0));
                    where = " and c.idparent=@parid";
                }
                // Unlike the customer query, ParID here carries idparent as text, so each class
                // row knows its parent.
                strSql = @"select 
                                Id as Brec,
                                cast(Id as varchar) as BtypeID,
                                cast(idparent as varchar) as ParID,
                                Code as BUserCode,
                                Name as BFullName,
                                0 as Soncount 
                            from t_bs_customerClass c
                            where 1=1 " + where;
            }
            return db.GetEntityList<BtypeInfo>(strSql);
        }

        /// <summary>
        /// US68799 【优化】【erp配置】erp映射百城配送的功能优化
        /// </summary>
        public override BtypeInfo GetErpBtypeByEcShopUserId(IDataBase db, RaldalinConfig config, int shopId, Model.APIResult.OrderIndexResult order)
        {
            throw new NotImplementedException();
        }

        /// <summary>
        /// us_68722
        /// 1、删除erp中已经不存在的往来单位的关系
        /// </summary>
        public override void GetErpDeleteRaldalinCustomerRelations(IDataBase db, int shopId)
        {
            // Deletes this shop's relation rows whose ErpBtypeID no longer matches any
            // jrjp_cust.cCusCode. The subquery collects orphans across all shops, and the outer
            // shopId condition limits the delete to the given shop. shopId is an int placed
            // directly into the text.
            string sql = $@"delete raldalin_sys_data..RaldalinCustomerRelations where ID in 
                                         (select qc.ID from raldalin_sys_data..RaldalinCustomerRelations qc left join jrjp_cust b on b.cCusCode=qc.ErpBtypeID
                                          where b.cCusCode is null) and shopId={shopId}";
            db.ExecSQL(sql);
        }
        /// <summary>
        /// US68722 获取货品查询条件
        /// </summary>
        protected string GetProductWhereByDcWhere(IDataBase  db,Dictionary<string, string> dicWhere)
        {
            // A null or empty dictionary yields an empty string, so the caller's query runs with
            // no extra conditions.
            if (dicWhere == null || !dicWhere.Any())
            {
                return string.Empty;
            }
            string erpNo = null;
            string erpName = null;
            string RelationsType = null;
            string parID = null;
            StringBuilder sb = new StringBuilder();
            // Each recognised key adds a bound parameter to db and a matching condition. The
            // returned text only works with the db instance that received those parameters. Code
            // and name use a contains match, so "A01" becomes "%A01%".
            if (dicWhere.TryGetValue("ErpNo", out erpNo) && !string.IsNullOrWhiteSpace(erpNo))
            {
                db.AddInParam("ErpNo", "%" + erpNo + "%");
                sb.Append(" and b.cCusCode like @ErpNo");
            }
            if (dicWhere.TryGetValue("ErpName", out erpName) && !string.IsNullOrWhiteSpace(erpName))
            {
                db.AddInParam("ErpName", "%" + erpName + "%");
                sb.Append(" and b.cCusName like @ErpName");
            }
            // Relation state filter: "1" keeps customers that have a relation row for the shop,
            // "2" keeps those without one, and any other value adds nothing. The aliases qc, b and
            // c must match the query the text is appended to.
            if (dicWhere.TryGetValue("RelationsType", out RelationsType) && !string.IsNullOrWhiteSpace(RelationsType))
            {
                switch (RelationsType)
                {
                    case "1"://已关联
                        sb.Append(" and qc.ID is not null");
                        break;
                    case "2"://未关联
                        sb.Append(" and qc.ID is null");
                        break;
                    default:
                        break;
                }
            }
            if (dicWhere.TryGetValue("ParID", out parID) && !string.IsNullOrWhiteSpace(parID))
            {
                db.AddInParam("ParID", parID);
                // Keeps customers whose class inId starts with the chosen class's inId, comparing
                // only that prefix length. For example, if the chosen class has inId "0102", a
                // customer in a class with inId "010203" matches, and one in "0103" does not.
                sb.Append(" and left(c.inId,(select len(inId) from t_bs_customerClass where id=@ParID))=(select inId from t_bs_customerClass where id=@ParID)");
            }
            return sb.ToString();
        }

        /// <summary>
        /// US68722 往来单位关系表
        /// </summary>
        public override List<RaldalinCustomerRelations> GetRaldalinCustomerRelations(IDataBase db, QueryPageParam query)
        {
            // The where text is built first because building it also binds its parameters on db,
            // which must happen before the paged query runs.
            string productWhere = GetProductWhereByDcWhere(db, query.dicWhere);
            // Lists every customer left-joined to its relation for this shop. Customers without a
            // relation appear with null qc columns, which is what the RelationsType filter tests.
            string strSql = $@"select 
                                qc.ID,
                                qc.EcShopStoreID,
                                qc.EcShopStoreNo,
                                qc.EcShopStoreName,
                                qc.IsEcDelete,
                                b.cCusCode as ErpBtypeID,
                                b.cCusCode as ErpBtypeNo,
                                b.cCusName as ErpBtypeName,
                                qc.CreateTime
                            from jrjp_cust b 
                            LEFT JOIN t_bs_customerClass c on b.idpartnerclass=c.id
                            LEFT JOIN raldalin_sys_data..RaldalinCustomerRelations qc on b.cCusCode=qc.ErpBtypeID and qc.shopID={query.shopId}
                            where 1=1 {productWhere}";
            // The whole query is wrapped as the derived table y, so the appended where conditions
            // apply inside it, and the paging layer works on the combined result.
            db.AddSelect("("+ strSql + ")y", "y.ErpBtypeID");
            db.PageSize = query.pageSize;
            int rowCount, pageCount;
            // The total row and page counts are written back onto the query object, so the caller
            // receives paging totals alongside the current page.
            DataTable dt = db.GetResultToTable(query.pageIndex, out rowCount, out pageCount);
            query.rowCount = rowCount;
            query.pageCount = pageCount;
            return dt.ToEntitiyList<RaldalinCustomerRelations>();
        }

        /// <summary>
        /// Builds the same linked/unlinked customer listing through the paging builder instead of
        /// raw SQL. Filters are added one by one, and GetResultToTable runs them for the requested
        /// page.
        /// </summary>
        public override List<RaldalinCustomerRelations> GetRaldalinCustomerRelations(IDataBase db, string ErpNo, string ErpName, string RelationsType, int shopID, int pageCurrent, int pageSize, out int rowCount)
        {
            db.PageSize = pageSize;
            // shopID is concatenated into the ON clause, so a relation belonging to another shop
            // does not match, and that customer appears as unlinked for this shop.
            db.AddSelect("jrjp_cust b LEFT JOIN raldalin_sys_data..RaldalinCustomerRelations qc on b.cCusCode=qc.ErpBtypeID and qc.shopID=" + shopID, "b.cCusCode");
            db.AddFilter(" ( 1=1 and PartnerType <>  N'226') ");
            // '1'.ToString() is "1", so "1" keeps linked customers and "2" keeps unlinked ones.
            // Any other value lists both.
            if (RelationsType == '1'.ToString())
            {
                db.AddFilter("qc.ID is not null");
            }
            if (RelationsType == '2'.ToString())
            {
                db.AddFilter("qc.ID is null");
            }
            // ColumnNames sets the projection, and the aliases give the output the same column
            // names the other listing overloads produce.
            db.ColumnNames = @"qc.ID,qc.EcShopStoreID,qc.EcShopStoreNo,qc.EcShopStoreName,qc.IsEcDelete,b.cCusCode as ErpBtypeID,
b.cCusCode as ErpBtypeNo,b.cCusName as ErpBtypeName,qc.CreateTime";
            db.AddWhereByTextBox("b.cCusCode", ErpNo, QueryOperator.like);
            db.AddWhereByTextBox("b.cCusName", ErpName, QueryOperator.like);
            int pageCount = 0;
            return db.GetResultToTable(pageCurrent, out rowCount, out pageCount).ToEntitiyList<RaldalinCustomerRelations>();
        }

        /// <summary>
        /// Looks up relations for one exact customer code in a single call: always page 1 with a
        /// page size of 10, so at most ten rows return. IsEcDelete is not selected here.
        /// </summary>
        public override List<RaldalinCustomerRelations> GetRaldalinCustomerRelations(IDataBase db, string erpNo, int shopId)
        {
            int rowCount, pageCount, pageCurrent = 1;
            db.PageSize = 10;
            db.AddSelect("jrjp_cust b LEFT JOIN raldalin_sys_data..RaldalinCustomerRelations qc on b.cCusCode=qc.ErpBtypeID and qc.shopID=" + shopId, "b.cCusCode");
            db.AddFilter(" ( 1=1 and PartnerType <>  N'226') ");
            db.ColumnNames = @"qc.ID,qc.EcShopStoreID,qc.EcShopStoreNo,qc.EcShopStoreName,b.cCusCode as ErpBtypeID,
b.cCusCode as ErpBtypeNo,b.cCusName as ErpBtypeName,qc.CreateTime";
            db.AddWhereByTextBox("b.cCusCode", erpNo, QueryOperator.equal);
            return db.GetResultToTable(pageCurrent, out rowCount, out pageCount).ToEntitiyList<RaldalinCustomerRelations>();
        }

        /// <summary>
        /// US68799 【优化】【erp配置】erp映射百城配送的功能优化
        /// </summary>
        public override List<RaldalinCustomerRelations> GetCustomerCan(IDataBase db, string ErpCustomerNo, string ErpCustomerName, int shopID, int pageCurrent, int pageSize, out int rowCount)
        {
            // Starts from the relation table and keeps only rows whose ERP customer still exists.
            // Because the shop condition sits in the ON clause, relations of other shops get a
            // null b and are then dropped by the cCusCode filter, so only this shop's live
            // relations remain.
            db.PageSize = pageSize;
            db.AddSelect("raldalin_sys_data..RaldalinCustomerRelations qc LEFT JOIN jrjp_cust b on b.cCusCode=qc.ErpBtypeID and qc.shopID=" + shopID, "qc.ErpBtypeID");
            db.AddFilter("b.cCusCode is not null");
            db.ColumnNames = @"b.cCusCode as ErpBtypeID,b.cCusCode as ErpBtypeNo,b.cCusName as ErpBtypeName ";
            // Only non-empty search values add a like filter, so empty inputs list every live
            // relation.
            if (!string.IsNullOrEmpty(ErpCustomerNo))
            {
                db.AddWhereByTextBox("b.cCusCode", ErpCustomerNo, QueryOperator.like);
            }
            if (!string.IsNullOrEmpty(ErpCustomerName))
            {
                db.AddWhereByTextBox("b.cCusName", ErpCustomerName, QueryOperator.like);
            }
            int pageCount = 0;
            return db.GetResultToTable(pageCurrent, out rowCount, out pageCount).ToEntitiyList<RaldalinCustomerRelations>();
        }

        /// <summary>
        /// US68722 获取客户关系表信息
        /// </summary>
        public override List<RaldalinCustomerRelations> GetCustomerCanNot(IDataBase db, string ErpCustomerNo, string ErpCustomerName, string ReasonType, int shopID, int pageCurrent, int pageSize, out int rowCount)
        {
            // ReasonType is a comma list of categories. An entry of "0" or an empty entry selects
            // every category, so "" or "0,2" returns all five. For example, "1,3" selects only new
            // and deleted.
            string[] strReason = ReasonType.Split(',');
            bool isAll = (strReason.Length == 0 || strReason.Contains("0") || strReason.Contains(""));
            StringBuilder sb = new StringBuilder();     

            // Reason 1, new: customers with neither a relation nor a failure record for this shop,
            // excluding any code or name that occurs more than once in jrjp_cust. Those duplicates
            // are reported under reason 4 instead.
            if (isAll || strReason.Contains("1"))
            {
                // 新增
                sb.Append($@"
                select b.cCusCode as ErpBtypeID,b.cCusCode as ErpBtypeNo,b.cCusName as ErpBtypeName,b.customeraddressphone as ErpBtypeTel,
                0 as YsTotal,0 as YfTotal,1 as Reason,0 as EcShopStoreID,'新增' as message
                from jrjp_cust b LEFT JOIN raldalin_sys_data..RaldalinCustomerRelations qc on qc.ErpBtypeID=b.cCusCode and qc.shopID={shopID}
                left join raldalin_sys_data..RaldalinCustomerFail qpf on qpf.ErpBtypeID=b.cCusCode and qpf.shopID={shopID}
                where 1=1 and qc.ErpBtypeID is NULL  and qpf.ErpBtypeID is null
                and b.cCusCode not in (select b.cCusCode from jrjp_cust b where 1=1  GROUP BY b.cCusCode HAVING count(1)>1)
                and b.cCusName not in (select b.cCusName from jrjp_cust b where 1=1  GROUP BY b.cCusName HAVING count(1)>1)
                and PartnerType <>  N'226'
               ");
            }
            // Reason 2, changed: linked customers with no failure record whose current name or
            // code differs from what the relation row stored. The same duplicate exclusions apply.
            if (isAll || strReason.Contains("2"))
            {
                // 修改
                if (sb.Length > 0)
                    sb.AppendLine(" union ALL ");
                sb.Append($@" 
                --修改 
                 select b.cCusCode as ErpBtypeID,b.cCusCode as ErpBtypeNo,b.cCusName as ErpBtypeName,b.customeraddressphone as ErpBtypeTel,
                 0 as YsTotal,0 as YfTotal,2 as Reason,qc.EcShopStoreID,'修改' as message
                 from jrjp_cust b LEFT JOIN raldalin_sys_data..RaldalinCustomerRelations qc on qc.ErpBtypeID=b.cCusCode and qc.shopID={shopID}
                 left join raldalin_sys_data..RaldalinCustomerFail qpf on qpf.ErpBtypeID=b.cCusCode and qpf.shopID={shopID}
                 where 1=1 and qc.ErpBtypeID is not NULL and qpf.ErpBtypeID is null
                 and (b.cCusName!= qc.ErpBtypeName Or b.cCusCode!=qc.ErpBtypeNo )
                 and b.cCusCode not in (select b.cCusCode from jrjp_cust b where 1=1  GROUP BY b.cCusCode HAVING count(1)>1)
                 and b.cCusName not in (select b.cCusName from jrjp_cust b where 1=1  GROUP BY b.cCusName HAVING count(1)>1)
                 and PartnerType <>  N'226'
                 ");
            }
            // Reason 3, deleted: this shop's relations whose code no longer exists in jrjp_cust.
            // All output columns come from qc because b is null for these rows, and no PartnerType
            // filter applies.
            if (isAll || strReason.Contains("3"))
            {
                if (sb.Length > 0)
                    sb.AppendLine(" union ALL ");
                sb.Append($@" 
                --删除
                select qc.ErpBtypeID,qc.ErpBtypeNo,qc.ErpBtypeName,'' as ErpBtypeTel,0 as YsTotal ,0 as YfTotal,3 as Reason,qc.EcShopStoreID,'删除' as message
                from raldalin_sys_data..RaldalinCustomerRelations qc 
                LEFT JOIN jrjp_cust b on qc.ErpBtypeID = b.cCusCode  and 1=1 and qc.shopID ={shopID} 
                left join raldalin_sys_data..RaldalinCustomerFail qpf on qpf.ErpBtypeID=qc.ErpBtypeID and qpf.shopID={shopID} 
                where b.cCusCode is NULL and qpf.ErpBtypeID is  null and qc.shopID ={shopID}");
            }
            // Reason 4, duplicates: one row per repeated code and one per repeated name, each with
            // a top 1 subquery picking a representative code or name. This branch does not depend
            // on the shop.
            if (isAll || strReason.Contains("4"))
            {
                if (sb.Length > 0)
                    sb.AppendLine(" union ALL ");
                sb.Append(@" 
               --编号重复
                 select(select top 1 b1.cCusCode from jrjp_cust b1 where b1.cCusCode = b.cCusCode) as ErpBtypeID,
                b.cCusCode as ErpBtypeNo,
                (select top 1 b1.cCusName from jrjp_cust b1 where b1.cCusCode = b.cCusCode) as ErpBtypeName,'' as ErpBtypeTel,0 as YsTotal ,0 as YfTotal,
                4 as Reason,0 as EcShopStoreID,'编号重复' as message
                 from jrjp_cust b
                where 1=1 and PartnerType <>  N'226' GROUP BY b.cCusCode HAVING count(1) > 1 

                UNION all--名称重复
                select(select top 1 b1.cCusCode from jrjp_cust b1 where b1.cCusName = b.cCusName) as ErpBtypeID,
                (select top 1 b1.cCusCode from jrjp_cust b1 where b1.cCusName = b.cCusName) as ErpBtypeNo,
                b.cCusName as ErpBtypeName,'' as ErpBtypeTel,0 as YsTotal ,0 as YfTotal,
                4 as Reason,0 as EcShopStoreID,'名称重复' as message
                 from jrjp_cust b
                where 1=1  and PartnerType <>  N'226' GROUP BY b.cCusName HAVING count(1) > 1 ");
            }
            // Reason 5, failures: this shop's records in RaldalinCustomerFail with their stored
            // message. The ERP code and name come from a left join, so they are null when the code
            // no longer exists.
            if (isAll || strReason.Contains("5"))
            {
                if (sb.Length > 0)
                    sb.AppendLine(" union ALL ");
                sb.Append($@"
                 ---失败列表
                 select qpf.ErpBtypeID,b.cCusCode as ErpBtypeNo,b.cCusName as ErpBtypeName,'' as ErpBtypeTel,0 as YsTotal ,0 as YfTotal,5 as Reason,0 as EcShopStoreID,qpf.message
                 from raldalin_sys_data..RaldalinCustomerFail qpf
                 left join jrjp_cust b on qpf.ErpBtypeID=b.cCusCode 
                 where qpf.shopID={shopID}
                ");
            }
            // rowCount is assigned before the possible early return, as an out parameter requires.
            // When no selected entry is 0, empty or 1 to 5 (for example "7"), the builder stays
            // empty and null is returned instead of a list.
            rowCount = 0;
            if (string.IsNullOrEmpty(sb.ToString()))
                return null;
            db.PageSize = pageSize;
            // Every branch yields the same columns in the same order, which the union requires.
            // The code and name filters run on the union's output columns, so they apply to all
            // categories alike.
            db.AddSelect($"({sb.ToString()}) y", "y.ErpBtypeID");
            if (!string.IsNullOrEmpty(ErpCustomerNo))
            {
                db.AddWhereByTextBox("y.ErpBtypeNo", ErpCustomerNo, QueryOperator.like);
            }
            if (!string.IsNullOrEmpty(ErpCustomerName))
            {
                db.AddWhereByTextBox("y.ErpBtypeName", ErpCustomerName, QueryOperator.like);
            }
            int pageCount = 0;
            return db.GetResultToTable(pageCurrent, out rowCount, out pageCount).ToEntitiyList<RaldalinCustomerRelations>();
        }
        #endregion

        #region 部门信息
        /// <summary>
        /// Maps AA_Department rows to DtypeInfo by Id. ParID is empty and soncount is 0, so
        /// departments are returned as a flat list.
        /// </summary>
        public override DtypeInfo GetDtypeInfoByDrec(IDataBase db, string drec)
        {
            db.AddInParam("drec", drec);
            string strSql = @"select CAST( Id as varchar) as Dtypeid,Code as DUserCode,Name as DFullName,0 as soncount,'' as ParID,Id as Drec from AA_Department where 1=1 and id=@drec";
            return db.GetEntity<DtypeInfo>(strSql);
        }

        public override DtypeInfo GetDtypeInfoByDTypeID(IDataBase db, string dtypeid)
        {
            db.AddInParam("dtypeid", dtypeid);
            string strSql = @"select CAST( Id as varchar) as Dtypeid,Code as DUserCode,Name as DFullName,0 as soncount,'' as ParID,Id as Drec from AA_Department where 1=1 and id=@dtypeid";
            return db.GetEntity<DtypeInfo>(strSql);
        }

        /// <summary>
        /// parid is not used; every department is returned.
        /// </summary>
        public override List<DtypeInfo> GetDtypeInfoListByParID(IDataBase db, string parid)
        {
            string strSql = @"select CAST( Id as varchar) as Dtypeid,Code as DUserCode,Name as DFullName,0 as soncount,'' as ParID,Id as Drec from AA_Department where 1=1";
            return db.GetEntityList<DtypeInfo>(strSql);
        }
        #endregion
        #region 员工信息
        /// <summary>
        /// Reads from EAP_User only users that have IdMarketingOrgan set, are not stopped and are
        /// not system users. That organisation id becomes parid, so a stopped user's id finds
        /// nothing.
        /// </summary>
        public override EtypeInfo GetEmployeeInfoByErec(IDataBase db, string erec)
        {
            db.AddInParam("etypeid", erec);
            string strSql = @"select cast(Id as varchar) as etypeid,Code as eusercode,PersonName AS efullname,0 as soncount,cast(IdMarketingOrgan as varchar) as parid,Id as Erec from EAP_User where IdMarketingOrgan is  not null and isStoped=0 and issystem=0 and id=@etypeid";
            return db.GetEntity<EtypeInfo>(strSql);
        }

        public override EtypeInfo GetEmployeeInfoByETypeID(IDataBase db, string etypeid)
        {
            db.AddInParam("etypeid", etypeid);
            string strSql = @"select cast(Id as varchar) as etypeid,Code as eusercode,PersonName AS efullname,0 as soncount,cast(IdMarketingOrgan as varchar) as parid,Id as Erec from EAP_User where IdMarketingOrgan is  not null and isStoped=0 and issystem=0 and id=@etypeid";
            return db.GetEntity<EtypeInfo>(strSql);
        }

        /// <summary>
        /// parid is not used; every user meeting the same three conditions is returned.
        /// </summary>
        public override List<EtypeInfo> GetEmployeeInfoListByParID(IDataBase db, string parid)
        {
            string strSql = @"select cast(Id as varchar) as etypeid,Code as eusercode,PersonName AS efullname,0 as soncount, cast(IdMarketingOrgan as varchar) as parid,Id as Erec from EAP_User where IdMarketingOrgan is  not null and isStoped=0 and issystem=0";
            return db.GetEntityList<EtypeInfo>(strSql);
        }
        #endregion

        #region 往来单位信息

        /// <summary>
        /// Maps a shop user to an ERP customer in two steps: it takes the first ErpBtypeID linked
        /// to that user for the shop, then the jrjp_cust row with that cCusCode. It also returns
        /// the customer's sales person and sales department ids as EtypeId and DtypeId.
        /// </summary>
        public override BtypeInfo GetErpBtypeByEcShopUserId(IDataBase db, int shopID, string userId)
        {
            string strSql = @"  
                      select 
                        Id as Brec,cast(Id as varchar) as BtypeID,'' as ParID,Code as BUserCode,Name as BFullName,0 as Soncount,
                        cast(idsaleman  as varchar) as EtypeId,cast(idsaledepartment  as varchar) as DtypeId
                        from jrjp_cust where cCusCode in (
                    select top(1) ErpBtypeID from raldalin_sys_data..RaldalinCustomerRelations where EcShopStoreID=@userid  and shopID=@shopID
                ) ";
            // The parameters are bound after the text is built but before GetDataTable runs, which
            // is all the query needs.
            db.AddInParam("userid", userId);
            db.AddInParam("shopID", shopID);
            return db.GetDataTable(strSql).ToEntity<BtypeInfo>();
        }
        #endregion

        #region 配置信息
        /// <summary>
        /// Assembles the ERP defaults from a shop config. It returns null when cfg.Brec does not
        /// resolve to a customer. BTypeId receives that customer's Code, while the warehouse,
        /// employee and department ids are copied from cfg unchanged.
        /// </summary>
        public override RaldalinConfigErp GetErpType(IDataBase db, RaldalinConfig cfg)
        {
            RaldalinConfigErp configErp = new RaldalinConfigErp();
            BtypeInfo btypeInfo = GetBtypeInfoByBrec(db, cfg.Brec);
            if (btypeInfo == null)
            {
                return null;
            }
            configErp.BTypeId = btypeInfo.BUserCode;
            configErp.KTypeId = cfg.Krec;
            configErp.ETypeId = cfg.Erec;
            configErp.DTypeId = cfg.Drec;
            // The employee name is loaded only when an employee id is configured, and the
            // resulting EtypeInfo holds just EFullName.
            if (!string.IsNullOrEmpty(configErp.ETypeId))
            {
                db.AddInParam("etypeid", configErp.ETypeId);
                string strSql = @"select PersonName from EAP_User where ID=@etypeid";
                string pname = db.GetString(strSql);
                configErp.EtypeInfo = new EtypeInfo { EFullName = pname };
            }
            //配送体系中运费**************增加如下：
            if(cfg.extCfg!=null && !string.IsNullOrEmpty(cfg.extCfg.dlyFeePrec))
            {
                // The delivery-fee product comes from the extended config when present. Otherwise
                // it is an empty string, never null.
                configErp.DlyFeePTypeId = cfg.extCfg.dlyFeePrec;
            }
            else
            {
                configErp.DlyFeePTypeId = "";
            }
            // The outbound type is set to the constant "00001" whatever the config holds.
            configErp.STypeId = "00001";
            return configErp;
        }
        #endregion

        #region 仓库信息

        /// <summary>
        /// Maps one AA_Warehouse row to KtypeInfo by Id, as a flat entry with no parent.
        /// </summary>
        public override KtypeInfo GetKtypeInfoByKrec(IDataBase db, string krec)
        {
            db.AddInParam("krec", krec);
            string strSql = @"select cast(id as varchar) as ktypeid,code as kusercode,name as kfullname,0 as soncount,'' as parid,id as Krec from AA_Warehouse where 1=1 and Id=@krec";
            return db.GetEntity<KtypeInfo>(strSql);
        }

        /// <summary>
        /// US68799 【优化】【erp配置】erp映射百城配送的功能优化
        /// </summary>
        public override KtypeInfo GetErpKtypeByEcShopStorageId(IDataBase db, int shopID, string StorageId)
        {
            // Resolves a shop storage id in two steps: the first ErpStorageID linked to it for
            // this shop in RaldalinStorageRelations, then the warehouse with that id.
            db.AddInParam("StorageId", StorageId);
            db.AddInParam("shopID", shopID);
            string strSql = @"select cast(id as varchar) as ktypeid,code as kusercode,name as kfullname,0 as soncount,'' as parid,id as Krec from AA_Warehouse
                      where id in(select top(1) ErpStorageID from  raldalin_sys_data..RaldalinStorageRelations where EcShopStorageID =@StorageId and shopID=@shopID)  ";
            return db.GetEntity<KtypeInfo>(strSql);
        }

        public override KtypeInfo GetKtypeInfoByKTypeID(IDataBase db, string ktypeid)
        {
            db.AddInParam("ktypeid", ktypeid);
            string strSql = @"select cast(id as varchar) as ktypeid,code as kusercode,name as kfullname,0 as soncount,'' as parid,id as Krec from AA_Warehouse where 1=1 and Id=@ktypeid";
            return db.GetEntity<KtypeInfo>(strSql);
        }

        /// <summary>
        /// parid is not used; every warehouse is returned.
        /// </summary>
        public override List<KtypeInfo> GetKtypeInfoListByParID(IDataBase db, string parid)
        {
            string strSql = @"select  cast(id as varchar) as ktypeid,code as kusercode,name as kfullname,0 as soncount,'' as parid,id as Krec from AA_Warehouse where 1=1";
            return db.GetEntityList<KtypeInfo>(strSql);
        }
        #endregion

        #region 货品信息
        /// <summary>
        /// Maps one AA_Inventory row to PtypeInfo by Id. There is no isSale condition here, unlike
        /// the list query.
        /// </summary>
        public override PtypeInfo GetPtypeInfoByPrec(IDataBase db, string prec)
        {
            db.AddInParam("prec", prec);
            string strSql = @"select cast(Id as varchar) as ptypeid,code as pusercode,name as pfullname, 0 as soncount,'' as parid,id as prec from AA_Inventory where Id=@prec";
            return db.GetEntity<PtypeInfo>(strSql);
        }

        public override PtypeInfo GetPtypeInfoByPTypeID(IDataBase db, string ptypeid)
        {
            db.AddInParam("ptypeid", ptypeid);
            string strSql = @"select cast(Id as varchar) as ptypeid,code as pusercode,name as pfullname, 0 as soncount,'' as parid,id as prec from AA_Inventory where Id=@ptypeid";
            return db.GetEntity<PtypeInfo>(strSql);
        }

        public override List<PtypeInfo> GetPtypeInfoListByParID(IDataBase db, string parid)
        {
            return GetPtypeInfoListByParID(db, parid, false);
        }

        /// <summary>
        /// Mirrors the customer listing. With onlyType false it lists AA_Inventory items with
        /// isSale=1, optionally within one class through idinventoryclass. With onlyType true it
        /// lists AA_InventoryClass rows, at depth 1 or under a given idparent.
        /// </summary>
        public override List<PtypeInfo> GetPtypeInfoListByParID(IDataBase db, string parid, bool onlyType)
        {
            string strSql;
            if (!onlyType)
            {
                string where = "";
                // A blank parid or "00000" lists every saleable item. Otherwise parid is converted
                // to an int and matched against idinventoryclass.
                if (!string.IsNullOrWhiteSpace(parid) && parid != "00000")
                {
                    db.AddInParam("parid", parid.ToInt32IfNullOrEmpty(0));
                    where = " and p.idinventoryclass=@parid";
                }
                strSql = @"select 
                            id as Prec,
                            cast(Id as varchar) as PtypeID,
                            code as PUserCode,
                            name as Pfullname,
                            0 as soncount,
                            '' as ParID
                        from AA_Inventory p
                        where isSale=1 " + where;
            }
            else
            {
                string where;
                // Blank or "00000" returns top-level classes. Any other value returns the direct
                // children of that class, with ParID set from idparent.
                if (string.IsNullOrWhiteSpace(parid) || parid == "00000")
                {
                    where = " and c.depth=1";
                }
                else
                {
                    db.AddInParam("parid", parid.ToInt32IfNullOrEmpty(0));
                    where = " and c.idparent=@parid";
                }
                strSql = @"select 
                                Id as Prec,
                                cast(Id as varchar) as PtypeID,
                                cast(idparent as varchar) as ParID,
                                Code as PUserCode,
                                Name as Pfullname,
                                0 as Soncount 
                            from AA_InventoryClass c
                            where 1=1 " + where;
            }
            return db.GetEntityList<PtypeInfo>(strSql);
        }
        #endregion

        #region 出库类型信息
        public override StypeInfo GetStypeInfoBySrec(IDataBase db, string srec)
        {
            return null;
        }

        public override StypeInfo GetStypeInfoBySTypeID(IDataBase db, string parid)
        {
            throw new NotImplementedException();
        }

        public override List<StypeInfo> GetStypeInfoListByParID(IDataBase db, string parid)
        {
            return new List<StypeInfo>();
        }
        #endregion

        #region US68799 【优化】【金蝶K3】erp映射百城配送的功能优化
        public override List<RaldalinSupplierRelations> GetRaldalinSupplierRelations(IDataBase db, string ErpNo, string ErpName, string RelationsType, int shopID, int pageCurrent, int pageSize, out int rowCount)
        {
            throw new NotImplementedException();
        }

        public override BtypeInfo GetErpBtypeByEcShopSupplierId(IDataBase db, int shopID, string supplierId)
        {
            throw new NotImplementedException();
        }

        /// <summary>
        /// US68722 
        /// 1、删除erp中已经不存在的往来单位的关系
        /// </summary>
        public override void DeleteErpRaldalinSupplierRelations(IDataBase db, int shopId)
        {
            string sql = $@"delete raldalin_sys_data..RaldalinSupplierRelations where ID in 
                                         (select qc.ID from raldalin_sys_data..RaldalinSupplierRelations qc left join jrjp_cust b on b.cCusCode=qc.ErpBtypeID
                                          where b.bid is null) and shopId={shopId}";
            db.ExecSQL(sql);
        }

        /// <summary>
        /// 供应商不可用
        /// </summary>
        public override List<RaldalinSupplierRelations> GetSupplierCanNot(IDataBase db, string ErpSupplierNo, string ErpSupplierName, string ReasonType, int shopID, int pageCurrent, int pageSize, out int rowCount)
        {
            rowCount = 0;
            return null;
        }

        /// <summary>
        /// 供应商可用
        /// </summary>
        public override List<RaldalinSupplierRelations> GetSupplierCan(IDataBase db, string ErpCustomerNo, string ErpCustomerName, int shopID, int pageCurrent, int pageSize, out int rowCount)
        {
            rowCount = 0;
            return null;
        }
        #endregion

        #region US68799 【优化】【erp配置】erp映射百城配送的功能优化
        /// <summary>
        /// 员工关系表
        /// </summary>
        public override List<RaldalinEmployeeRelations> GetRaldalinEmployeeRelations(IDataBase db, string ErpNo, string ErpName, string RelationsType, int shopID, int pageCurrent, int pageSize, out int rowCount)
        {
            throw new NotImplementedException();
        }

        /// <summary>
        ///  US68799 根据店铺员工获取对应Erp员工
        /// </summary>
        public override EtypeInfo GetErpEtypeByEcShopEmployeeId(IDataBase db, int shopID, string EmployeeId)
        {
            throw new NotImplementedException();
        }

        public override void DeleteErpRaldalinEmployeeRelations(IDataBase db, int shopId)
        {
            throw new NotImplementedException();
        }

        /// <summary>
        /// US68799 【优化】【erp配置】erp映射百城配送的功能优化-员工不可用
        /// </summary>
        public override List<RaldalinEmployeeRelations> GetEmployeeCanNot(IDataBase db, string ErpEmployeeNo, string ErpEmployeeName, string ReasonType, int shopID, int pageCurrent, int pageSize, out int rowCount)
        {
            throw new NotImplementedException();
        }

        /// <summary>
        /// US68799 【优化】【erp配置】erp映射百城配送的功能优化-员工可用数据
        /// </summary>
        public override List<RaldalinEmployeeRelations> GetEmployeeCan(IDataBase db, string ErpEmployeeNo, string ErpEmployeeName, int shopID, int pageCurrent, int pageSize, out int rowCount)
        {
            throw new NotImplementedException();
        }
        #endregion

        #region
        /// <summary>
        /// 店铺操作员关系表
        /// </summary>
        public override List<RaldalinEmployeeSalesManRelations> GetRaldalinEmployeeSalesManRelations(IDataBase db, string ErpNo, string ErpName, string RelationsType, int shopID, int pageCurrent, int pageSize, out int rowCount)
        {
            throw new NotImplementedException();
        }

        /// <summary>
        /// 获取单个商品关联关系（下单使用）
        /// </summary>
        public override EtypeInfo GetErpEtypeByEcShopSalesManId(IDataBase db, int shopID, string SalesManId)
        {
            throw new NotImplementedException();
        }
        #endregion
    }
}
