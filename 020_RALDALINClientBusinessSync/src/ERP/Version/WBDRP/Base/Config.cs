/*
 * Answers the integration's lookup and mapping queries against one ERP database: it lists
 * candidate account-set databases and reads customers, departments, employees, warehouses and
 * products from the ERP's own tables. It also keeps the customer and supplier link tables held in
 * the separate raldalin_sys_data database. Each link row ties an ERP record to a platform record
 * for one shopID. Most methods take an IDataBase, add their named parameters to it and then run
 * SQL that uses them, so the AddInParam calls must come before the query that reads them. The
 * paged methods set PageSize, the source query and any filters on the same db object before
 * calling GetResultToTable. The where-builder must run before the paged query it feeds, because it
 * also adds parameters to db.
 */
using RALDALIN.Client.Business.Sync.ERP.Interface;
using RALDALIN.Client.Infrastructure;
using RALDALIN.Client.Infrastructure.DataBase;
using RALDALIN.Client.Infrastructure.Extension;
using RALDALIN.Client.Model;
using RALDALIN.Client.Model.APIResult;
using RALDALIN.Client.Model.QueryParam;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Text;

namespace RALDALIN.Client.Business.Sync.ERP.Version.WBDRP.Base
{
    /// <summary>
    /// Reads customers, departments, employees, warehouses, products and account sets from this
    /// ERP's tables, and reads and writes the raldalin_sys_data link tables keyed by shopID.
    /// </summary>
    public class Config : IConfig
    {

        /// <summary>
        /// Opens its own connection to the server's master database rather than using a caller's
        /// db. It keeps each user database that has an object named 'product' as a selectable
        /// account set.
        /// </summary>
        public override List<ZTModel> GetAccounting(string dbServer, string dbUser, string dbPsw)
        {

            IDataBase db = MyDBHelper.DataBaseHelper.GetDataBase(MyDBHelper.DataBaseHelper.GetConnStr(dbServer, dbUser, dbPsw, "master", 30));
            // Drops the system databases and the two sample databases by name before any
            // per-database probe is run.
            string sql = @"select name from master..sysdatabases where name not in('master','model','msdb','tempdb','northwind','pubs')";

            DataTable dtz = db.GetDataTable(sql);
            List<ZTModel> ztlist = new List<ZTModel>();
            ZTModel ztm;
            StringBuilder sb = new StringBuilder();
            // Probes each remaining database in turn with one small batch. A database that yields
            // no row or throws is skipped, so the list holds only databases that passed the probe.
            for (int i = 0, j = dtz.Rows.Count; i < j; i++)
            {
                string ztdb = dtz.Rows[i]["name"].ToString();

                sb.Clear();
                // The database name goes inside brackets with any ']' doubled, so a name like a]b
                // is written as [a]]b]. Names that would break the bracket quoting are escaped
                // rather than rejected.
                sb.Append("if exists(select * from  [" + ztdb.Replace("]", "]]") + "]..sysobjects where name = 'product' )");//判断库是不是ERP软件的库;
                // The database name is also echoed back as a string literal with quotes doubled.
                // ZTName is selected as an empty string, so the fallback below always applies.
                sb.Append(" select '' as ZTName,'" + ztdb.Replace("'", "''") + "' as ztdb");
                sb.AppendLine("");

                DataRow dr;
                try
                {
                    // GetDataRow returns null when the 'if exists' test is false, because then the
                    // batch selects nothing.
                    dr = db.GetDataRow(sb.ToString());
                }
                catch (System.Exception)
                {
                    // A database the login cannot open, or that fails the probe for any other
                    // reason, is left out instead of ending the whole listing.
                    continue;
                }
                if (dr != null)
                {
                    ztm = new ZTModel();
                    ztm.ZT = dr["ztdb"].ToString();
                    ztm.ZTName = dr["ZTName"].ToString();
                    // With no display name, the account set is shown under its database name.
                    if (string.IsNullOrEmpty(ztm.ZTName))
                    {
                        ztm.ZTName = ztm.ZT;
                    }
                    ztlist.Add(ztm);
                }
            }
            return ztlist;

        }

        /// <summary>
        /// Looks up one active leaf customer (type 'C', enabled, has_child=0) by its numeric Id.
        /// The result is null-valued if the customer is disabled, is a group, or is missing.
        /// BtypeID is the same Id cast to text, and ParID is always empty here.
        /// </summary>
        public override BtypeInfo GetBtypeInfoByBrec(IDataBase db, string brec)
        {
            db.AddInParam("brec", brec);

            string sql = @"select Id as Brec,cast(Id as varchar) as BtypeID,'' as ParID,Code as BUserCode,Name as BFullName,0 as Soncount from cust_supplier where type='C' and enabled=1 and has_child=0   and id=@brec ";
            return db.GetEntity<BtypeInfo>(sql);//明细
        }

