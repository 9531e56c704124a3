/*
 * Provides ERP lookups over the ERP's own tables (t_bs_customer, AA_Department, EAP_User,
 * AA_Warehouse, AA_Inventory and their class tables), shaping each row into the shared *Info
 * models through SQL column aliases. It also pages the customer-to-shop relation rows kept in
 * raldalin_sys_data and assembles the list of customers that need syncing, grouped by reason code.
 * Most methods take an IDataBase and register parameters, select source, filters, column list and
 * page size on it before the single call that runs the query. Because those settings must be in
 * place when that call runs, helpers that add parameters have to run first.
 */
#region

using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Text;
using RALDALIN.Client.Business.Sync.ERP.Interface;
using RALDALIN.Client.Business.Sync.MyDBHelper;
using RALDALIN.Client.Infrastructure;
using RALDALIN.Client.Infrastructure.DataBase;
using RALDALIN.Client.Infrastructure.Extension;
using RALDALIN.Client.Infrastructure.Web;
using RALDALIN.Client.Model;
using RALDALIN.Client.Model.APIResult;
using RALDALIN.Client.Model.QueryParam;

#endregion

namespace RALDALIN.Client.Business.Sync.ERP.Version.ZZRJ.Base
{
    /// <summary>
    /// Has no fields, so every call depends only on its arguments and the IDataBase passed in.
    /// </summary>
    public class Config : IConfig
    {
        /// <summary>
        /// Unlike the other methods, this one opens its own connection to the master database from
        /// the given server and credentials. It reads databaseaccount.dbo.Corp and maps each row to
        /// one ZTModel, taking ZT from CorpCode and ZTName from CorpName. An empty table gives an
        /// empty list.
        /// </summary>
        public override List<ZTModel> GetAccounting(string dbServer, string dbUser, string dbPsw)
        {
            IDataBase db = DataBaseHelper.GetDataBase(DataBaseHelper.GetConnStr(dbServer, dbUser, dbPsw, "master", 30));
            string sql = "select * From databaseaccount.dbo.Corp  ";
            DataTable dt = db.GetDataTable(sql);
            List<ZTModel> list = new List<ZTModel>();
            ZTModel m;
            // Rows.Count is read once into len. Each pass creates a fresh ZTModel, so no list
            // entry shares an instance.
            for (int i = 0, len = dt.Rows.Count; i < len; i++)
            {
                m = new ZTModel();
                m.ZT = dt.Rows[i]["CorpCode"].ToString();
                m.ZTName = dt.Rows[i]["CorpName"].ToString();
                list.Add(m);
            }
            return list;
        }

        /// <summary>
        /// Returns the customer whose Id equals brec, leaving out stopped rows and PartnerType
        /// N'226'. BtypeID is the same Id cast to text, so Brec and BtypeID carry one value in two
        /// forms. ParID is empty and Soncount is 0, so customers come back as flat leaves.
        /// GetErpType treats a null result as "not found".
        /// </summary>
        public override BtypeInfo GetBtypeInfoByBrec(IDataBase db, string brec)
        {
            db.AddInParam("brec", brec);
            string sql =
                @"select Id as Brec,cast(Id as varchar) as BtypeID,'' as ParID,Code as BUserCode,Name as BFullName,0 as Soncount from t_bs_customer where [stop]=0 and PartnerType <>  N'226' and id=@brec ";
            return db.GetEntity<BtypeInfo>(sql);
        }

        /// <summary>
        /// Runs the same query as GetBtypeInfoByBrec. Only the parameter name differs, and the
        /// textual id is compared against the numeric Id column.
        /// </summary>
        public override BtypeInfo GetBtypeInfoByBTypeID(IDataBase db, string btypeid)
        {
            db.AddInParam("btypeid", btypeid);
            string sql =
                "select Id as Brec,cast(Id as varchar) as BtypeID,'' as ParID,Code as BUserCode,Name as BFullName,0 as Soncount from t_bs_customer where [stop]=0 and PartnerType <>  N'226' and id=@btypeid";
            return db.GetEntity<BtypeInfo>(sql);
        }

        /// <summary>
        /// Delegates with onlyType false, so it lists customers rather than customer classes.
        /// </summary>
        public override List<BtypeInfo> GetBtypeInfoListByParID(IDataBase db, string parid)
        {
            return GetBtypeInfoListByParID(db, parid, false);
        }

