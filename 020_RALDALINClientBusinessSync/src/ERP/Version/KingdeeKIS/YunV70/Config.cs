/*
 * Reads one accounting system's ledger databases for a sync client and turns the rows into the
 * client's model objects: the account list from the server, tree nodes for customers, products,
 * employees and warehouses, and paged views of customer links kept in a separate system database.
 * Every ledger method works on the IDataBase it is given. It adds the query parameters and any
 * select, filter, column or paging settings to that object, then makes one executing call
 * (GetEntity, GetEntityList, GetDataTable or GetResultToTable). The tree queries also return a
 * child count and the parent's number, so a caller can tell folders from leaves and walk down by
 * number. GetErpType ties the single-record lookups together to build the ERP type settings from a
 * saved configuration.
 */
using RALDALIN.Client.Model;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Linq;
using RALDALIN.Client.Model.QueryParam;
using LiB = RALDALIN.Client.Infrastructure;
using System.Text;
using RALDALIN.Client.Business.Sync.MyDBHelper;
using RALDALIN.Client.Infrastructure.Extension;
using RALDALIN.Client.Infrastructure;
using RALDALIN.Client.Infrastructure.DataBase;
using System;

namespace RALDALIN.Client.Business.Sync.ERP.Version.KingdeeKIS.YunV70
{
    /// <summary>
    /// 配置文件
    /// </summary>
    public class Config : ERP.Interface.IConfig
    {
        /// <summary>
        /// These values are formatted into the SQL as FItemClassID to choose which kind of t_Item
        /// row a query reads. Each query uses the constant for its own record kind, so changing a
        /// value changes every query that uses that constant.
        /// </summary>
        public const byte BtypeItemClassID = 1;
        public const byte DtypeItemClassID = 2;
        public const byte EtypeItemClassID = 3;
        public const byte PtypeItemClassID = 4;
        public const byte KtypeItemClassID = 5;
        public const byte StypeItemClassID = 10;

        #region 账套信息
        /// <summary>
        /// Lists the accounts on a server. Each row maps to a ZTModel whose ZT is the account's
        /// database name and whose ZTName is its display name. An empty result gives an empty list,
        /// not null.
        /// </summary>
        public override List<ZTModel> GetAccounting(string dbServer, string dbUser, string dbPsw)
        {
            // Connects to the master database. The query names its tables with a full database
            // prefix, so it does not depend on which ledger is open.
            IDataBase db = DataBaseHelper.GetDataBase(DataBaseHelper.GetConnStr(dbServer, dbUser, dbPsw, "master", 30));
            #region MyRegion
            // Each account row is joined to its database-type row, and the rows come back sorted
            // by account number.
            string sql = @"Select a.FAcctID,a.FAcctName,a.FDBName,d.FDBMSName,d.FVersion as FDBVersion 
                    From AcctCtl_Kee.dbo.T_AD_KDACCOUNT_GL a,AcctCtl_Kee.dbo.t_ad_dbtype d 
                      Where a.FDBType = d.FTypeID Order by FAcctNumber";
            #endregion
            DataTable table = db.GetDataTable(sql);
            List<ZTModel> listZt = new List<ZTModel>();

            for (int i = 0, rows = table.Rows.Count; i < rows; i++)
            {
                ZTModel zt = new ZTModel();
                zt.ZT = table.Rows[i]["FDBName"].ToString();
                zt.ZTName = table.Rows[i]["FAcctName"].ToString();
                listZt.Add(zt);
            }
            return listZt;
        }
        #endregion

        #region 往来单位资料
        /// <summary>
        /// 获取往来单位(客户信息)列表
        /// </summary>
        /// <param name="db">数据库操作</param>
        /// <param name="parid">父级id 为空时查询 顶级分类(传 "" 或者  "00000"））</param>
        /// <returns></returns>
        public override List<BtypeInfo> GetBtypeInfoListByParID(IDataBase db, string parid)
        {
            // Passes onlyType false, so both category rows and detail rows come back.
            return GetBtypeInfoListByParID(db, parid, false);
        }