        /// <summary>
        /// Runs the same query as GetBtypeInfoByBrec. Brec and BtypeID are both the row Id in this
        /// ERP, so either key finds the same customer.
        /// </summary>
        public override BtypeInfo GetBtypeInfoByBTypeID(IDataBase db, string btypeid)
        {
            db.AddInParam("btypeid", btypeid);

            string sql = @"select Id as Brec,cast(Id as varchar) as BtypeID,'' as ParID,Code as BUserCode,Name as BFullName,0 as Soncount from cust_supplier where type='C' and enabled=1 and has_child=0  and id=@btypeid";
            return db.GetEntity<BtypeInfo>(sql);//明细
        }

        public override List<BtypeInfo> GetBtypeInfoListByParID(IDataBase db, string parid)
        {
            return GetBtypeInfoListByParID(db, parid, false);
        }
        /// <summary>
        /// With onlyType false, returns customers, optionally limited to one customer class. With
        /// onlyType true, returns customer classes one level at a time for tree browsing. In both
        /// branches, an empty parid or "00000" means the top of the tree.
        /// </summary>
        public override List<BtypeInfo> GetBtypeInfoListByParID(IDataBase db, string parid, bool onlyType)
        {
            string sql;

            if (!onlyType)//显示明细
            {
                string where = "";
                // The class filter and its parameter are added only for a real class id. Otherwise
                // every active leaf customer is listed, except those with PartnerType 226.
                if (!string.IsNullOrWhiteSpace(parid) && parid != "00000")
                {
                    db.AddInParam("parid", parid.ToInt32IfNullOrEmpty());
                    where = " and b.idpartnerclass=@parid";
                }
                sql = @"select 
                                Id as Brec,
                                cast(Id as varchar) as BtypeID,
                                '' as ParID,
                                Code as BUserCode,
                                Name as BFullName,
                                0 as Soncount 
                            from cust_supplier b
                            where type='C' and enabled=1 and has_child=0 and PartnerType<>N'226' " + where;
            }
            else//显示分类
            {
                string where;
                // At the root the first level of classes is listed (depth=1). Otherwise only the
                // direct children of parid are listed, not deeper descendants.
                if (string.IsNullOrWhiteSpace(parid) || parid == "00000")
                {
                    where = " and c.depth=1";
                }
                else
                {
                    db.AddInParam("parid", parid.ToInt32IfNullOrEmpty());
                    where = " and c.idparent=@parid";
                }
                // ParID here carries the class's idparent, so the caller can walk back up the
                // class tree.
                sql = @"select 
                                Id as Brec,
                                cast(Id as varchar) as BtypeID,
                                cast(idparent as varchar) as ParID,
                                Code as BUserCode,
                                Name as BFullName,
                                0 as Soncount 
                            from t_bs_customerClass c
                            where type='C' and enabled=1 and has_child=0 " + where;
            }

            return db.GetEntityList<BtypeInfo>(sql);

        }

        /// <summary>
        /// Removes this shop's customer link rows whose ERP customer row no longer exists. The
        /// inner select finds orphans across all shops, and the outer shopId condition limits the
        /// delete to the given shop.
        /// </summary>
        public override void GetErpDeleteRaldalinCustomerRelations(IDataBase db, int shopId)
        {
            string SqlDel = @"delete raldalin_sys_data..RaldalinCustomerRelations where ID in 
                                         (select qc.ID from raldalin_sys_data..RaldalinCustomerRelations qc left join cust_supplier b on b.id=qc.ErpBtypeID
                                          where b.id is null) and shopId=" + shopId;
            db.ExecSQL(SqlDel);
        }


        /// <summary>
        /// Turns the query dictionary into extra SQL conditions. It adds the matching parameters to
        /// db as a side effect, so it must be called on the same db and before the paged query
        /// runs. Each fragment begins with " and " and uses the aliases b (cust_supplier) and qc
        /// (link table), so the caller's SQL must define both and already have a where clause.
        /// </summary>
        protected string GetProductWhereByDcWhere(IDataBase db, Dictionary<string, string> dicWhere)
        {
            string ErpNo;
            string ErpName;
            string RelationsType;
            string ParID;
            // A null or empty dictionary adds no conditions and no parameters.
            if (dicWhere == null || !dicWhere.Any())
            {
                return string.Empty;
            }
            StringBuilder strWhere = new StringBuilder();
            // Keys that are missing or blank are ignored. The text filters are partial matches,
            // for example ErpNo "A1" becomes the pattern %A1% and matches code XA12.
            if (dicWhere.TryGetValue("ErpNo", out ErpNo) && !string.IsNullOrWhiteSpace(ErpNo))
            {
                db.AddInParam("ErpNo", "%" + ErpNo + "%");
                strWhere.Append(" and b.code like @ErpNo");
            }
            if (dicWhere.TryGetValue("ErpName", out ErpName) && !string.IsNullOrWhiteSpace(ErpName))
            {
                db.AddInParam("ErpName", "%" + ErpName + "%");
                strWhere.Append(" and b.name like @ErpName");
            }

            // RelationsType "1" keeps only customers already linked for the shop, and "2" keeps
            // only unlinked ones. Any other value adds nothing, so both are shown.
            if (dicWhere.TryGetValue("RelationsType", out RelationsType) && !string.IsNullOrWhiteSpace(RelationsType))
            {
                switch (RelationsType)
                {
                    case "1":
                        strWhere.Append(" and qc.ID is not null");
                        break;
                    case "2":
                        strWhere.Append(" and qc.ID is null");
                        break;
                }
            }

            // Filters by customer class and includes all its sub-classes. It compares class inId
            // paths by prefix: if the chosen class has inId "001", a class with inId "001004"
            // matches because its first three characters are "001".
            if (dicWhere.TryGetValue("ParID", out ParID) && !string.IsNullOrWhiteSpace(ParID))
            {
                db.AddInParam("ParID", ParID);//分类编号
                strWhere.Append(" and exists (select 1 from t_bs_customerClass c where c.id=b.idpartnerclass and left(c.inId,(select len(inId) from t_bs_customerClass where id=@ParID))=(select inId from t_bs_customerClass where id=@ParID))");//包含下级
            }

            return strWhere.ToString();
        }