        /// <summary>
        /// When onlyType is false, it lists active customers, optionally limited to one class
        /// through idpartnerclass. When onlyType is true, it lists active customer classes from
        /// t_bs_customerClass, where ParID comes from idparent so callers can walk the class tree.
        /// </summary>
        public override List<BtypeInfo> GetBtypeInfoListByParID(IDataBase db, string parid, bool onlyType)
        {
            string sql;
            if (!onlyType)
            {
                var strWhere = "";
                // A blank parid and "00000" both mean no class filter. For example, parid "12"
                // registers @parid as 12 and keeps only customers with idpartnerclass 12, while
                // "00000" returns every active customer that is not of the excluded partner type.
                if (!string.IsNullOrWhiteSpace(parid) && parid != "00000")
                {
                    db.AddInParam("parid", parid.ToInt32IfNullOrEmpty(0));
                    strWhere = " and b.idpartnerclass=@parid";
                }
                sql = @"select 
                                Id as Brec,
                                cast(Id as varchar) as BtypeID,
                                '' as ParID,
                                Code as BUserCode,
                                Name as BFullName,
                                0 as Soncount 
                            from t_bs_customer b
                            where [stop]=0 and PartnerType<>N'226' " + strWhere;
            }
            else
            {
                string strWhere;
                // A blank parid or "00000" returns the classes at depth 1. Any other value returns
                // only the classes whose idparent equals it.
                if (string.IsNullOrWhiteSpace(parid) || parid == "00000")
                {
                    strWhere = " and c.depth=1";
                }
                else
                {
                    db.AddInParam("parid", parid.ToInt32IfNullOrEmpty(0));
                    strWhere = " and c.idparent=@parid";
                }
                sql = @"select 
                                Id as Brec,
                                cast(Id as varchar) as BtypeID,
                                cast(idparent as varchar) as ParID,
                                Code as BUserCode,
                                Name as BFullName,
                                0 as Soncount 
                            from t_bs_customerClass c
                            where [stop]=0 " + strWhere;
            }
            return db.GetEntityList<BtypeInfo>(sql);
        }

        /// <summary>
        /// Deletes this shop's relation rows whose ErpBtypeID no longer matches any t_bs_customer
        /// row. A stopped customer still matches, so its relation is kept. For example, if customer
        /// 57 was removed but customer 58 was only stopped, the relation to 57 is deleted and the
        /// relation to 58 stays.
        /// </summary>
        public override void GetErpDeleteRaldalinCustomerRelations(IDataBase db, int shopId)
        {
            string sql = @"delete raldalin_sys_data..RaldalinCustomerRelations where ID in 
                                         (select qc.ID from raldalin_sys_data..RaldalinCustomerRelations qc left join t_bs_customer b on b.Id=qc.ErpBtypeID
                                          where b.Id is null) and shopId=" + shopId;
            db.ExecSQL(sql);
        }