        /// <summary>
        /// 获取往来单位(客户信息)列表
        /// </summary>
        /// <param name="db">数据库操作</param>
        /// <param name="parid">父级id 为空时查询 顶级分类(传 "" 或者  "00000"））</param>
        /// <param name="onlyType">true  只查询 类别 </param>
        /// <returns></returns>
        public override List<BtypeInfo> GetBtypeInfoListByParID(IDataBase db, string parid, bool onlyType)
        {
            // "00000" becomes "", so it takes the same top-level path as an empty or whitespace
            // id. For example, "00000" gives FParentID=0.
            parid = parid == "00000" ? "" : parid;
            string sql = "";
            if (!string.IsNullOrWhiteSpace(parid))
            {
                // The parent is given by number. The subquery turns that number into an item id
                // with top 1, so if several rows share the number, only one row's children are
                // listed. If no row matches, the comparison is against NULL and the result is
                // empty.
                db.AddInParam("parid", parid);
                #region MyRegion
                // BtypeID and BUserCode both carry FNumber. Soncount counts direct children of the
                // same class, and ParID is the parent's number, which is null for a top-level row.
                sql = string.Format(@"select 
                            FNumber as BtypeID,
                            FNumber as BUserCode,
                            FName as BFullName,
                            (select count(1) from t_Item where FItemClassID={0} and FParentID = a.FItemID) as Soncount,
                            (select FNumber from t_Item where FItemClassID={1} and FItemID = a.FParentID) as ParID,
                            FItemID as Brec
                        from t_Item a where FItemClassID={2} and Fdeleted=0 
                        and FParentID=(select top 1 FItemID from t_Item where FItemClassID={3} and FNumber=@parid)", BtypeItemClassID, BtypeItemClassID, BtypeItemClassID, BtypeItemClassID);

                #endregion
            }
            else
            {
                #region
                // This is the top-level branch: rows whose FParentID is 0.
                sql = string.Format(@"select 
                            FNumber as BtypeID,
                            FNumber as BUserCode,
                            FName as BFullName,
                            (select count(1) from t_Item where FItemClassID={0} and FParentID = a.FItemID) as Soncount,
                            (select FNumber from t_Item where FItemClassID={1} and FItemID = a.FParentID) as ParID,
                            FItemID as Brec
                        from t_Item a where FItemClassID={2} and Fdeleted=0 and FParentID=0 ", BtypeItemClassID, BtypeItemClassID, BtypeItemClassID);

                #endregion
            }
            // The clause is appended after either branch's WHERE, so it is ANDed onto it.
            // FDetail=0 keeps only the rows without detail, which are the categories.
            if (onlyType)
            {
                sql += " and FDetail=0 ";
            }
            return db.GetEntityList<BtypeInfo>(sql);
        }

        /// <summary>
        /// The body is empty, so nothing is read or changed for the shop.
        /// </summary>
        public override void GetErpDeleteRaldalinCustomerRelations(IDataBase db, int shopId)
        { }

        /// <summary>
        /// 通过店铺id和userid 获取到 往来单位表中的userid的 往来单位对象
        /// </summary>
        /// <param name="db">数据库操作</param>
        /// <param name="shopID">当前店铺</param>
        /// <param name="userId">客户的userid</param>
        public override BtypeInfo GetErpBtypeByEcShopUserId(IDataBase db, int shopID, string userId)

        {
            // Finds the customer through the link table in the system database. EcShopStoreID is
            // matched against userId and shopID, and top(1) limits the match to one link. The
            // outer filter also requires the linked item to be in the customer class.
            string sql = string.Format(@"  
                    select 
                        b.FNumber as btypeid,
                        b.FNumber as busercode,
                        b.FName as bfullname,
                        (select count(0) from t_Item where FItemClassID={0} and FParentID=b.FItemID) as Soncount,
                        (select FNumber from t_Item where FItemClassID={1} and FItemID=b.FParentID) as parid,
                        b.FItemID as Brec
                    from t_Item b
                    where b.FItemClassID={2} and b.FItemID in (
                                select top(1) ErpBtypeID from {3}RaldalinCustomerRelations where EcShopStoreID=@userid  and shopID=@shopID
                                ) ", BtypeItemClassID, BtypeItemClassID, BtypeItemClassID, "raldalin_sys_data..");
            // The parameters only need to be on db before GetDataTable runs. Their order relative
            // to building the SQL text does not matter.
            db.AddInParam("userid", userId);
            db.AddInParam("shopID", shopID);

            return db.GetDataTable(sql).ToEntity<BtypeInfo>();

        }

        /// <summary>
        /// 获取当三方店铺账套可匹配的往来单位
        /// </summary>
        /// <param name="db">数据库的单例模型</param>
        /// <param name="ErpCustomerNo">往来单位的编号</param>
        /// <param name="ErpCustomerName">往来单位的名称</param>
        /// <param name="shopID">店铺id</param>
        /// <param name="pageCurrent"></param>
        /// <param name="pageSize"></param>
        /// <param name="rowCount"></param>
        /// <returns></returns>
        public override List<RaldalinCustomerRelations> GetCustomerCan(IDataBase db, string ErpCustomerNo, string ErpCustomerName, int shopID, int pageCurrent, int pageSize, out int rowCount)
        {
            // Pages over the links whose customer still exists in t_Organization. The filter on
            // b.FItemID drops links whose organization row is gone. shopID is an int concatenated
            // into the join text.
            db.PageSize = pageSize;
            db.AddSelect("raldalin_sys_data..RaldalinCustomerRelations qc LEFT JOIN t_Organization b on b.FItemID=qc.ErpBtypeID and qc.shopID=" + shopID, "qc.ErpBtypeID");
            db.AddFilter("b.FItemID is not null");

            // The aliases match the entity's ErpBtypeID, ErpBtypeNo and ErpBtypeName properties,
            // which ToEntitiyList fills.
            db.ColumnNames = "b.FItemID as ErpBtypeID,b.FNumber as ErpBtypeNo,b.FName as ErpBtypeName ";
            if (!string.IsNullOrEmpty(ErpCustomerNo))
            {
                // Each text filter is added only when its value is non-empty. Both filters use
                // Like on the organization's number or name.
                db.AddWhereByTextBox("b.FNumber", ErpCustomerNo, QueryOperator.Like);
            }
            if (!string.IsNullOrEmpty(ErpCustomerName))
            {
                db.AddWhereByTextBox("b.FName", ErpCustomerName, QueryOperator.Like);
            }
            int pagecount;
            // The page count is discarded. Only rowCount goes back to the caller.
            DataTable table = db.GetResultToTable(pageCurrent, out rowCount, out pagecount);

            return table.ToEntitiyList<RaldalinCustomerRelations>();
        }

        /// <summary>
        /// 获取当三方店铺账套不能匹配的往来单位
        /// </summary>
        /// <param name="db"></param>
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
            // ReasonType is a comma-separated list of reason codes from 1 to 5 and must not be
            // null, because it is split directly. For example, "1,3" builds only the new and
            // deleted queries. "0", or any empty item such as the middle one in "1,,2", turns on
            // all five.
            string[] reasons = ReasonType.Split(',');
            bool isAll = reasons.Length == 0 || reasons.Contains("0") || reasons.Contains("");

            // Every reason adds a select with the same nine columns in the same order, so the
            // union ALL lines up. The Reason column tags each row with its code.
            StringBuilder sbSql = new StringBuilder();
            #region MyRegion
            string dbName = "raldalin_sys_data..";

            // Reason 1 means new. It lists organizations that are not deleted, have no link and no
            // failure row for this shop, have a number no other live organization shares, and have
            // no live children.
            if (isAll || reasons.Contains("1"))
            {
                // shopID is an int formatted into the SQL text, not bound as a parameter; dbName
                // prefixes the other database, so the relation and failure tables are read from
                // raldalin_sys_data while t_Organization comes from the connection's ledger
                // database.
                sbSql.Append(string.Format(@" 
                select b.FItemID as ErpBtypeID,b.FNumber as ErpBtypeNo,b.FName as ErpBtypeName,
                b.FMobilePhone as ErpBtypeTel,0 as YsTotal,0 as YfTotal,1 as Reason,0 as EcShopStoreID,'新增' as message
                from t_Organization b 
                LEFT JOIN {0}RaldalinCustomerRelations qc on qc.ErpBtypeID=b.FItemID and qc.shopID={1}
                left join {2}RaldalinCustomerFail qpf on qpf.ErpBtypeID=b.FItemID and qpf.shopID={3}
                where b.FDeleted=0  and qc.ErpBtypeID is NULL  and qpf.ErpBtypeID is null
                and Not EXISTS(select FNumber from t_Organization where FDeleted=0 and FNumber=b.FNumber and b.FItemID!=FItemID )
                and Not EXISTS(select FNumber from t_Organization where FDeleted=0  and b.FItemID=FParentID )
               ", dbName, shopID, dbName, shopID));
            }
            // Reason 2 means changed. It lists linked organizations with no failure row whose
            // current name or number differs from the values stored on the link, with the same
            // checks for a unique number and no children.
            if (isAll || reasons.Contains("2"))
            {
                // The separator is added only after something has been appended, so the first
                // select never starts with union ALL.
                if (sbSql.Length > 0)
                {
                    sbSql.AppendLine(" union ALL ");
                }
                sbSql.Append(string.Format(@" 
                --修改 
                 select b.FItemID as ErpBtypeID,b.FNumber as ErpBtypeNo,b.FName as ErpBtypeName,
                 b.FMobilePhone as ErpBtypeTel,0 as YsTotal,0 as YfTotal,2 as Reason,qc.EcShopStoreID,'修改' as message
                 from t_Organization b 
                 LEFT JOIN {0}RaldalinCustomerRelations qc on qc.ErpBtypeID=b.FItemID and qc.shopID={1}
                 left join {2}RaldalinCustomerFail qpf on qpf.ErpBtypeID=b.FItemID and qpf.shopID={3}
                 where b.FDeleted=0  and qc.ErpBtypeID is not NULL and qpf.ErpBtypeID is null
                 and (b.FName!= qc.ErpBtypeName Or b.FNumber!=qc.ErpBtypeNo)
                 and Not EXISTS(select FNumber from t_Organization where FDeleted=0 and FNumber=b.FNumber and b.FItemID!=FItemID )
                 and Not EXISTS(select FNumber from t_Organization where FDeleted=0  and b.FItemID=FParentID )
                ", dbName, shopID, dbName, shopID));
            }

            // Reason 3 means deleted. It lists this shop's links whose organization is missing or
            // deleted and that have no failure row. shopID fills five slots, and the last one, in
            // the WHERE, restricts the link rows themselves to this shop.
            if (isAll || reasons.Contains("3"))
            {
                if (sbSql.Length > 0)
                {
                    sbSql.AppendLine(" union ALL ");
                }
                sbSql.Append(string.Format(@" 
                --删除
                select qc.ErpBtypeID,qc.ErpBtypeNo,qc.ErpBtypeName,'' as ErpBtypeTel,0 as YsTotal ,0 as YfTotal,3 as Reason,qc.EcShopStoreID,'删除' as message
                from {0}RaldalinCustomerRelations qc 
                LEFT JOIN t_Organization b on qc.ErpBtypeID =b.FItemID  and  b.FDeleted=0 and qc.shopID ={1} 
                left join {2}RaldalinCustomerFail qpf on qpf.ErpBtypeID=qc.ErpBtypeID and qpf.shopID={3} 
                where b.FItemID is NULL and qpf.ErpBtypeID is  null and qc.shopID ={4}", dbName, shopID, dbName, shopID, shopID));
            }
            // Reason 4 means duplicate number. Live leaf organizations are grouped by FNumber, and
            // a group is kept when it has more than one row. The id and name come from an
            // unordered top 1 row with that number. This part has no placeholders, does not depend
            // on the shop, and is appended without string.Format.
            if (isAll || reasons.Contains("4"))
            {
                if (sbSql.Length > 0)
                {
                    sbSql.AppendLine(" union ALL ");
                }
                sbSql.Append(@" 
               --编号重复
                select(select top 1 b1.FItemID from t_Organization b1 where b1.FNumber = b.FNumber) as ErpBtypeID,
                b.FNumber as ErpBtypeNo,
                (select top 1 b1.FName from t_Organization b1 where b1.FNumber = b.FNumber) as ErpBtypeName,'' as ErpBtypeTel,0 as YsTotal ,0 as YfTotal,
                4 as Reason,0 as EcShopStoreID,'编号重复' as message
                 from t_Organization b
                where b.FDeleted = 0
                 and Not EXISTS(select FNumber from t_Organization where FDeleted=0  and b.FItemID=FParentID )
                 GROUP BY b.FNumber HAVING count(1) > 1
               ");
            }
            // Reason 5 lists every failure row for the shop. Number and name come from the joined
            // organization and are null if it is gone. The message comes from the failure row.
            if (isAll || reasons.Contains("5"))
            {
                if (sbSql.Length > 0)
                {
                    sbSql.AppendLine(" union ALL ");
                }
                sbSql.Append(string.Format(@"
                 ---失败列表
                 select qpf.ErpBtypeID,b.FNumber as ErpBtypeNo,b.FName as ErpBtypeName,'' as ErpBtypeTel,0 as YsTotal ,
                 0 as YfTotal,5 as Reason,0 as EcShopStoreID,qpf.message
                 from {0}RaldalinCustomerFail qpf
                 left join t_Organization b on qpf.ErpBtypeID=b.FItemID 
                 where qpf.shopID={1}
                ", dbName, shopID));
            }
            #endregion
            // Codes outside 0 to 5, such as "6", select no query. In that case rowCount is 0 and
            // the method returns null, not an empty list.
            if (string.IsNullOrEmpty(sbSql.ToString()))
            {
                rowCount = 0;
                return null;
            }

            db.PageSize = pageSize;
            // The combined union is wrapped as derived table y. That lets the number and name
            // filters and the sort apply across all reasons at once.
            db.AddSelect(string.Format("({0}) y", sbSql.ToString()), "y.ErpBtypeID");
            if (!string.IsNullOrEmpty(ErpCustomerNo))
            {
                db.AddWhereByTextBox("y.ErpBtypeNo", ErpCustomerNo, QueryOperator.Like);
            }
            if (!string.IsNullOrEmpty(ErpCustomerName))
            {
                db.AddWhereByTextBox("y.ErpBtypeName", ErpCustomerName, QueryOperator.Like);
            }
            // Sorting by Reason ascending groups the rows in code order, 1 through 5, before
            // paging.
            db.SortColumnNames = "y.Reason asc";
            int pagecount;
            DataTable table = db.GetResultToTable(pageCurrent, out rowCount, out pagecount);

            return table.ToEntitiyList<RaldalinCustomerRelations>();
        }

        /// <summary>
        /// Packs the filters into a dictionary under the keys that GetProductWhereByDcWhere reads
        /// and delegates to the query overload. rowCount is read from param afterwards, because
        /// that overload writes it there.
        /// </summary>
        public override List<RaldalinCustomerRelations> GetRaldalinCustomerRelations(IDataBase db, string ErpNo, string ErpName, string RelationsType, int shopID, int pageCurrent, int pageSize, out int rowCount)
        {
            Dictionary<string, string> dicWhere = new Dictionary<string, string>();
            dicWhere.Add("ErpNo", ErpNo);
            dicWhere.Add("ErpName", ErpName);
            dicWhere.Add("RelationsType", RelationsType);
            QueryPageParam param = new QueryPageParam()
            {
                shopId = shopID,
                pageIndex = pageCurrent,
                pageSize = pageSize,
                dicWhere = dicWhere
            };
            List<RaldalinCustomerRelations> result = GetRaldalinCustomerRelations(db, param);
            rowCount = param.rowCount;
            return result;
        }

        /// <summary>
        /// Lists every live detail customer in t_Item with a left join to this shop's link. A
        /// customer without a link still appears, with null link columns.
        /// </summary>
        public override List<RaldalinCustomerRelations> GetRaldalinCustomerRelations(IDataBase db, QueryPageParam query)
        {
            // This call also adds the filter parameters to db, so it must run before
            // GetResultToTable.
            string strWhere = GetProductWhereByDcWhere(db, query.dicWhere);

            string sqlSelect = string.Format(@"select 
                                qc.ID,
                                qc.EcShopStoreID,
                                qc.EcShopStoreNo,
                                qc.EcShopStoreName,
                                qc.IsEcDelete,
                                b.FItemID as ErpBtypeID,
                                b.FNumber as ErpBtypeNo,
                                b.FName as ErpBtypeName,
                                qc.CreateTime
                            from t_Item b 
                            LEFT JOIN {0}RaldalinCustomerRelations qc on b.FItemID=qc.ErpBtypeID and qc.shopID={1}
                            where b.FItemClassID={2} and b.FDeleted=0 and b.FDetail=1 {3}",
                "raldalin_sys_data..", query.shopId, BtypeItemClassID, strWhere);

            // The query is wrapped as y so paging runs over the already filtered rows.
            db.AddSelect("(" + sqlSelect + ")y", "y.ErpBtypeID");
            db.PageSize = query.pageSize;

            int pageCount;
            int RowCount;
            DataTable dt = db.GetResultToTable(query.pageIndex, out RowCount, out pageCount);
            // The totals are written back into the query object for the caller to read.
            query.rowCount = RowCount;
            query.pageCount = pageCount;

            return dt.ToEntitiyList<RaldalinCustomerRelations>();
        }

        /// <summary>
        /// Builds a WHERE fragment in which each part starts with " and ", ready to append after an
        /// existing condition. A null or empty dictionary gives "". Missing keys and blank values
        /// add nothing.
        /// </summary>
        protected string GetProductWhereByDcWhere(IDataBase db, Dictionary<string, string> dicWhere)
        {
            if (dicWhere == null || !dicWhere.Any())
            {
                return string.Empty;
            }
            string ErpNo;
            string ErpName;
            string RelationsType;
            string ParID;

            StringBuilder builder = new StringBuilder();
            if (dicWhere.TryGetValue("ErpNo", out ErpNo) && !string.IsNullOrWhiteSpace(ErpNo))
            {
                // The value is wrapped in % to make a contains match. For example, "001" is bound
                // as "%001%".
                db.AddInParam("ErpNo", "%" + ErpNo + "%");
                builder.Append(" and b.FNumber like @ErpNo");
            }
            if (dicWhere.TryGetValue("ErpName", out ErpName) && !string.IsNullOrWhiteSpace(ErpName))
            {
                db.AddInParam("ErpName", "%" + ErpName + "%");
                builder.Append(" and b.FName like @ErpName");
            }
            if (dicWhere.TryGetValue("RelationsType", out RelationsType) && !string.IsNullOrWhiteSpace(RelationsType))
            {
                // "1" keeps only customers with a link and "2" only those without. Any other value
                // adds no condition.
                switch (RelationsType)
                {
                    case "1":
                        builder.Append(" and qc.ID is not null");
                        break;
                    case "2":
                        builder.Append(" and qc.ID is null");
                        break;
                }

            }
            // The parent is given by number and turned into an item id with top 1, the same way as
            // in the list query.
            if (dicWhere.TryGetValue("ParID", out ParID) && !string.IsNullOrWhiteSpace(ParID))
            {
                db.AddInParam("ParID", ParID);
                builder.Append(string.Format(" and b.FParentID=(select top 1 FItemID from t_Item where FItemClassID={0} and FNumber=@ParID)", BtypeItemClassID));
            }
            return builder.ToString();
        }

        /// <summary>
        /// 获取往来单位
        /// </summary>
        /// <returns></returns>
        public override List<RaldalinCustomerRelations> GetRaldalinCustomerRelations(IDataBase db, string erpNo, int shopId)
        {
            // Always reads the first page of 10 rows.
            int rowCount;
            int pageSize = 10;
            int pageCount;
            int pageIndex = 1;
            db.PageSize = pageSize;
            // shopId is concatenated into the join text. The filters below are unprefixed column
            // names that resolve to t_Item.
            db.AddSelect("t_Item b LEFT JOIN raldalin_sys_data..RaldalinCustomerRelations qc on b.FItemID=qc.ErpBtypeID and qc.shopID=" + shopId, "b.FItemID");
            db.AddFilter(string.Format("FItemClassID={0}", BtypeItemClassID));
            db.AddFilter("FDeleted=0");
            db.AddFilter("FDetail=1");
            db.ColumnNames = @"qc.ID,qc.EcShopStoreID,qc.EcShopStoreNo,qc.EcShopStoreName,b.FItemID as ErpBtypeID,
            b.FNumber as ErpBtypeNo,b.FName as ErpBtypeName,qc.CreateTime";

            // Filters on the number using the helper's default operator, since no operator is
            // passed.
            db.AddWhereByTextBox("b.FNumber", erpNo);
            return db.GetResultToTable(pageIndex, out pageCount, out rowCount).ToEntitiyList<RaldalinCustomerRelations>();
        }

        /// <summary>
        /// Reads from t_Organization rather than t_Item. ParID is the parent's item id converted to
        /// text, and Brec is the row's item id.
        /// </summary>
        public override BtypeInfo GetBtypeInfoByBrec(IDataBase db, string brec)
        {
            db.AddInParam("brec", brec);
            #region MyRegion
            string sql = @"select FName as BFullName,FNumber as BUserCode,FAddress,FPhone,Convert(varchar,FParentID) as ParID,FItemID as Brec 
                            from t_Organization where FItemID=@brec ";
            #endregion
            return db.GetEntity<BtypeInfo>(sql);
        }

        /// <summary>
        /// Looks up a live customer-class row by its number.
        /// </summary>
        public override BtypeInfo GetBtypeInfoByBTypeID(IDataBase db, string btypeid)
        {
            db.AddInParam("btypeid", btypeid);
            #region MyRegion
            string sql = string.Format(@"select 
                            FNumber as BtypeID,
                            FNumber as BUserCode,
                            FName as BFullName,
                            (select count(1) from t_Item where FItemClassID={0} and FParentID = a.FItemID) as Soncount,
                            (select FNumber from t_Item where FItemClassID={1} and FItemID = a.FParentID) as ParID,
                            FItemID as Brec
                        from t_Item a where FItemClassID={2} and FNumber=@btypeid and Fdeleted=0", BtypeItemClassID, BtypeItemClassID, BtypeItemClassID);
            #endregion
            return db.GetEntity<BtypeInfo>(sql);
        }

        #endregion

        #region 商品信息
        /// <summary>
        /// Looks up a product-class row by item id. There is no FDeleted filter, so a deleted
        /// product is returned too.
        /// </summary>
        public override PtypeInfo GetPtypeInfoByPrec(IDataBase db, string prec)
        {
            db.AddInParam("prec", prec);
            #region MyRegion
            string sql = string.Format(@"select 
                            FNumber as PtypeID,
                            FNumber as PUserCode,
                            FName as PFullName,
                            (select count(0) from t_Item where FItemClassID={0} and FParentID = a.FItemID) as Soncount,
                            (select FNumber from t_Item where FItemClassID={1} and FItemID = a.FParentID) as ParID,
                            FItemID as Prec 
                        from t_Item a
                        where FItemClassID={2} and FItemID=@prec", PtypeItemClassID, PtypeItemClassID, PtypeItemClassID);

            #endregion
            return db.GetEntity<PtypeInfo>(sql);
        }

        /// <summary>
        /// Looks up by number, also with no FDeleted filter.
        /// </summary>
        public override PtypeInfo GetPtypeInfoByPTypeID(IDataBase db, string ptypeid)
        {
            db.AddInParam("ptypeid", ptypeid);

            string sql = string.Format(@"select 
                            FNumber as PtypeID,
                            FNumber as PUserCode,
                            FName as PFullName,
                            (select count(0) from t_Item where FItemClassID={0} and FParentID = a.FItemID) as Soncount,
                            (select FNumber from t_Item where FItemClassID={1} and FItemID = a.FParentID) as ParID,
                            FItemID as Prec 
                        from t_Item a
                        where FItemClassID={2} and FNumber=@ptypeid", PtypeItemClassID, PtypeItemClassID, PtypeItemClassID);
            return db.GetEntity<PtypeInfo>(sql);
        }

        public override List<PtypeInfo> GetPtypeInfoListByParID(IDataBase db, string parid)
        {
            return GetPtypeInfoListByParID(db, parid, false);
        }

        /// <summary>
        /// Has the same structure as the customer list: "00000" or a blank value lists the top
        /// level, a parent is given by number, and onlyType keeps only the categories.
        /// </summary>
        public override List<PtypeInfo> GetPtypeInfoListByParID(IDataBase db, string parid, bool onlyType)
        {
            parid = parid == "00000" ? "" : parid;
            string sql = "";
            if (!string.IsNullOrWhiteSpace(parid))
            {
                db.AddInParam("parid", parid);
                #region MyRegion
                sql = string.Format(@"select 
                            FNumber as PtypeID,
                            FNumber as PUserCode,
                            FName as PFullName,
                            (select count(0) from t_Item where FItemClassID={0} and FParentID = a.FItemID) as Soncount,
                            (select FNumber from t_Item where FItemClassID={1} and FItemID = a.FParentID) as ParID,
                            FItemID as Prec 
                        from t_Item a
                        where FItemClassID={2} and FDeleted=0 
                        and FParentID=(select top 1 FItemID from t_Item where FItemClassID={3} and FNumber=@parid)", PtypeItemClassID, PtypeItemClassID, PtypeItemClassID, PtypeItemClassID);

                #endregion
            }
            else
            {
                #region
                sql = string.Format(@"select 
                            FNumber as PtypeID,
                            FNumber as PUserCode,
                            FName as PFullName,
                            (select count(0) from t_Item where FItemClassID={0} and FParentID = a.FItemID) as Soncount,
                            (select FNumber from t_Item where FItemClassID={1} and FItemID = a.FParentID) as ParID,
                            FItemID as Prec 
                        from t_Item a
                        where FItemClassID={2} and FDeleted=0 and FParentID=0", PtypeItemClassID, PtypeItemClassID, PtypeItemClassID);
                #endregion
            }
            if (onlyType)
            {
                sql += " and FDetail=0";
            }
            return db.GetEntityList<PtypeInfo>(sql);
        }
        #endregion

        #region 人员资料

        /// <summary>
        /// The body is empty, so nothing is removed.
        /// </summary>
        public override void DeleteErpRaldalinEmployeeRelations(IDataBase db, int shopId)
        {

        }

        /// <summary>
        /// Reads a live row from t_Emp. DtypeID comes from FDepartmentID, and GetErpType copies it
        /// into DTypeId.
        /// </summary>
        public override EtypeInfo GetEmployeeInfoByErec(IDataBase db, string erec)
        {
            db.AddInParam("erec", erec);
            #region Sql
            string sql = @"select FNumber as eusercode,FName as efullname,FItemID as Erec,Convert(varchar,FParentID) as parid,
                    (select count(0) from t_Emp where FParentID = a.FItemID) as Soncount,
                    FDepartmentID as DtypeID
                    from t_Emp a  where FDeleted = 0 and FItemID = @erec";
            #endregion
            return db.GetEntity<EtypeInfo>(sql);
        }

        /// <summary>
        /// Reads t_Item by item id without a class filter. Only the Soncount subquery is limited to
        /// the employee class.
        /// </summary>
        public override EtypeInfo GetEmployeeInfoByETypeID(IDataBase db, string etypeid)
        {
            db.AddInParam("etypeid", etypeid);
            #region MyRegion
            string sql = string.Format(@"select 
                                FItemID as etypeid,
                                FNumber eusercode,
                                FName as efullname,
                                (select count(1) from t_Item where FItemClassID={0} and FParentID = a.FItemID) as Soncount,
                                Convert(varchar,FParentID) as parid,
                                FItemID as Erec,
                                FDepartmentID as DtypeID 
                            from t_Item a where FItemID=@etypeid and FDeleted=0", EtypeItemClassID);
            #endregion
            return db.GetEntity<EtypeInfo>(sql);
        }

        public override List<EtypeInfo> GetEmployeeInfoListByParID(IDataBase db, string parid)
        {
            // "00000" becomes "0". Unlike the customer and product lists, parid is compared with
            // FParentID directly, so it must be an item id, not a number. The parameter is added
            // in both branches even though the top-level query does not reference it.
            parid = parid == "00000" ? "0" : parid;
            db.AddInParam("parid", parid);
            string sql = "";
            #region
            if (parid != "0")
            {
                sql = @"select FNumber as eusercode,FName as efullname,FItemID as Erec,Convert(varchar,FParentID) as parid,
                    (select count(0) from t_Emp where FParentID = a.FItemID) as Soncount
                    from t_Emp a  where FDeleted=0 and FParentID=@parid";
            }
            else
            {
                sql = @"select FNumber as eusercode,FName as efullname,FItemID as Erec,Convert(varchar,FParentID) as parid,
                    (select count(0) from t_Emp where FParentID=a.FItemID) as Soncount  
                    from t_Emp a  where FDeleted=0 and FParentID=0";
            }
            #endregion
            return db.GetEntityList<EtypeInfo>(sql);
        }

        public override EtypeInfo GetErpEtypeByEcShopSalesManId(IDataBase db, int shopID, string SalesManId)
        {
            #region MyRegion
            // Maps a store's sales-person id to an employee through the link table in the system
            // database. top(1) uses one link, and the outer query requires the employee class.
            string sql = string.Format(@"
                select 
                    FNumber as etypeid,
                    FNumber as eusercode,
                    FName as efullname,
                    (select count(0) from t_Item where FItemClassID={0} and FParentID=e.FItemID ) as Soncount,
                    (select FNumber from t_Item where FItemClassID={1} and FItemID=e.FParentID ) as parid,
                    FItemID as Erec
                from t_Item e
                where e.FItemClassID={2} and FItemID in (select top(1) ErpEtypeID from {3}RaldalinEmployeeSalesManRelations where EcShopSalesManID =@SalesManId and shopID=@shopID ); ",
                    EtypeItemClassID, EtypeItemClassID, EtypeItemClassID, "raldalin_sys_data..");
            #endregion
            db.AddInParam("SalesManId", SalesManId);
            db.AddInParam("shopID", shopID);
            return db.GetEntity<EtypeInfo>(sql);
        }
        #endregion

        #region 仓库资料
        /// <summary>
        /// Reads a live warehouse from t_Stock by item id. Soncount counts its direct children in
        /// the same table.
        /// </summary>
        public override KtypeInfo GetKtypeInfoByKrec(IDataBase db, string krec)
        {
            db.AddInParam("krec", krec);
            #region MyRegion
            string sql = @"select FNumber as kusercode,FName as kfullname,FItemID as Krec,Convert(varchar,FParentID) as parid,
                    (select count(0) from t_Stock where FParentID=a.FItemID) as Soncount  
                    from t_Stock a  where FDeleted=0 and FItemID=@krec";
            #endregion
            return db.GetEntity<KtypeInfo>(sql);
        }

        /// <summary>
        /// Reads t_Item by item id with no class filter. Here parid is the raw FParentID, not
        /// converted to text.
        /// </summary>
        public override KtypeInfo GetKtypeInfoByKTypeID(IDataBase db, string ktypeid)
        {
            db.AddInParam("ktypeid", ktypeid);
            #region MyRegion
            string sql = string.Format(@"select 
                            FItemID as ktypeid,
                            FNumber as kusercode,
                            FName as kfullname,
                            (select count(1) from t_Item where FItemClassID={0} and FParentID = a.FItemID) as Soncount,
                            FParentID as parid,
                            FItemID as Krec
                        from t_Item a where FItemID=@ktypeid and Fdeleted=0", KtypeItemClassID);
            #endregion
            return db.GetEntity<KtypeInfo>(sql);
        }

        /// <summary>
        /// Works like the employee list: "00000" becomes "0", and a non-zero parid is the parent's
        /// item id.
        /// </summary>
        public override List<KtypeInfo> GetKtypeInfoListByParID(IDataBase db, string parid)
        {
            parid = parid == "00000" ? "0" : parid;
            db.AddInParam("parid", parid);
            string sql = "";
            #region
            if (parid != "0")
            {
                sql = @"select FNumber as kusercode,FName as kfullname,FItemID as Krec,Convert(varchar,FParentID) as parid,
                    (select count(0) from t_Stock where FParentID = a.FItemID) as Soncount
                    from t_Stock a  where FDeleted=0 and FParentID=@parid";
            }
            else
            {
                sql = @"select FNumber as kusercode,FName as kfullname,FItemID as Krec,Convert(varchar,FParentID) as parid,
                    (select count(0) from t_Stock where FParentID=a.FItemID) as Soncount  
                    from t_Stock a  where FDeleted=0 and FParentID=0";
            }
            #endregion
            return db.GetEntityList<KtypeInfo>(sql);
        }
        #endregion

        #region 发货地点资料
        /// <summary>
        /// There is no lookup here. The method returns null.
        /// </summary>
        public override StypeInfo GetStypeInfoBySrec(IDataBase db, string srec)
        {
            return null;
        }

        /// <summary>
        /// Returns null.
        /// </summary>
        public override StypeInfo GetStypeInfoBySTypeID(IDataBase db, string parid)
        {
            return null;
        }

        /// <summary>
        /// Returns null, not an empty list.
        /// </summary>
        public override List<StypeInfo> GetStypeInfoListByParID(IDataBase db, string parid)
        {
            return null;
        }
        #endregion

        /// <summary>
        /// 构建进销存 ERPtype
        /// </summary>
        /// <param name="db"></param>
        /// <param name="cfg"></param>
        /// <returns></returns>
        public override RaldalinConfigErp GetErpType(IDataBase db, RaldalinConfig cfg)
        {
            // Resolves the configured customer, warehouse and employee by item id. Each must exist
            // and have a Soncount of 0. If any check fails, the method returns null and no partial
            // result. For example, a Krec that points to a warehouse folder with two children
            // stops it at the second check.
            RaldalinConfigErp erp = new RaldalinConfigErp();

            BtypeInfo brec = GetBtypeInfoByBrec(db, cfg.Brec);
            if (brec == null || brec.Soncount != 0)
            {
                return null;
            }
            // The stored type id is the item id, as text, not the number.
            erp.BTypeId = brec.Brec.ToString();

            KtypeInfo krec = GetKtypeInfoByKrec(db, cfg.Krec);
            if (krec == null || krec.Soncount != 0)
            {
                return null;
            }
            erp.KTypeId = krec.Krec.ToString();

            EtypeInfo erec = GetEmployeeInfoByErec(db, cfg.Erec);
            if (erec == null || erec.Soncount != 0)
            {
                return null;
            }
            erp.ETypeId = erec.Erec.ToString();

            // The delivery-fee product is needed only when an extension config exists and names
            // one.
            if (cfg.extCfg != null && !string.IsNullOrEmpty(cfg.extCfg.dlyFeePrec))
            {
                // If the delivery-fee product is not found, GetPtypeInfoByPrec returns nothing and
                // so does this method.
                var ptype = GetPtypeInfoByPrec(db, cfg.extCfg.dlyFeePrec);
                if (ptype == null)
                    return null;
                erp.DlyFeePTypeId = ptype.Prec.ToString();
            }
            else
            {
                // Without a configured fee product, the id is an empty string rather than null.
                erp.DlyFeePTypeId = "";
            }

            // The department comes from the resolved employee row.
            erp.DTypeId = erec.DtypeID;
            // STypeId is set to a constant that does not depend on cfg.
            erp.STypeId = "00001";
            return erp;
        }

        public override List<RaldalinStorageRelations> GetStorageRelationsByEcshopKID(IDataBase db, RaldalinConfig cfg, List<string> kids)
        {
            // Each warehouse id gets its own parameter. For example, ["A","B"] becomes @ecshopKid0
            // and @ecshopKid1, so the values are never put into the SQL text.
            List<string> idParams = new List<string>();
            if (kids != null)
            {
                for (int i = 0; i < kids.Count; i++)
                {
                    string paramName = "ecshopKid" + i;
                    db.AddInParam(paramName, kids[i]);
                    idParams.Add("@" + paramName);
                }
            }
            // For a null or empty list, the text becomes "in(null)". In SQL that matches no row,
            // so the result is empty.
            string ids = idParams.Count > 0 ? string.Join(",", idParams) : "null";
            // The WHERE repeats the join condition, so a link whose warehouse is missing from
            // t_Stock is dropped. shopID is formatted into the text inside quotes.
            string sql = string.Format(@"select 
                    a.ErpStorageID,
                    a.EcShopStorageID,
                    a.ErpStorageName,
                    a.ErpStorageNo,
                    a.EcShopStorageName,
                    a.EcShopStorageNo,
                    k.FItemID as ERPType
                from {0}RaldalinStorageRelations a
                left join t_Stock k on a.ErpStorageID=k.FItemID and shopID='{1}'
                where a.ErpStorageID=k.FItemID and
                EcShopStorageID in({2}) and shopID='{3}'", "raldalin_sys_data..", cfg.shopID, ids, cfg.shopID);
            return db.GetEntityList<RaldalinStorageRelations>(sql);
        }
    }
}