        /// <summary>
        /// Pages through every active leaf customer with its link row for query.shopId, if one
        /// exists. Unlinked customers come back with null link fields. The page and row totals are
        /// written back into query.
        /// </summary>
        public override List<RaldalinCustomerRelations> GetRaldalinCustomerRelations(IDataBase db, QueryPageParam query)
        {
            //判断传入参数dicWhere中的参数值
            string strWhere = GetProductWhereByDcWhere(db, query.dicWhere);

            //ERP中客户表信息的客户ID
            string SqlErpBtyeTemp = string.Format(@"select 
                                qc.ID,
                                qc.EcShopStoreID,
                                qc.EcShopStoreNo,
                                qc.EcShopStoreName,
                                qc.IsEcDelete,
                                b.id as ErpBtypeID,
                                b.code as ErpBtypeNo,
                                b.name as ErpBtypeName,
								b.contact_phone ErpBtypeTel,
                                qc.CreateTime,
								b.create_date ErpCreateTime,
								{0} shopID,
								qc.YsTotal,qc.YfTotal,(case b.enabled when 1 then 0 else 1 end) Deleted,
								b.contact_address Address 
                            from cust_supplier b 
                            LEFT JOIN {1}RaldalinCustomerRelations qc on b.id=qc.ErpBtypeID and qc.shopID={2}
                            where type='C' and enabled=1 and has_child=0 {3}", query.shopId, "raldalin_sys_data..", query.shopId, strWhere);

            // The whole join is wrapped as derived table y and paged by y.ErpBtypeID. This lets
            // the extra where fragment, which uses the inner aliases b and qc, stay inside the
            // derived table.
            db.AddSelect("(" + SqlErpBtyeTemp + ")y", "y.ErpBtypeID");
            db.PageSize = query.pageSize;
            int pageCount;
            int rowCount;
            // GetResultToTable runs the query with the parameters added earlier by
            // GetProductWhereByDcWhere.
            DataTable dt = db.GetResultToTable(query.pageIndex, out rowCount, out pageCount);
            // The totals are returned to the caller through the query object, not through the
            // return value.
            query.rowCount = rowCount;
            query.pageCount = pageCount;

            return dt.ToEntitiyList<RaldalinCustomerRelations>();
        }

        /// <summary>
        /// Older paged variant that builds the query from separate arguments through db's select,
        /// filter and text-box helpers instead of a derived table.
        /// </summary>
        [Obsolete]
        public override List<RaldalinCustomerRelations> GetRaldalinCustomerRelations(IDataBase db,
            string ErpNo, string ErpName, string RelationsType, int shopID, int pageCurrent, int pageSize, out int rowCount)
        {
            db.PageSize = pageSize;


            // Putting the shop condition in the join, not in a filter, keeps customers with no
            // link for this shop in the result as unlinked rows.
            db.AddSelect("cust_supplier b LEFT JOIN raldalin_sys_data..RaldalinCustomerRelations qc on b.id=qc.ErpBtypeID and qc.shopID=" + shopID, "b.id");

            db.AddFilter(" ( type='C' and enabled=1 and has_child=0 ) ");

            // The meaning of RelationsType matches the dictionary-based overload: "1" for linked,
            // "2" for unlinked, anything else for both.
            if (RelationsType == "1")
            {
                db.AddFilter("qc.ID is not null");
            }
            else if (RelationsType == "2")
            {
                db.AddFilter("qc.ID is null");
            }

            db.ColumnNames = @"qc.ID,qc.EcShopStoreID,qc.EcShopStoreNo,qc.EcShopStoreName,qc.IsEcDelete,b.id as ErpBtypeID,
b.code as ErpBtypeNo,b.name as ErpBtypeName,qc.CreateTime";
            // In this overload ErpNo is matched against b.id, while ErpName is matched against
            // b.name.
            db.AddWhereByTextBox("b.id", ErpNo);
            db.AddWhereByTextBox("b.name", ErpName);
            int pageCount;
            return db.GetResultToTable(pageCurrent, out rowCount, out pageCount).ToEntitiyList<RaldalinCustomerRelations>();
        }


        /// <summary>
        /// Finds an active leaf customer by exact code, along with its link for shopId if one
        /// exists. Only the first page of ten rows is read.
        /// </summary>
        public override List<RaldalinCustomerRelations> GetRaldalinCustomerRelations(IDataBase db, string erpNo, int shopId)
        {

            int rowCount, pageCount;
            int pageCurrent = 1;
            db.PageSize = 10;


            db.AddSelect("cust_supplier b LEFT JOIN raldalin_sys_data..RaldalinCustomerRelations qc on b.id=qc.ErpBtypeID and qc.shopID=" + shopId, "b.id");

            db.AddFilter(" ( type='C' and enabled=1 and has_child=0 ) ");



            db.ColumnNames = @"qc.ID,qc.EcShopStoreID,qc.EcShopStoreNo,qc.EcShopStoreName,b.id as ErpBtypeID,
b.code as ErpBtypeNo,b.name as ErpBtypeName,qc.CreateTime";
            // QueryOperator.Equal asks for an exact code match, not the partial match that the
            // other AddWhereByTextBox calls pass without an operator.
            db.AddWhereByTextBox("b.code", erpNo, QueryOperator.Equal);

            return db.GetResultToTable(pageCurrent, out rowCount, out pageCount).ToEntitiyList<RaldalinCustomerRelations>();


        }

        /// <summary>
        /// Lists linked customers of the shop whose ERP row still exists. These are the customers
        /// that can be synchronised.
        /// </summary>
        public override List<RaldalinCustomerRelations> GetCustomerCan(IDataBase db, string ErpCustomerNo, string ErpCustomerName, int shopID,
          int pageCurrent, int pageSize, out int rowCount)
        {

            db.PageSize = pageSize;

            db.AddSelect("raldalin_sys_data..RaldalinCustomerRelations qc LEFT JOIN cust_supplier b on b.id=qc.ErpBtypeID and qc.shopID=" + shopID, "qc.ErpBtypeID");

            // b.id can only be non-null when the join matched, and that join condition includes
            // qc.shopID. So this filter also drops link rows belonging to other shops.
            db.AddFilter("b.id is not null");


            db.ColumnNames = @"b.id as ErpBtypeID,b.code as ErpBtypeNo,b.name as ErpBtypeName ";

            if (!string.IsNullOrEmpty(ErpCustomerNo))
            {
                db.AddWhereByTextBox("b.code", ErpCustomerNo);
            }
            if (!string.IsNullOrEmpty(ErpCustomerName))
            {
                db.AddWhereByTextBox("b.name", ErpCustomerName);
            }
            int pageCount;
            return db.GetResultToTable(pageCurrent, out rowCount, out pageCount).ToEntitiyList<RaldalinCustomerRelations>();
        }


        /// <summary>
        /// Builds a report of customers that cannot be synchronised as they stand, one UNION ALL
        /// branch per reason code. It then pages the combined rows and applies optional code and
        /// name filters. ReasonType is a comma list such as "1,3" and must not be null, because
        /// Split is called on it directly.
        /// </summary>
        public override List<RaldalinCustomerRelations> GetCustomerCanNot(IDataBase db, string ErpCustomerNo, string ErpCustomerName, string ReasonType, int shopID,
                 int pageCurrent, int pageSize, out int rowCount)
        {
            // String.Split never returns an empty array, so the Length==0 test cannot be true. An
            // empty ReasonType gives one empty entry, which the "" test turns into "all reasons".
            string[] arrayReasonType = ReasonType.Split(',');
            // "0", an empty string or an empty entry such as the trailing one in "1," selects all
            // five reasons.
            bool isCheckALL = arrayReasonType.Length == 0 || arrayReasonType.Contains("0") || arrayReasonType.Contains("");

            StringBuilder sbSQL = new StringBuilder();
            //缺失 未同步客户
            if (isCheckALL || arrayReasonType.Contains("1"))
            {
                // Reason 1 covers active leaf customers with no link and no failure record for the
                // shop. Customers whose code or name is shared by another active leaf customer are
                // left out here and reported under reason 4.
                sbSQL.Append(string.Format(@"
                select b.id as ErpBtypeID,b.code as ErpBtypeNo,b.name as ErpBtypeName,b.customeraddressphone as ErpBtypeTel,
                0 as YsTotal,0 as YfTotal,1 as Reason,0 as EcShopStoreID,'新增' as message
                from cust_supplier b LEFT JOIN {0}RaldalinCustomerRelations qc on qc.ErpBtypeID=b.id and qc.shopID={1}
                left join {2}RaldalinCustomerFail qpf on qpf.ErpBtypeID=b.id and qpf.shopID={3}
                where type='C' and enabled=1 and has_child=0 and qc.ErpBtypeID is NULL  and qpf.ErpBtypeID is null
                and b.code not in (select Code from cust_supplier b where type='C' and enabled=1 and has_child=0  GROUP BY b.code HAVING count(1)>1)
                and b.name not in (select Name from cust_supplier b where type='C' and enabled=1 and has_child=0  GROUP BY b.name HAVING count(1)>1)
                
               ", "raldalin_sys_data..", shopID, "raldalin_sys_data..", shopID));
            }
            //不匹配 客户表和已对接平台客户表 中内容不匹配的情况
            if (isCheckALL || arrayReasonType.Contains("2"))
            {
                // The union keyword is added only when an earlier branch exists, so the first
                // branch never starts with it. Every branch selects the same nine columns in the
                // same order, which the union needs.
                if (sbSQL.Length > 0) { sbSQL.AppendLine(" union ALL "); }
                // Reason 2 covers linked, non-failed customers whose current name or code differs
                // from the values stored in the link row when it was made.
                sbSQL.Append(string.Format(@" 
                --修改 
                 select b.id as ErpBtypeID,b.code as ErpBtypeNo,b.name as ErpBtypeName,b.customeraddressphone as ErpBtypeTel,
                 0 as YsTotal,0 as YfTotal,2 as Reason,qc.EcShopStoreID,'修改' as message
                 from cust_supplier b LEFT JOIN {0}RaldalinCustomerRelations qc on qc.ErpBtypeID=b.id and qc.shopID={1}
                 left join {2}RaldalinCustomerFail qpf on qpf.ErpBtypeID=b.id and qpf.shopID={3}
                 where type='C' and enabled=1 and has_child=0 and qc.ErpBtypeID is not NULL and qpf.ErpBtypeID is null
                 and (b.name!= qc.ErpBtypeName Or b.code!=qc.ErpBtypeNo )
                 and b.code not in (select Code from cust_supplier b where type='C' and enabled=1 and has_child=0  GROUP BY b.code HAVING count(1)>1)
                 and b.name not in (select Name from cust_supplier b where type='C' and enabled=1 and has_child=0  GROUP BY b.name HAVING count(1)>1)
                 
                 ", "raldalin_sys_data..", shopID, "raldalin_sys_data..", shopID));
            }

            // Reason 3 covers this shop's link rows whose customer is missing, or is no longer an
            // active leaf. Its code and name come from the link row, because the customer row may
            // be gone.
            if (isCheckALL || arrayReasonType.Contains("3"))
            {
                if (sbSQL.Length > 0) { sbSQL.AppendLine(" union ALL "); }
                // The type and enabled tests sit in the ON clause, so a disabled customer leaves
                // b.id null and is reported, rather than dropping out of the result.
                sbSQL.Append(string.Format(@" 
                --删除
                select qc.ErpBtypeID,qc.ErpBtypeNo,qc.ErpBtypeName,'' as ErpBtypeTel,0 as YsTotal ,0 as YfTotal,3 as Reason,qc.EcShopStoreID,'删除' as message
                from {0}RaldalinCustomerRelations qc 
                LEFT JOIN cust_supplier b on qc.ErpBtypeID = b.id  and type='C' and enabled=1 and has_child=0 and qc.shopID ={1} 
                left join {2}RaldalinCustomerFail qpf on qpf.ErpBtypeID=qc.ErpBtypeID and qpf.shopID={3} 
                where b.id is NULL and qpf.ErpBtypeID is  null and qc.shopID ={4}", "raldalin_sys_data..", shopID, "raldalin_sys_data..", shopID, shopID));
            }
            //编号重复
            if (isCheckALL || arrayReasonType.Contains("4"))
            {
                // Reason 4 does not depend on shopID. It gives one row per duplicated code and one
                // row per duplicated name among active leaf customers, showing the first matching
                // id as an example.
                if (sbSQL.Length > 0) { sbSQL.AppendLine(" union ALL "); }
                // The top 1 sub-selects match on code or name across the whole cust_supplier
                // table, so the id shown may belong to a customer of any type or state with that
                // code.
                sbSQL.Append(@" 
               --编号重复
                 select(select top 1 b1.id from cust_supplier b1 where b1.code = b.code) as ErpBtypeID,
                b.code as ErpBtypeNo,
                (select top 1 b1.name from cust_supplier b1 where b1.code = b.code) as ErpBtypeName,'' as ErpBtypeTel,0 as YsTotal ,0 as YfTotal,
                4 as Reason,0 as EcShopStoreID,'编号重复' as message
                 from cust_supplier b
                where type='C' and enabled=1 and has_child=0  GROUP BY b.code HAVING count(1) > 1 

                UNION all--名称重复
                select(select top 1 b1.id from cust_supplier b1 where b1.name = b.name) as ErpBtypeID,
                (select top 1 b1.code from cust_supplier b1 where b1.name = b.name) as ErpBtypeNo,
                b.name as ErpBtypeName,'' as ErpBtypeTel,0 as YsTotal ,0 as YfTotal,
                4 as Reason,0 as EcShopStoreID,'名称重复' as message
                 from cust_supplier b
                where type='C' and enabled=1 and has_child=0   GROUP BY b.name HAVING count(1) > 1 ");
            }

            // Reason 5 lists every failure record for the shop with its stored message. The ERP
            // code and name are null when the customer row no longer exists.
            if (isCheckALL || arrayReasonType.Contains("5"))
            {
                if (sbSQL.Length > 0) { sbSQL.AppendLine(" union ALL "); }
                sbSQL.Append(string.Format(@"
                 ---失败列表
                 select qpf.ErpBtypeID,b.code as ErpBtypeNo,b.name as ErpBtypeName,'' as ErpBtypeTel,0 as YsTotal ,0 as YfTotal,5 as Reason,0 as EcShopStoreID,qpf.message
                 from {0}RaldalinCustomerFail qpf
                 left join cust_supplier b on qpf.ErpBtypeID=b.id 
                 where qpf.shopID={1}
                ", "raldalin_sys_data..", shopID));
            }
            // If ReasonType names only unknown codes, for example "9", no branch is built. The
            // method then returns null with rowCount 0 instead of running an empty query.
            if (string.IsNullOrEmpty(sbSQL.ToString()))
            {
                rowCount = 0;
                return null;
            }
            db.PageSize = pageSize;

            // The union is wrapped as derived table y, so the code and name filters below apply to
            // every branch alike.
            db.AddSelect(string.Format("({0}) y", sbSQL.ToString()), "y.ErpBtypeID");


            // The optional filters match on the y columns, which for reason 3 hold the values
            // saved in the link row.
            if (!string.IsNullOrEmpty(ErpCustomerNo))
            {
                db.AddWhereByTextBox("y.ErpBtypeNo", ErpCustomerNo);
            }
            if (!string.IsNullOrEmpty(ErpCustomerName))
            {
                db.AddWhereByTextBox("y.ErpBtypeName", ErpCustomerName);
            }
            int pageCount;

            return db.GetResultToTable(pageCurrent, out rowCount, out pageCount).ToEntitiyList<RaldalinCustomerRelations>();

        }


        /// <summary>
        /// Reads one active department (sfyx=1) by Id. Drec and Dtypeid are both that Id, and ParID
        /// is empty.
        /// </summary>
        public override DtypeInfo GetDtypeInfoByDrec(IDataBase db, string drec)
        {
            db.AddInParam("drec", drec);

            string sql = @"select CAST( Id as varchar) as Dtypeid,Code as DUserCode,Name as DFullName,0 as soncount,'' as ParID,Id as Drec from AA_Department where sfyx=1 and id=@drec";
            return db.GetEntity<DtypeInfo>(sql);//明细
        }

        public override DtypeInfo GetDtypeInfoByDTypeID(IDataBase db, string dtypeid)
        {
            db.AddInParam("dtypeid", dtypeid);

            string sql = @"select CAST( Id as varchar) as Dtypeid,Code as DUserCode,Name as DFullName,0 as soncount,'' as ParID,Id as Drec from AA_Department where sfyx=1 and id=@dtypeid";
            return db.GetEntity<DtypeInfo>(sql);//明细
        }

        /// <summary>
        /// Departments are returned as a flat list of all active ones. parid is not used.
        /// </summary>
        public override List<DtypeInfo> GetDtypeInfoListByParID(IDataBase db, string parid)
        {
            string sql = @"select CAST( Id as varchar) as Dtypeid,Code as DUserCode,Name as DFullName,0 as soncount,'' as ParID,Id as Drec from AA_Department where sfyx=1";
            return db.GetEntityList<DtypeInfo>(sql);
        }

        /// <summary>
        /// Looks up an employee of this ERP by Id. Only users with a marketing organisation who are
        /// neither stopped nor system users are returned. ParID carries IdMarketingOrgan.
        /// </summary>
        public override EtypeInfo GetEmployeeInfoByErec(IDataBase db, string erec)
        {
            // The parameter is named etypeid here as well, and the query refers to it by that
            // name.
            db.AddInParam("etypeid", erec);

            string sql = @"select cast(Id as varchar) as etypeid,Code as eusercode,PersonName AS efullname,0 as soncount,cast(IdMarketingOrgan as varchar) as parid,Id as Erec from EAP_User where IdMarketingOrgan is  not null and isStoped=0 and issystem=0 and id=@etypeid";
            return db.GetEntity<EtypeInfo>(sql);//明细
        }

        public override EtypeInfo GetEmployeeInfoByETypeID(IDataBase db, string etypeid)
        {
            db.AddInParam("etypeid", etypeid);

            string sql = @"select cast(Id as varchar) as etypeid,Code as eusercode,PersonName AS efullname,0 as soncount,cast(IdMarketingOrgan as varchar) as parid,Id as Erec from EAP_User where IdMarketingOrgan is  not null and isStoped=0 and issystem=0 and id=@etypeid";
            return db.GetEntity<EtypeInfo>(sql);//明细
        }

        /// <summary>
        /// Returns every qualifying employee regardless of parid, grouped only by the parid column
        /// each row carries.
        /// </summary>
        public override List<EtypeInfo> GetEmployeeInfoListByParID(IDataBase db, string parid)
        {
            string sql = @"select cast(Id as varchar) as etypeid,Code as eusercode,PersonName AS efullname,0 as soncount, cast(IdMarketingOrgan as varchar) as parid,Id as Erec from EAP_User where IdMarketingOrgan is  not null and isStoped=0 and issystem=0";
            return db.GetEntityList<EtypeInfo>(sql);
        }

        /// <summary>
        /// Maps a platform store user of one shop to its linked ERP customer through the link
        /// table. It also returns the customer's salesman and sales department ids. If several
        /// links share the user id, only one is used.
        /// </summary>
        public override BtypeInfo GetErpBtypeByEcShopUserId(IDataBase db, int shopID, string userId)
        {
            // Unlike the other customer lookups, this one has no type, enabled or has_child test,
            // so the link table alone decides the result.
            string sql = @"  
                      select 
                        Id as Brec,cast(Id as varchar) as BtypeID,'' as ParID,Code as BUserCode,Name as BFullName,0 as Soncount,
                        cast(idsaleman  as varchar) as EtypeId,cast(idsaledepartment  as varchar) as DtypeId
                        from cust_supplier where id in (
                    select top(1) ErpBtypeID from raldalin_sys_data..RaldalinCustomerRelations where EcShopStoreID=@userid  and shopID=@shopID
                ) ";


            // The parameters are added after the SQL text is built but before GetDataTable runs
            // it, which is the order that matters.
            db.AddInParam("userid", userId);
            db.AddInParam("shopID", shopID);
            return db.GetDataTable(sql).ToEntity<BtypeInfo>();//明细
        }

        /// <summary>
        /// Builds the ERP-side default settings from a saved config. It returns null when the
        /// configured customer Brec no longer matches an active leaf customer.
        /// </summary>
        public override RaldalinConfigErp GetErpType(IDataBase db, global::RALDALIN.Client.Model.RaldalinConfig cfg)
        {
            RaldalinConfigErp cfgErp = new RaldalinConfigErp();

            // This lookup uses db and adds its own parameter before the employee query below adds
            // another.
            var btypeInfo = GetBtypeInfoByBrec(db, cfg.Brec);
            if (btypeInfo == null)
            {
                return null;
            }
            // BTypeId is filled with the customer's code rather than its Id. Warehouse, employee
            // and department are copied from cfg unchanged.
            cfgErp.BTypeId = btypeInfo.BUserCode;
            cfgErp.KTypeId = cfg.Krec;
            cfgErp.ETypeId = cfg.Erec;
            cfgErp.DTypeId = cfg.Drec;

            // The employee name is looked up only when an employee id is configured. Otherwise
            // EtypeInfo stays unset.
            if (!string.IsNullOrEmpty(cfgErp.ETypeId))
            {
                db.AddInParam("etypeid", cfgErp.ETypeId);
                string sql = "select PersonName from EAP_User where ID=@etypeid";
                string PersonName = db.GetString(sql);
                cfgErp.EtypeInfo = new EtypeInfo
                {
                    EFullName = PersonName
                };
            }

            // A configured delivery-fee product id is used when present. Otherwise an empty string
            // is stored, never null.
            if (cfg.extCfg != null && !string.IsNullOrEmpty(cfg.extCfg.dlyFeePrec))
            {
                cfgErp.DlyFeePTypeId = cfg.extCfg.dlyFeePrec;
            }
            else
            {
                cfgErp.DlyFeePTypeId = "";
            }
            // Assigned without any lookup; this ERP's store methods below return no data.
            cfgErp.STypeId = "00001"; //默认总店
            return cfgErp;
        }

        /// <summary>
        /// Reads one active warehouse by Id. ktypeid and Krec are the same Id.
        /// </summary>
        public override KtypeInfo GetKtypeInfoByKrec(IDataBase db, string krec)
        {
            db.AddInParam("krec", krec);

            string sql = @"select cast(id as varchar) as ktypeid,code as kusercode,name as kfullname,0 as soncount,'' as parid,id as Krec from AA_Warehouse where sfyx=1 and Id=@krec";
            return db.GetEntity<KtypeInfo>(sql);//明细
        }

        /// <summary>
        /// Maps a platform storage id of one shop to the linked warehouse through
        /// RaldalinStorageRelations. There is no sfyx test, so an inactive warehouse is still
        /// returned.
        /// </summary>
        public override KtypeInfo GetErpKtypeByEcShopStorageId(IDataBase db, int shopID, string StorageId)
        {
            db.AddInParam("StorageId", StorageId);
            db.AddInParam("shopID", shopID);

            // top(1) picks a single link when several share the storage id.
            string sql = @"select cast(id as varchar) as ktypeid,code as kusercode,name as kfullname,0 as soncount,'' as parid,id as Krec from AA_Warehouse
                      where id in(select top(1) ErpStorageID from  raldalin_sys_data..RaldalinStorageRelations where EcShopStorageID =@StorageId and shopID=@shopID)  ";
            return db.GetEntity<KtypeInfo>(sql);//明细
        }

        public override KtypeInfo GetKtypeInfoByKTypeID(IDataBase db, string ktypeid)
        {
            db.AddInParam("ktypeid", ktypeid);

            string sql = @"select cast(id as varchar) as ktypeid,code as kusercode,name as kfullname,0 as soncount,'' as parid,id as Krec from AA_Warehouse where sfyx=1 and Id=@ktypeid";
            return db.GetEntity<KtypeInfo>(sql);//明细
        }

        /// <summary>
        /// Lists all active warehouses. parid is not used, and every row has an empty parid.
        /// </summary>
        public override List<KtypeInfo> GetKtypeInfoListByParID(IDataBase db, string parid)
        {
            string sql = @"select  cast(id as varchar) as ktypeid,code as kusercode,name as kfullname,0 as soncount,'' as parid,id as Krec from AA_Warehouse where sfyx=1";
            return db.GetEntityList<KtypeInfo>(sql);
        }

        /// <summary>
        /// Reads one product from AA_Inventory by Id, without the isSale test used by the list
        /// query.
        /// </summary>
        public override PtypeInfo GetPtypeInfoByPrec(IDataBase db, string prec)
        {
            db.AddInParam("prec", prec);

            string sql = @"select cast(Id as varchar) as ptypeid,code as pusercode,name as pfullname, 0 as soncount,'' as parid,id as prec from AA_Inventory where Id=@prec";
            return db.GetEntity<PtypeInfo>(sql);//明细
        }

        public override PtypeInfo GetPtypeInfoByPTypeID(IDataBase db, string ptypeid)
        {
            db.AddInParam("ptypeid", ptypeid);

            string sql = @"select cast(Id as varchar) as ptypeid,code as pusercode,name as pfullname, 0 as soncount,'' as parid,id as prec from AA_Inventory where Id=@ptypeid";
            return db.GetEntity<PtypeInfo>(sql);//明细
        }

        /// <summary>
        /// Keeps the two-argument signature by asking for product rows rather than product classes.
        /// </summary>
        public override List<PtypeInfo> GetPtypeInfoListByParID(IDataBase db, string parid)
        {
            return GetPtypeInfoListByParID(db, parid, false);
        }
        /// <summary>
        /// Same shape as the customer tree: onlyType false lists saleable products (isSale=1),
        /// optionally within one class. onlyType true lists active product classes level by level
        /// from AA_InventoryClass.
        /// </summary>
        public override List<PtypeInfo> GetPtypeInfoListByParID(IDataBase db, string parid, bool onlyType)
        {
            string sql;

            if (!onlyType)//显示明细
            {
                string where = "";
                // Only the products directly in class parid are listed. Products in its
                // sub-classes are not included, unlike the inId prefix filter used for customers.
                if (!string.IsNullOrWhiteSpace(parid) && parid != "00000")
                {
                    db.AddInParam("parid", parid.ToInt32IfNullOrEmpty());
                    where = " and p.idinventoryclass=@parid";
                }
                sql = @"select 
                            id as Prec,
                            cast(Id as varchar) as PtypeID,
                            code as PUserCode,
                            name as Pfullname,
                            0 as soncount,
                            '' as ParID
                        from AA_Inventory p
                        where isSale=1 " + where;
            }
            else//显示分类
            {
                string where;
                // An empty parid or "00000" starts at first-level classes. Otherwise only the
                // direct children of parid are returned.
                if (string.IsNullOrWhiteSpace(parid) || parid == "00000")
                {
                    where = " and c.depth=1";
                }
                else
                {
                    db.AddInParam("parid", parid.ToInt32IfNullOrEmpty());
                    where = " and c.idparent=@parid";
                }
                // ParID carries idparent, so a caller can climb back from a class to its parent.
                sql = @"select 
                                Id as Prec,
                                cast(Id as varchar) as PtypeID,
                                cast(idparent as varchar) as ParID,
                                Code as PUserCode,
                                Name as Pfullname,
                                0 as Soncount 
                            from AA_InventoryClass c
                            where sfyx=1 " + where;
            }


            return db.GetEntityList<PtypeInfo>(sql);
        }

        /// <summary>
        /// Store lookups return null for every srec.
        /// </summary>
        public override StypeInfo GetStypeInfoBySrec(IDataBase db, string srec)
        {
            return null;
        }

        /// <summary>
        /// Returns a new empty list on every call, so callers can enumerate it without a null
        /// check.
        /// </summary>
        public override List<StypeInfo> GetStypeInfoListByParID(IDataBase db, string parid)
        {
            return new List<StypeInfo>();
        }

        /// <summary>
        /// Removes this shop's supplier link rows whose ERP partner row in cust_supplier no longer
        /// exists. The orphan test is done across all shops and the delete is limited by shopId.
        /// </summary>
        public override void DeleteErpRaldalinSupplierRelations(IDataBase db, int shopId)
        {
            string SqlDel = @"delete raldalin_sys_data..RaldalinSupplierRelations where ID in 
                                         (select qc.ID from raldalin_sys_data..RaldalinSupplierRelations qc left join cust_supplier b on b.id=qc.ErpBtypeID
                                          where b.id is null) and shopId=" + shopId;
            db.ExecSQL(SqlDel);
        }

        /// <summary>
        /// Always returns null with rowCount 0, whatever filters or page are passed.
        /// </summary>
        public override List<RaldalinSupplierRelations> GetSupplierCanNot(IDataBase db, string ErpSupplierNo, string ErpSupplierName, string ReasonType, int shopID,
            int pageCurrent, int pageSize, out int rowCount)
        {
            rowCount = 0;
            return null;
        }

        /// <summary>
        /// Always returns null with rowCount 0, so no supplier is reported as ready to synchronise.
        /// </summary>
        public override List<RaldalinSupplierRelations> GetSupplierCan(IDataBase db, string ErpCustomerNo, string ErpCustomerName, int shopID,
          int pageCurrent, int pageSize, out int rowCount)
        {
            rowCount = 0;
            return null;
        }
    }
}