        /// <summary>
        /// Turns the query dictionary into a fragment of " and ..." clauses that is appended after
        /// "b.[stop]=0". The fragment uses aliases b, qc and c, so it only fits queries that define
        /// them. It returns an empty string for a null or empty dictionary. Unknown keys, and keys
        /// with blank values, add nothing.
        /// </summary>
        protected string GetProductWhereByDcWhere(IDataBase db, Dictionary<string, string> dicWhere)
        {
            if (dicWhere == null || !dicWhere.Any())
            {
                return string.Empty;
            }
            string value;
            string value1;
            string value2;
            string value3;
            StringBuilder sbLeft = new StringBuilder();
            // Values are wrapped in % for a substring match. For example, ErpNo "A1" becomes
            // @ErpNo = "%A1%", which matches codes such as "XA1Y".
            if (dicWhere.TryGetValue("ErpNo", out value) && !string.IsNullOrWhiteSpace(value))
            {
                db.AddInParam("ErpNo", "%" + value + "%");
                sbLeft.Append(" and b.Code like @ErpNo");
            }
            if (dicWhere.TryGetValue("ErpName", out value1) && !string.IsNullOrWhiteSpace(value1))
            {
                db.AddInParam("ErpName", "%" + value1 + "%");
                sbLeft.Append(" and b.Name like @ErpName");
            }
            // "1" keeps only customers that have a relation row for the shop, and "2" keeps only
            // those without one. Any other value adds no clause.
            if (dicWhere.TryGetValue("RelationsType", out value2) && !string.IsNullOrWhiteSpace(value2))
            {
                switch (value2)
                {
                    case "1":
                        sbLeft.Append(" and qc.ID is not null");
                        break;
                    case "2":
                        sbLeft.Append(" and qc.ID is null");
                        break;
                }
            }

            // Keeps customers whose class inId begins with the inId of class @ParID. It does this
            // by comparing the left part of c.inId, cut to the length of that class's inId, with
            // that inId. For example, if class 5 has inId "0001", customers in classes "0001" and
            // "00010002" match. Customers without a class have a null c.inId and do not match.
            if (dicWhere.TryGetValue("ParID", out value3) && !string.IsNullOrWhiteSpace(value3))
            {
                db.AddInParam("ParID", value3);
                sbLeft.Append(" and left(c.inId,(select len(inId) from t_bs_customerClass where id=@ParID))=(select inId from t_bs_customerClass where id=@ParID)");
            }
            return sbLeft.ToString();
        }
        /// <summary>
        /// Pages the active customers left-joined to this shop's relations. The where clause is
        /// built against aliases b, qc and c, the customer's class.
        /// </summary>
        public override List<RaldalinCustomerRelations> GetRaldalinCustomerRelations(IDataBase db, QueryPageParam query)
        {
            // This runs first because it registers @ErpNo, @ErpName and @ParID on db, and the
            // paged query later needs them.
            string where = GetProductWhereByDcWhere(db, query.dicWhere);
            // The shop id sits in the join condition, so customers with no relation for this shop
            // still appear, with null qc columns.
            string strsql =string.Format( @"select 
                                qc.ID,
                                qc.EcShopStoreID,
                                qc.EcShopStoreNo,
                                qc.EcShopStoreName,
                                qc.IsEcDelete,
                                b.Id as ErpBtypeID,
                                b.Code as ErpBtypeNo,
                                b.Name as ErpBtypeName,
                                qc.CreateTime
                            from t_bs_customer b 
                            LEFT JOIN t_bs_customerClass c on b.idpartnerclass=c.id
                            LEFT JOIN {0}RaldalinCustomerRelations qc on b.Id=qc.ErpBtypeID and qc.shopID={1}
                            where b.[stop]=0 {2}","raldalin_sys_data..",query.shopId, where);
          
            // The query is wrapped as derived table y, so paging works on the already joined and
            // filtered rows.
            db.AddSelect("(" + strsql + ")y", "y.ErpBtypeID");
            db.PageSize = query.pageSize;
            int totalPages;
            int rowCount;
            DataTable dt = db.GetResultToTable(query.pageIndex, out rowCount, out totalPages);
            // Totals are written back onto the query object, which is how callers read the row and
            // page counts.
            query.rowCount = rowCount;
            query.pageCount = totalPages;
            return dt.ToEntitiyList<RaldalinCustomerRelations>();
        }
        /// <summary>
        /// Lists active customers, minus PartnerType N'226', each left-joined to its relation row
        /// for shopID. The shop id is in the join, so unlinked customers still come back.
        /// ErpBtypeID is cast to text to match the relation model, and the total row count is
        /// returned through rowCount.
        /// </summary>
        public override List<RaldalinCustomerRelations> GetRaldalinCustomerRelations(IDataBase db, string ErpNo, string ErpName, string RelationsType, int shopID, int pageCurrent, int pageSize, out int rowCount)
        {
            db.PageSize = pageSize;
            db.AddSelect(@"t_bs_customer b LEFT JOIN raldalin_sys_data..RaldalinCustomerRelations qc on b.Id=qc.ErpBtypeID and qc.shopID=" + shopID, "b.ID");
            db.AddFilter(@" ( [stop]=0 and PartnerType <>  N'226') ");
            // "1" keeps linked customers and "2" keeps unlinked ones. Any other value, including
            // null, applies no relation filter.
            if (RelationsType == "1")
            {
                db.AddFilter("qc.ID is not null");
            }
            else if (RelationsType == "2")
            {
                db.AddFilter("qc.ID is null");
            }
            db.ColumnNames = @"qc.ID,qc.EcShopStoreID,qc.EcShopStoreNo,qc.EcShopStoreName,qc.IsEcDelete,cast(b.ID as varchar) as ErpBtypeID,
b.Code as ErpBtypeNo,b.Name as ErpBtypeName,qc.CreateTime";
            db.AddWhereByTextBox("b.Code", ErpNo, QueryOperator.Like);
            db.AddWhereByTextBox("b.Name", ErpName, QueryOperator.Like);
            int totalPages;
            DataTable dt = db.GetResultToTable(pageCurrent, out rowCount, out totalPages);
            return dt.ToEntitiyList<RaldalinCustomerRelations>();
        }

        /// <summary>
        /// Looks up customers by exact code rather than a like match, reading only the first page
        /// of 10 rows. Its column list leaves out IsEcDelete, unlike the paged overload.
        /// </summary>
        public override List<RaldalinCustomerRelations> GetRaldalinCustomerRelations(IDataBase db, string erpNo, int shopId)
        {
            int totalPages, rowCount;
            int pageIndex = 1;
            db.PageSize = 10;
            db.AddSelect(@"t_bs_customer b LEFT JOIN raldalin_sys_data..RaldalinCustomerRelations qc on b.Id=qc.ErpBtypeID and qc.shopID=" + shopId, "b.ID");
            db.AddFilter(@" ( [stop]=0 and PartnerType <>  N'226') ");
            db.ColumnNames = @"qc.ID,qc.EcShopStoreID,qc.EcShopStoreNo,qc.EcShopStoreName,cast(b.ID as varchar) as ErpBtypeID,
b.Code as ErpBtypeNo,b.Name as ErpBtypeName,qc.CreateTime";
            db.AddWhereByTextBox("b.Code", erpNo, QueryOperator.Equal);
            DataTable dt = db.GetResultToTable(pageIndex, out rowCount, out totalPages);
            return dt.ToEntitiyList<RaldalinCustomerRelations>();
        }
        /// <summary>
        /// Starts from the relation rows. Because shopID is part of the join's ON clause, relations
        /// belonging to other shops get a null b and are then dropped by the b.ID filter. Relations
        /// whose customer row no longer exists are dropped the same way. There is no stop filter,
        /// so relations to stopped customers still appear.
        /// </summary>
        public override List<RaldalinCustomerRelations> GetCustomerCan(IDataBase db, string ErpCustomerNo, string ErpCustomerName, int shopID, int pageCurrent, int pageSize, out int rowCount)
        {
            db.PageSize = pageSize;
            db.AddSelect(@"raldalin_sys_data..RaldalinCustomerRelations qc LEFT JOIN t_bs_customer b on b.Id=qc.ErpBtypeID and qc.shopID=" + shopID, "qc.ErpBtypeID");
            db.AddFilter(@"b.ID is not null");
            db.ColumnNames = @"cast(b.Id as varchar) as ErpBtypeID,b.Code as ErpBtypeNo,b.Name as ErpBtypeName ";
            // Code and name filters are added only when text is supplied, so empty inputs leave
            // the list unfiltered.
            if (!string.IsNullOrEmpty(ErpCustomerNo))
            {
                db.AddWhereByTextBox("b.Code", ErpCustomerNo, QueryOperator.Like);
            }
            if (!string.IsNullOrEmpty(ErpCustomerName))
            {
                db.AddWhereByTextBox("b.Name", ErpCustomerName, QueryOperator.Like);
            }
            int totalPages;
            DataTable dt = db.GetResultToTable(pageCurrent, out rowCount, out totalPages);
            return dt.ToEntitiyList<RaldalinCustomerRelations>();
        }

        /// <summary>
        /// Builds a union of up to five row sets, one per reason code, then pages it with the
        /// optional code and name filters. ReasonType is split on commas, so it must not be null.
        /// </summary>
        public override List<RaldalinCustomerRelations> GetCustomerCanNot(IDataBase db, string ErpCustomerNo, string ErpCustomerName, string ReasonType, int shopID, int pageCurrent, int pageSize, out int rowCount)
        {
            string[] strArry = ReasonType.Split(',');
            // An entry of "0" or an empty entry selects every reason. For example, "" splits to
            // [""] and gives all five sets, "1,3" gives only reasons 1 and 3, and "6" gives none.
            bool isAll = strArry.Length == 0 || strArry.Contains("0") || strArry.Contains("");
            StringBuilder sb = new StringBuilder();
            // Reason 1 covers active customers of an allowed partner type that have neither a
            // relation nor a failure record for this shop. Their code must be unique among active
            // customers, and so must their name. Customers whose code or name is shared are left
            // to reason 4 instead.
            if (isAll || strArry.Contains("1"))
            {
                //新增
                sb.Append(string.Format(@"
                select cast(b.ID as varchar) as ErpBtypeID,b.Code as ErpBtypeNo,b.Name as ErpBtypeName,b.customeraddressphone as ErpBtypeTel,
                0 as YsTotal,0 as YfTotal,1 as Reason,0 as EcShopStoreID,'新增' as message
                from t_bs_customer b LEFT JOIN {0}RaldalinCustomerRelations qc on qc.ErpBtypeID=b.id and qc.shopID={1}
                left join {2}RaldalinCustomerFail qpf on qpf.ErpBtypeID=b.ID and qpf.shopID={3}
                where b.[stop]=0 and qc.ErpBtypeID is NULL  and qpf.ErpBtypeID is null
                and b.Code not in (select Code from t_bs_customer b where b.[stop]=0  GROUP BY b.code HAVING count(1)>1)
                and b.Name not in (select Name from t_bs_customer b where b.[stop]=0  GROUP BY b.Name HAVING count(1)>1)
                and PartnerType <>  N'226'
               ", "raldalin_sys_data..", shopID, "raldalin_sys_data..", shopID));
            }
            // Reason 2 covers linked customers with no failure record whose current Name or Code
            // differs from the ErpBtypeName or ErpBtypeNo stored on the relation row. It also
            // requires a unique code and a unique name.
            if (isAll || strArry.Contains("2"))
            {
                // The separator is added only after an earlier set, so the statement never begins
                // with union ALL.
                if (sb.Length > 0)
                {
                    sb.AppendLine(" union ALL ");
                }
                sb.Append(string.Format(@" 
                --修改 
                 select cast(b.ID as varchar) as ErpBtypeID,b.Code as ErpBtypeNo,b.Name as ErpBtypeName,b.customeraddressphone as ErpBtypeTel,
                 0 as YsTotal,0 as YfTotal,2 as Reason,qc.EcShopStoreID,'修改' as message
                 from t_bs_customer b LEFT JOIN {0}RaldalinCustomerRelations qc on qc.ErpBtypeID=b.ID and qc.shopID={1}
                 left join {2}RaldalinCustomerFail qpf on qpf.ErpBtypeID=b.ID and qpf.shopID={3}
                 where b.[stop]=0 and qc.ErpBtypeID is not NULL and qpf.ErpBtypeID is null
                 and (b.Name!= qc.ErpBtypeName Or b.Code!=qc.ErpBtypeNo )
                 and b.Code not in (select Code from t_bs_customer b where b.[stop]=0  GROUP BY b.Code HAVING count(1)>1)
                 and b.Name not in (select Name from t_bs_customer b where b.[stop]=0  GROUP BY b.Name HAVING count(1)>1)
                 and PartnerType <>  N'226'
                 ", "raldalin_sys_data..", shopID, "raldalin_sys_data..", shopID));
            }

            // Reason 3 covers this shop's relations whose customer row is missing or stopped; the
            // join itself requires stop=0. Only relations without a failure record are included.
            // Code and name come from the relation row, because the customer may no longer exist.
            if (isAll || strArry.Contains("3"))
            {
                if (sb.Length > 0)
                {
                    sb.AppendLine(" union ALL ");
                }
                sb.Append(string.Format(@" 
                --删除
                select qc.ErpBtypeID,qc.ErpBtypeNo,qc.ErpBtypeName,'' as ErpBtypeTel,0 as YsTotal ,0 as YfTotal,3 as Reason,qc.EcShopStoreID,'删除' as message
                from {0}RaldalinCustomerRelations qc 
                LEFT JOIN t_bs_customer b on qc.ErpBtypeID = b.ID  and b.[stop]=0 and qc.shopID ={1} 
                left join {2}RaldalinCustomerFail qpf on qpf.ErpBtypeID=qc.ErpBtypeID and qpf.shopID={3} 
                where b.ID is NULL and qpf.ErpBtypeID is  null and qc.shopID ={4}", "raldalin_sys_data..", shopID, "raldalin_sys_data..", shopID, shopID));
            }

            // Reason 4 gives one row per code and one row per name shared by more than one active
            // customer of an allowed partner type. The id and the other field are taken from the
            // top 1 customer holding that value, and that subquery has no stop filter. These rows
            // do not depend on the shop.
            if (isAll || strArry.Contains("4"))
            {
                if (sb.Length > 0)
                {
                    sb.AppendLine(" union ALL ");
                }
                sb.Append(@" 
               --编号重复
                 select(select top 1 b1.ID from t_bs_customer b1 where b1.Code = b.Code) as ErpBtypeID,
                b.Code as ErpBtypeNo,
                (select top 1 b1.name from t_bs_customer b1 where b1.Code = b.Code) as ErpBtypeName,'' as ErpBtypeTel,0 as YsTotal ,0 as YfTotal,
                4 as Reason,0 as EcShopStoreID,'编号重复' as message
                 from t_bs_customer b
                where b.[stop]=0 and PartnerType <>  N'226' GROUP BY b.Code HAVING count(1) > 1 

                UNION all--名称重复
                select(select top 1 b1.ID from t_bs_customer b1 where b1.Name = b.Name) as ErpBtypeID,
                (select top 1 b1.Code from t_bs_customer b1 where b1.Name = b.Name) as ErpBtypeNo,
                b.Name as ErpBtypeName,'' as ErpBtypeTel,0 as YsTotal ,0 as YfTotal,
                4 as Reason,0 as EcShopStoreID,'名称重复' as message
                 from t_bs_customer b
                where b.[stop]=0  and PartnerType <>  N'226' GROUP BY b.Name HAVING count(1) > 1 ");
            }
            // Reason 5 lists every failure record for the shop along with its stored message. Code
            // and name are null when the customer row is gone.
            if (isAll || strArry.Contains("5"))
            {
                if (sb.Length > 0)
                {
                    sb.AppendLine(" union ALL ");
                }
                sb.Append(string.Format(@"
                 ---失败列表
                 select qpf.ErpBtypeID,b.Code as ErpBtypeNo,b.Name as ErpBtypeName,'' as ErpBtypeTel,0 as YsTotal ,0 as YfTotal,5 as Reason,0 as EcShopStoreID,qpf.message
                 from {0}RaldalinCustomerFail qpf
                 left join t_bs_customer b on qpf.ErpBtypeID=b.Id 
                 where qpf.shopID={1}
                ", "raldalin_sys_data..", shopID));
            }
            // When no reason matched, it returns null with rowCount 0, so callers must handle a
            // null list.
            if (string.IsNullOrEmpty(sb.ToString()))
            {
                rowCount = 0;
                return null;
            }
            db.PageSize = pageSize;
            // Every set yields the same nine columns in the same order, which union ALL requires.
            // Wrapping the union as y lets the code and name filters apply to the merged rows.
            db.AddSelect(string.Format(@"({0}) y", sb.ToString()), "y.ErpBtypeID");
            if (!string.IsNullOrEmpty(ErpCustomerNo))
            {
                db.AddWhereByTextBox("y.ErpBtypeNo", ErpCustomerNo, QueryOperator.Like);
            }
            if (!string.IsNullOrEmpty(ErpCustomerName))
            {
                db.AddWhereByTextBox("y.ErpBtypeName", ErpCustomerName, QueryOperator.Like);
            }
            int totalPages;
            DataTable dt = db.GetResultToTable(pageCurrent, out rowCount, out totalPages);
            return dt.ToEntitiyList<RaldalinCustomerRelations>();
        }

        /// <summary>
        /// Returns the active AA_Department row whose Id equals drec, with ParID empty and soncount
        /// 0.
        /// </summary>
        public override DtypeInfo GetDtypeInfoByDrec(IDataBase db, string drec)
        {
            db.AddInParam("drec", drec);
            string sql =
                @"select CAST( Id as varchar) as Dtypeid,Code as DUserCode,Name as DFullName,0 as soncount,'' as ParID,Id as Drec from AA_Department where [stop]=0 and id=@drec";
            return db.GetEntity<DtypeInfo>(sql);
        }

        public override DtypeInfo GetDtypeInfoByDTypeID(IDataBase db, string dtypeid)
        {
            db.AddInParam("dtypeid", dtypeid);
            string sql =
                "select CAST( Id as varchar) as Dtypeid,Code as DUserCode,Name as DFullName,0 as soncount,'' as ParID,Id as Drec from AA_Department where [stop]=0 and id=@dtypeid";
            return db.GetEntity<DtypeInfo>(sql);
        }

        /// <summary>
        /// parid is not used; every active department is returned as a flat list.
        /// </summary>
        public override List<DtypeInfo> GetDtypeInfoListByParID(IDataBase db, string parid)
        {
            string sql =
                "select CAST( Id as varchar) as Dtypeid,Code as DUserCode,Name as DFullName,0 as soncount,'' as ParID,Id as Drec from AA_Department where [stop]=0";
            return db.GetEntityList<DtypeInfo>(sql);
        }

        /// <summary>
        /// Employees are EAP_User rows that have an IdMarketingOrgan, are not stopped and are not
        /// system users. parid is that organ id as text. Both single lookups match on Id through a
        /// parameter named etypeid.
        /// </summary>
        public override EtypeInfo GetEmployeeInfoByErec(IDataBase db, string erec)
        {
            db.AddInParam("etypeid", erec);
            string sql =
                @"select cast(Id as varchar) as etypeid,Code as eusercode,PersonName AS efullname,0 as soncount,cast(IdMarketingOrgan as varchar) as parid,Id as Erec from EAP_User where IdMarketingOrgan is  not null and isStoped=0 and issystem=0 and id=@etypeid";
            return db.GetEntity<EtypeInfo>(sql);
        }

        public override EtypeInfo GetEmployeeInfoByETypeID(IDataBase db, string etypeid)
        {
            db.AddInParam("etypeid", etypeid);
            string sql =
                @"select cast(Id as varchar) as etypeid,Code as eusercode,PersonName AS efullname,0 as soncount,cast(IdMarketingOrgan as varchar) as parid,Id as Erec from EAP_User where IdMarketingOrgan is  not null and isStoped=0 and issystem=0 and id=@etypeid";
            return db.GetEntity<EtypeInfo>(sql);
        }

        /// <summary>
        /// parid is not used; every employee passing the same filters is returned.
        /// </summary>
        public override List<EtypeInfo> GetEmployeeInfoListByParID(IDataBase db, string parid)
        {
            string sql =
                @"select cast(Id as varchar) as etypeid,Code as eusercode,PersonName AS efullname,0 as soncount, cast(IdMarketingOrgan as varchar) as parid,Id as Erec from EAP_User where IdMarketingOrgan is  not null and isStoped=0 and issystem=0";
            return db.GetEntityList<EtypeInfo>(sql);
        }

        /// <summary>
        /// Finds the customer linked to an online-shop user for this shop through the relation
        /// table. If several relations match, top(1) picks one. There is no stop filter on the
        /// customer. EtypeId and DtypeId come from the customer's idsaleman and idsaledepartment.
        /// The parameters only need to be registered before GetDataTable runs.
        /// </summary>
        public override BtypeInfo GetErpBtypeByEcShopUserId(IDataBase db, int shopID, string userId)
        {
            string sql = @"  
                      select 
                        Id as Brec,cast(Id as varchar) as BtypeID,'' as ParID,Code as BUserCode,Name as BFullName,0 as Soncount,
                        cast(idsaleman  as varchar) as EtypeId,cast(idsaledepartment  as varchar) as DtypeId
                        from t_bs_customer where ID in (
                    select top(1) ErpBtypeID from raldalin_sys_data..RaldalinCustomerRelations where EcShopStoreID=@userid  and shopID=@shopID
                ) ";
            db.AddInParam("userid", userId);
            db.AddInParam("shopID", shopID);
            return db.GetDataTable(sql).ToEntity<BtypeInfo>();
        }

       

        /// <summary>
        /// Builds the ERP defaults from cfg, or returns null when cfg.Brec does not resolve to an
        /// active, allowed customer. BTypeId receives the customer's code, not its id, while the K,
        /// E and D values are copied as given.
        /// </summary>
        public override RaldalinConfigErp GetErpType(IDataBase db, RaldalinConfig cfg)
        {
            RaldalinConfigErp cfgErp = new RaldalinConfigErp();
            BtypeInfo btype = GetBtypeInfoByBrec(db, cfg.Brec);
            if (btype == null)
            {
                return null;
            }
            cfgErp.BTypeId = btype.BUserCode;
            cfgErp.KTypeId = cfg.Krec;
            cfgErp.ETypeId = cfg.Erec;
            cfgErp.DTypeId = cfg.Drec;
            // The employee's PersonName is read only when an employee id is set, and it is stored
            // as EFullName on a new EtypeInfo.
            if (!string.IsNullOrEmpty(cfgErp.ETypeId))
            {
                db.AddInParam("etypeid", cfgErp.ETypeId);
                string etypeid = "select PersonName from EAP_User where ID=@etypeid";
                string eusercode = db.GetString(etypeid);
                cfgErp.EtypeInfo = new EtypeInfo() { EFullName = eusercode };
            }
            // DlyFeePTypeId falls back to an empty string, not null, when extCfg is missing or has
            // no dlyFeePrec.
            if (cfg.extCfg != null && !string.IsNullOrEmpty(cfg.extCfg.dlyFeePrec))
            {
                cfgErp.DlyFeePTypeId = cfg.extCfg.dlyFeePrec;
            }
            else
            {
                cfgErp.DlyFeePTypeId = "";
            }
            cfgErp.STypeId = "00001"; //设置默认的结算方式为00001现金
            return cfgErp;
        }

        /// <summary>
        /// Returns the active AA_Warehouse row whose Id equals krec.
        /// </summary>
        public override KtypeInfo GetKtypeInfoByKrec(IDataBase db, string krec)
        {
            db.AddInParam("krec", krec);
            string sql =
                @"select cast(id as varchar) as ktypeid,code as kusercode,name as kfullname,0 as soncount,'' as parid,id as Krec from AA_Warehouse where [stop]=0 and Id=@krec";
            return db.GetEntity<KtypeInfo>(sql);
        }

        /// <summary>
        /// Finds the warehouse mapped to an online-shop storage id through RaldalinStorageRelations
        /// for this shop, taking the top(1) mapping. Unlike the id lookups, it does not filter out
        /// stopped warehouses.
        /// </summary>
        public override KtypeInfo GetErpKtypeByEcShopStorageId(IDataBase db, int shopID, string StorageId)
        {
            db.AddInParam("StorageId", StorageId);
            db.AddInParam("shopID", shopID);
            string sql = @"select cast(id as varchar) as ktypeid,code as kusercode,name as kfullname,0 as soncount,'' as parid,id as Krec from AA_Warehouse
                      where id in(select top(1) ErpStorageID from  raldalin_sys_data..RaldalinStorageRelations where EcShopStorageID =@StorageId and shopID=@shopID)  ";
            return db.GetEntity<KtypeInfo>(sql);
        }

        public override KtypeInfo GetKtypeInfoByKTypeID(IDataBase db, string ktypeid)
        {
            db.AddInParam("ktypeid", ktypeid);
            string sql =
                @"select cast(id as varchar) as ktypeid,code as kusercode,name as kfullname,0 as soncount,'' as parid,id as Krec from AA_Warehouse where [stop]=0 and Id=@ktypeid";
            return db.GetEntity<KtypeInfo>(sql);
        }

        /// <summary>
        /// parid is not used; every active warehouse is returned.
        /// </summary>
        public override List<KtypeInfo> GetKtypeInfoListByParID(IDataBase db, string parid)
        {
            string sql =
                @"select  cast(id as varchar) as ktypeid,code as kusercode,name as kfullname,0 as soncount,'' as parid,id as Krec from AA_Warehouse where [stop]=0";
            return db.GetEntityList<KtypeInfo>(sql);
        }

        /// <summary>
        /// Looks up an AA_Inventory row by Id with no isSale or stop filter, so items that are not
        /// for sale still resolve.
        /// </summary>
        public override PtypeInfo GetPtypeInfoByPrec(IDataBase db, string prec)
        {
            db.AddInParam("prec", prec);
            string sql =
                "select cast(Id as varchar) as ptypeid,code as pusercode,name as pfullname, 0 as soncount,'' as parid,id as prec from AA_Inventory where Id=@prec";
            return db.GetEntity<PtypeInfo>(sql);
        }

        public override PtypeInfo GetPtypeInfoByPTypeID(IDataBase db, string ptypeid)
        {
            db.AddInParam("ptypeid", ptypeid);
            string sql =
                "select cast(Id as varchar) as ptypeid,code as pusercode,name as pfullname, 0 as soncount,'' as parid,id as prec from AA_Inventory where Id=@ptypeid";
            return db.GetEntity<PtypeInfo>(sql);
        }

        public override List<PtypeInfo> GetPtypeInfoListByParID(IDataBase db, string parid)
        {
            return GetPtypeInfoListByParID(db, parid, false);
        }

        /// <summary>
        /// When onlyType is false, it lists items with isSale=1, optionally limited to one
        /// inventory class. When onlyType is true, it lists active AA_InventoryClass rows: the
        /// depth-1 classes for a blank parid or "00000", or else the direct children of parid.
        /// </summary>
        public override List<PtypeInfo> GetPtypeInfoListByParID(IDataBase db, string parid, bool onlyType)
        {
            string sql;
            if (!onlyType)
            {
                var strWhere = "";
                // For example, parid "7" keeps saleable items with idinventoryclass 7, while
                // "00000" returns every saleable item.
                if (!string.IsNullOrWhiteSpace(parid) && parid != "00000")
                {
                    db.AddInParam("parid", parid.ToInt32IfNullOrEmpty(0));
                    strWhere = " and p.idinventoryclass=@parid";
                }
                sql = @"select 
                            id as Prec,
                            cast(Id as varchar) as PtypeID,
                            code as PUserCode,
                            name as Pfullname,
                            0 as soncount,
                            '' as ParID
                        from AA_Inventory p
                        where isSale=1 " + strWhere;
            }
            else
            {
                string strWhere;
                if (string.IsNullOrWhiteSpace(parid) || parid == "00000")
                {
                    strWhere = " and c.depth=1";
                }
                else
                {
                    db.AddInParam("parid", parid.ToInt32IfNullOrEmpty(0));
                    strWhere = " and c.idparent=@parid";
                }
                sql = @"select 
                                Id as Prec,
                                cast(Id as varchar) as PtypeID,
                                cast(idparent as varchar) as ParID,
                                Code as PUserCode,
                                Name as Pfullname,
                                0 as Soncount 
                            from AA_InventoryClass c
                            where [stop]=0 " + strWhere;
            }
            return db.GetEntityList<PtypeInfo>(sql);
        }

        //获取收款单的单据类型
        public override StypeInfo GetStypeInfoBySrec(IDataBase db, string srec)
        {
            // Returns null for any srec, so no settlement type resolves through this class.
            return null;
        }

        //获取收款单的单据类型
        public override List<StypeInfo> GetStypeInfoListByParID(IDataBase db, string parid)
        {
            // Always returns a new empty list, whatever parid is.
            return new List<StypeInfo>();
        }

        public override void DeleteErpRaldalinSupplierRelations(IDataBase db, int shopId)
        {
            string sql = @"delete raldalin_sys_data..RaldalinSupplierRelations where ID in 
                                         (select qc.ID from RaldalinSupplierRelations qc left join btype b on b.bid=qc.ErpBtypeID
                                          where b.bid is null) and shopId=" + shopId;
            db.ExecSQL(sql);
        }

        public override List<RaldalinSupplierRelations> GetSupplierCanNot(IDataBase db, string ErpSupplierNo, string ErpSupplierName, string ReasonType,
            int shopID, int pageCurrent, int pageSize, out int rowCount)
        {
            // Returns null with rowCount 0 for any arguments.
            rowCount = 0;
            return null;
        }

        public override List<RaldalinSupplierRelations> GetSupplierCan(IDataBase db, string ErpCustomerNo, string ErpCustomerName, int shopID,
            int pageCurrent, int pageSize, out int rowCount)
        {
            // Returns null with rowCount 0 for any arguments, so callers must handle a null list.
            rowCount = 0;
            return null;
        }
    }
}
