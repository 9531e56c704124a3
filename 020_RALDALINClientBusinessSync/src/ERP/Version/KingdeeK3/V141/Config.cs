/*
 * Reads a hierarchical item table in an ERP database and the shop relation tables next to it, and
 * turns the results into the sync layer's models. Each hierarchy is told apart by an FItemClassID
 * constant. For every hierarchy there are single-record lookups by item ID or by number, and child
 * lists by parent, where "00000" or blank means the root (FParentID = 0). The customer methods
 * compare ERP items with the stored relation and fail rows for one shop, giving paged lists of
 * linked, unlinked, changed, deleted, duplicate and failed records. Most methods first register
 * named parameters or paging and filter settings on the passed IDataBase, then run the query. Each
 * call therefore depends on state that was set up on db just before it.
 */
using RALDALIN.Client.Business.Sync.ERP.Interface;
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

namespace RALDALIN.Client.Business.Sync.ERP.Version.KingdeeK3.V141
{
    public class Config : IConfig
    {
        /// <summary>
        /// FItemClassID values placed into the SQL text as numeric literals. Each one limits t_Item
        /// rows, and their child and parent subqueries, to a single hierarchy.
        /// </summary>
        public const byte BtypeItemClassID = 1;
        public const byte DtypeItemClassID = 2;
        public const byte EtypeItemClassID = 3;
        public const byte PtypeItemClassID = 4;
        public const byte KtypeItemClassID = 5;
        public const byte StypeItemClassID = 10;

        #region  账套选择

        /// <summary>
        /// Lists the accounts on a server. It connects to master because the account catalog is
        /// read through the three-part name KDAcctDB.dbo, not through a per-account database.
        /// </summary>
        public override List<ZTModel> GetAccounting(string dbServer, string dbUser, string dbPsw)
        {
            var conn = DataBaseHelper.GetConnStr(dbServer, dbUser, dbPsw, "master", 30);
            IDataBase db = DataBaseHelper.GetDataBase(conn);
            var sql = @"Select a.FAcctID,a.FAcctName,a.FDBName,d.FDBMSName,d.FVersion as FDBVersion 
                    From KDAcctDB.dbo.T_AD_KDACCOUNT_GL a,KDAcctDB.dbo.t_ad_dbtype d 
                      Where a.FDBType = d.FTypeID Order by FAcctNumber";

            // The query returns five columns, but only FDBName and FAcctName are mapped below.
            // Rows keep the FAcctNumber order from the SQL, and an empty result gives an empty
            // list, not null.
            var dt = db.GetDataTable(sql);

            List<ZTModel> z = new List<ZTModel>();
            for (int i = 0; i < dt.Rows.Count; i++)
            {
                ZTModel zm = new ZTModel();
                zm.ZT = dt.Rows[i]["FDBName"].ToString();
                zm.ZTName = dt.Rows[i]["FAcctName"].ToString();
                z.Add(zm);
            }
            return z;
        }

        #endregion

        #region  供应商相关数据

        /// <summary>
        /// Finds one non-deleted t_Item row by its item ID, with no item class filter. BtypeID and
        /// BUserCode both hold FNumber, and ParID is the parent's FNumber rather than its ID.
        /// Soncount counts the class-1 children, so 0 marks a leaf. GetErpType relies on that.
        /// </summary>
        public override BtypeInfo GetBtypeInfoByBrec(IDataBase db, string brec)
        {
            //vw_BD_Supplier
            db.AddInParam("brec", brec);
            // The brec parameter registered above has to be on db before GetEntity runs, because
            // the SQL refers to it only as @brec.
            var sql = $@"select 
                            FNumber as BtypeID,
                            FNumber as BUserCode,
                            FName as BFullName,
                            (select count(1) from t_Item where FItemClassID={BtypeItemClassID} and FParentID = a.FItemID) as Soncount,
                            (select FNumber from t_Item where FItemClassID={BtypeItemClassID} and FItemID = a.FParentID) as ParID,
                            FItemID as Brec
                        from t_Item a where FItemID=@brec and Fdeleted=0";
            return db.GetEntity<BtypeInfo>(sql);
        }

        /// <summary>
        /// Same projection as GetBtypeInfoByBrec, but matched by FNumber within class 1 and not by
        /// item ID.
        /// </summary>
        public override BtypeInfo GetBtypeInfoByBTypeID(IDataBase db, string btypeid)
        {
            db.AddInParam("btypeid", btypeid);
            var sql = $@"select 
                            FNumber as BtypeID,
                            FNumber as BUserCode,
                            FName as BFullName,
                            (select count(1) from t_Item where FItemClassID={BtypeItemClassID} and FParentID = a.FItemID) as Soncount,
                            (select FNumber from t_Item where FItemClassID={BtypeItemClassID} and FItemID = a.FParentID) as ParID,
                            FItemID as Brec
                        from t_Item a where FItemClassID={BtypeItemClassID} and FNumber=@btypeid and Fdeleted=0";
            return db.GetEntity<BtypeInfo>(sql);
        }

        public override List<BtypeInfo> GetBtypeInfoListByParID(IDataBase db, string parid)
        {
            return GetBtypeInfoListByParID(db, parid, false);
        }

        /// <summary>
        /// parid is a parent number (FNumber), not an item ID. Blank, whitespace or "00000" lists
        /// root-level items. For example, parid "01" lists every non-deleted class-1 item whose
        /// FParentID equals the FItemID of the first class-1 item numbered "01".
        /// </summary>
        public override List<BtypeInfo> GetBtypeInfoListByParID(IDataBase db, string parid, bool onlyType)
        {
            //虚拟父类：00000
            parid = parid == "00000" ? "" : parid;
            string sql = "";
            // Only this branch needs the parid parameter. The root branch compares FParentID with
            // the literal 0.
            if (!string.IsNullOrWhiteSpace(parid))
            {
                db.AddInParam("parid", parid);
                sql = $@"select 
                            FNumber as BtypeID,
                            FNumber as BUserCode,
                            FName as BFullName,
                            (select count(1) from t_Item where FItemClassID={BtypeItemClassID} and FParentID = a.FItemID) as Soncount,
                            (select FNumber from t_Item where FItemClassID={BtypeItemClassID} and FItemID = a.FParentID) as ParID,
                            FItemID as Brec
                        from t_Item a where FItemClassID={BtypeItemClassID} and Fdeleted=0 
                        and FParentID=(select top 1 FItemID from t_Item where FItemClassID={BtypeItemClassID} and FNumber=@parid)";
            }
            else
            {
                //为空表示根目录，父类ID必须为0
                sql = $@"select 
                            FNumber as BtypeID,
                            FNumber as BUserCode,
                            FName as BFullName,
                            (select count(1) from t_Item where FItemClassID={BtypeItemClassID} and FParentID = a.FItemID) as Soncount,
                            (select FNumber from t_Item where FItemClassID={BtypeItemClassID} and FItemID = a.FParentID) as ParID,
                            FItemID as Brec
                        from t_Item a where FItemClassID={BtypeItemClassID} and Fdeleted=0 and FParentID=0 ";
            }
            // FDetail=0 keeps only non-detail (category) rows. It is added after the whole WHERE
            // clause, so it applies to both branches.
            if (onlyType)
                sql += " and FDetail=0 ";
            return db.GetEntityList<BtypeInfo>(sql);
        }

        #endregion

        #region 客户相关数据

        /// <summary>
        /// Pages this shop's relation rows whose linked item still exists in t_Item. The shop
        /// condition sits inside the LEFT JOIN, so relation rows of other shops get a null
        /// b.FItemID and are removed by the filter below. No class, deleted or detail check is made
        /// on the item.
        /// </summary>
        public override List<RaldalinCustomerRelations> GetCustomerCan(IDataBase db, string ErpCustomerNo, string ErpCustomerName, int shopID, int pageCurrent, int pageSize, out int rowCount)
        {
            db.PageSize = pageSize;
            // The paging builder on db takes the FROM source and a key column. Its settings
            // (PageSize, filters, column list, text-box conditions) must all be set before
            // GetResultToTable builds and runs the paged query.
            db.AddSelect("raldalin_sys_data..RaldalinCustomerRelations qc LEFT JOIN t_Item b on b.FItemID=qc.ErpBtypeID and qc.shopID=" + shopID.ToString(), "qc.ErpBtypeID");
            db.AddFilter("b.FItemID is not null");
            db.ColumnNames = "b.FItemID as ErpBtypeID,b.FNumber as ErpBtypeNo,b.FName as ErpBtypeName ";

            if (!string.IsNullOrEmpty(ErpCustomerNo))
                db.AddWhereByTextBox("b.FNumber", ErpCustomerNo);
            if (!string.IsNullOrEmpty(ErpCustomerName))
                db.AddWhereByTextBox("b.FName", ErpCustomerName);
            DataTable dt = db.GetResultToTable(pageCurrent, out rowCount, out int pageCount);
            return dt.ToEntitiyList<RaldalinCustomerRelations>();
        }

        /// <summary>
        /// Builds a UNION ALL of up to five reason queries for one shop and pages it. ReasonType is
        /// a comma list of reason codes 1 to 5 and must be non-null, since Split is called on it.
        /// An empty string, or a list containing "0", selects all five. For example, "1,3" unions
        /// only new and deleted rows. A list with no known code, such as "9", builds no SQL and
        /// returns null with rowCount 0.
        /// </summary>
        public override List<RaldalinCustomerRelations> GetCustomerCanNot(IDataBase db, string ErpCustomerNo, string ErpCustomerName, string ReasonType, int shopID, int pageCurrent, int pageSize, out int rowCount)
        {
            string[] reasons = ReasonType.Split(',');
            var reasonAll = reasons.Length == 0 || reasons.Contains("0") || reasons.Contains("");
            StringBuilder sqlSelect = new StringBuilder();

            // Reason 1: leaf, non-deleted class-1 items with neither a relation row nor a fail row
            // for this shop. Items whose FNumber also belongs to another class-1 row are left out
            // here and reported under reason 4.
            if (reasonAll || reasons.Contains("1"))
            {
                sqlSelect.Append($@" select b.FItemID as ErpBtypeID,b.FNumber as ErpBtypeNo,b.FName as ErpBtypeName,
                t.FMobilePhone as ErpBtypeTel,0 as YsTotal,0 as YfTotal,1 as Reason,0 as EcShopStoreID,'新增' as message
                from t_Item b 
                left join t_Organization t on t.FItemID=b.FItemID
                LEFT JOIN raldalin_sys_data..RaldalinCustomerRelations qc on qc.ErpBtypeID=b.FItemID and qc.shopID={shopID}
                left join raldalin_sys_data..RaldalinCustomerFail qpf on qpf.ErpBtypeID=b.FItemID and qpf.shopID={shopID}
                where FItemClassID={BtypeItemClassID} and b.FDeleted=0 and b.FDetail=1 and qc.ErpBtypeID is NULL  and qpf.ErpBtypeID is null
                and Not EXISTS(select 1 from t_Item where FItemClassID={BtypeItemClassID} and b.FDeleted=0 and b.FDetail=1 and FNumber=b.FNumber and b.FItemID!=FItemID )");
            }
            // Reason 2: linked items with no fail row whose current name or number differs from
            // the copy stored in the relation row. EcShopStoreID comes from that relation, and
            // items with duplicate numbers are again excluded.
            if (reasonAll || reasons.Contains("2"))
            {
                // The separator goes in only after a previous branch, so the text never begins
                // with UNION ALL, whichever subset of reasons is chosen.
                if (sqlSelect.Length > 0) sqlSelect.AppendLine(" union ALL ");
                sqlSelect.Append($@" 
                --修改 
                 select b.FItemID as ErpBtypeID,b.FNumber as ErpBtypeNo,b.FName as ErpBtypeName,
                 t.FMobilePhone as ErpBtypeTel,0 as YsTotal,0 as YfTotal,2 as Reason,qc.EcShopStoreID,'修改' as message
                 from t_Item b 
                left join t_Organization t on t.FItemID=b.FItemID
                LEFT JOIN raldalin_sys_data..RaldalinCustomerRelations qc on qc.ErpBtypeID=b.FItemID and qc.shopID={shopID}
                 left join raldalin_sys_data..RaldalinCustomerFail qpf on qpf.ErpBtypeID=b.FItemID and qpf.shopID={shopID}
                 where FItemClassID={BtypeItemClassID} and b.FDeleted=0 and b.FDetail=1 and qc.ErpBtypeID is not NULL and qpf.ErpBtypeID is null
                 and (b.FName!= qc.ErpBtypeName Or b.FNumber!=qc.ErpBtypeNo )
                 and Not EXISTS(select 1 from t_Item where FItemClassID={BtypeItemClassID} and b.FDeleted=0 and b.FDetail=1 and FNumber=b.FNumber and b.FItemID!=FItemID )");
            }
            // Reason 3: relation rows of this shop whose item is missing or flagged deleted.
            // FDeleted=0 is in the join condition, so a deleted item leaves b null. ID, number and
            // name come from the stored relation, because the item row may be gone.
            if (reasonAll || reasons.Contains("3"))
            {
                if (sqlSelect.Length > 0) sqlSelect.AppendLine(" union ALL ");
                sqlSelect.Append($@" 
                --删除
                select qc.ErpBtypeID,qc.ErpBtypeNo,qc.ErpBtypeName,'' as ErpBtypeTel,0 as YsTotal ,0 as YfTotal,3 as Reason,qc.EcShopStoreID,'删除' as message
                from raldalin_sys_data..RaldalinCustomerRelations qc 
                LEFT JOIN t_Item b on qc.ErpBtypeID = b.FItemID  and  b.FDeleted=0  and qc.shopID ={shopID} 
                left join raldalin_sys_data..RaldalinCustomerFail qpf on qpf.ErpBtypeID=qc.ErpBtypeID and qpf.shopID={shopID} 
                where b.FItemID is NULL and qpf.ErpBtypeID is  null and qc.shopID ={shopID}");
            }
            // Reason 4: one row per FNumber shared by more than one leaf, non-deleted class-1
            // item, after dropping items already in the fail list. ID and name come from the first
            // class-1 item with that number, found by an unordered TOP 1.
            if (reasonAll || reasons.Contains("4"))
            {
                if (sqlSelect.Length > 0) sqlSelect.AppendLine(" union ALL ");
                sqlSelect.Append($@" 
               --编号重复
                select(select top 1 b1.FItemID from t_Item b1 where b1.FNumber = b.FNumber and b1.FItemClassID={BtypeItemClassID} ) as ErpBtypeID,
                b.FNumber as ErpBtypeNo,
                (select top 1 b1.FName from t_Item b1 where b1.FNumber = b.FNumber and b1.FItemClassID={BtypeItemClassID} ) as ErpBtypeName,'' as ErpBtypeTel,0 as YsTotal ,0 as YfTotal,
                4 as Reason,0 as EcShopStoreID,'编号重复' as message
                 from t_Item b
                where FItemClassID={BtypeItemClassID} and b.FDeleted=0 and b.FDetail=1 
                and not exists (select 1 from raldalin_sys_data..RaldalinCustomerFail qpf where qpf.ErpBtypeID=b.FItemID and qpf.shopID={shopID}) 
                GROUP BY b.FNumber HAVING count(1) > 1
                ");
            }
            // Reason 5: every fail row of the shop with its stored message. Number and name are
            // read live from t_Item and are null if the item no longer exists.
            if (reasonAll || reasons.Contains("5"))
            {
                if (sqlSelect.Length > 0) sqlSelect.AppendLine(" union ALL ");
                sqlSelect.Append($@"
                 ---失败列表
                 select qpf.ErpBtypeID,b.FNumber as ErpBtypeNo,b.FName as ErpBtypeName,'' as ErpBtypeTel,0 as YsTotal ,0 as YfTotal,5 as Reason,0 as EcShopStoreID,qpf.message
                 from raldalin_sys_data..RaldalinCustomerFail qpf
                 left join t_Item b on qpf.ErpBtypeID=b.FItemID 
                 where qpf.shopID={shopID}");
            }
            if (string.IsNullOrEmpty(sqlSelect.ToString()))
            {
                rowCount = 0;
                return null;
            }
            db.PageSize = pageSize;
            // The union is wrapped as derived table y, so the number and name filters and the sort
            // work on the unified columns. Sorting by Reason ascending lists new rows first, then
            // changed, deleted, duplicate and failed.
            db.AddSelect($"({sqlSelect.ToString()}) y", "y.ErpBtypeID");
            if (!string.IsNullOrEmpty(ErpCustomerNo))
                db.AddWhereByTextBox("y.ErpBtypeNo", ErpCustomerNo);
            if (!string.IsNullOrEmpty(ErpCustomerName))
                db.AddWhereByTextBox("y.ErpBtypeName", ErpCustomerName);
            db.SortColumnNames = "y.Reason asc";
            DataTable dt = db.GetResultToTable(pageCurrent, out rowCount, out int pageCount);
            return dt.ToEntitiyList<RaldalinCustomerRelations>();
        }

        #endregion

        #region 人员相关数据

        /// <summary>
        /// Loads a non-deleted row by item ID with no class filter. Unlike the Btype lookups,
        /// etypeid here is FItemID, and parid is the parent's FItemID as text, not its number.
        /// </summary>
        public override EtypeInfo GetEmployeeInfoByErec(IDataBase db, string erec)
        {
            //vw_BD_Operator
            db.AddInParam("erec", erec);
            var sql = $@"select 
                                FItemID as etypeid,
                                FNumber eusercode,
                                FName as efullname,
                                (select count(1) from t_Item where FItemClassID={EtypeItemClassID} and FParentID = a.FItemID) as Soncount,
                                Convert(varchar,FParentID) as parid,
                                FItemID as Erec 
                            from t_Item a where FItemID=@erec and FDeleted=0";
            return db.GetEntity<EtypeInfo>(sql);
        }

        /// <summary>
        /// Runs the same query as GetEmployeeInfoByErec. etypeid is matched against FItemID, not
        /// FNumber, so both methods accept the same key.
        /// </summary>
        public override EtypeInfo GetEmployeeInfoByETypeID(IDataBase db, string etypeid)
        {
            db.AddInParam("etypeid", etypeid);
            var sql = $@"select 
                                FItemID as etypeid,
                                FNumber eusercode,
                                FName as efullname,
                                (select count(1) from t_Item where FItemClassID={EtypeItemClassID} and FParentID = a.FItemID) as Soncount,
                                Convert(varchar,FParentID) as parid,
                                FItemID as Erec 
                            from t_Item a where FItemID=@etypeid and FDeleted=0";
            return db.GetEntity<EtypeInfo>(sql);
        }

        /// <summary>
        /// The non-root branch matches a parent in two ways: by a class-3 item numbered parid, or
        /// by FParentID read as text. So both a parent number and the parid text produced by the
        /// lookups above work. For example, "12" matches children of the item numbered "12" and
        /// children whose FParentID is 12. No FDetail filter is offered.
        /// </summary>
        public override List<EtypeInfo> GetEmployeeInfoListByParID(IDataBase db, string parid)
        {
            parid = parid == "00000" ? "" : parid;
            string sql = "";
            if (!string.IsNullOrWhiteSpace(parid))
            {
                db.AddInParam("parid", parid);
                sql = $@"select 
                            FItemID as etypeid,
                            FNumber as eusercode,
                            FName as efullname,
                            FItemID as Erec,
                            Convert(varchar,FParentID) as parid,
                            (select count(1) from t_Item where FItemClassID={EtypeItemClassID} and FParentID = a.FItemID) as Soncount
                    from t_Item a  where FItemClassID={EtypeItemClassID} and FDeleted=0 
                    and ( 
                           FParentID=(select top 1 FItemID from t_Item where FItemClassID={EtypeItemClassID} and FNumber=@parid)
                           or Convert(varchar,FParentID)=@parid
                        )";
            }
            else
            {
                sql = $@"select 
                            FItemID as etypeid,
                            FNumber as eusercode,
                            FName as efullname,
                            FItemID as Erec,
                            Convert(varchar,FParentID) as parid,
                            (select count(1) from t_Item where FItemClassID={EtypeItemClassID} and FParentID=a.FItemID) as Soncount  
                    from t_Item a where FItemClassID={EtypeItemClassID} and FDeleted=0 and FParentID=0";

            }
            return db.GetEntityList<EtypeInfo>(sql);
        }

        #endregion

        #region 根据电商返回信息获取ERP人员信息

        /// <summary>
        /// Maps a shop's customer user ID to the linked class-1 item through the relation table. If
        /// several relation rows match, TOP(1) without ORDER BY picks one of them. The item's
        /// FDeleted flag is not checked, and no match gives whatever ToEntity returns for an empty
        /// table.
        /// </summary>
        public override BtypeInfo GetErpBtypeByEcShopUserId(IDataBase db, int shopID, string userId)
        {
            var sql = $@"  
                    select 
                        b.FNumber as btypeid,
                        b.FNumber as busercode,
                        b.FName as bfullname,
                        (select count(0) from t_Item where FItemClassID={BtypeItemClassID} and FParentID=b.FItemID) as Soncount,
                        (select FNumber from t_Item where FItemClassID={BtypeItemClassID} and FItemID=b.FParentID) as parid,
                        b.FItemID as Brec
                    from t_Item b
                    where b.FItemClassID={BtypeItemClassID} and b.FItemID in (
                                select top(1) ErpBtypeID from raldalin_sys_data..RaldalinCustomerRelations where EcShopStoreID=@userid  and shopID=@shopID
                                ) ";
            // The parameters are registered after the SQL string is built but before execution.
            // Only their presence on db at GetDataTable time matters.
            db.AddInParam("userid", userId);
            db.AddInParam("shopID", shopID);
            var dt = db.GetDataTable(sql);
            return dt.ToEntity<BtypeInfo>();
        }

        /// <summary>
        /// Removes this shop's relation rows whose ErpBtypeID has no row at all in t_Item. Items
        /// that exist but are flagged deleted keep their relations. shopId is an int, so
        /// concatenating it only ever adds digits.
        /// </summary>
        public override void GetErpDeleteRaldalinCustomerRelations(IDataBase db, int shopId)
        {
            //客户删除
            var sql = @"delete raldalin_sys_data..RaldalinCustomerRelations where ID in 
                                         (select qc.ID from raldalin_sys_data..RaldalinCustomerRelations qc left join t_Item b on b.FItemID=qc.ErpBtypeID
                                          where b.FItemID is null) and shopId=" + shopId.ToString();
            db.ExecSQL(sql);
        }

        /// <summary>
        /// Maps a shop salesman ID to a class-3 item through the salesman relation table. Unlike
        /// GetEmployeeInfoByErec, etypeid and parid here are FNumber values, and Erec carries the
        /// item ID.
        /// </summary>
        public override EtypeInfo GetErpEtypeByEcShopSalesManId(IDataBase db, int shopID, string SalesManId)
        {
            var sql = $@"
                select 
                    FNumber as etypeid,
                    FNumber as eusercode,
                    FName as efullname,
                    (select count(0) from t_Item where FItemClassID={EtypeItemClassID} and FParentID=e.FItemID ) as Soncount,
                    (select FNumber from t_Item where FItemClassID={EtypeItemClassID} and FItemID=e.FParentID ) as parid,
                    FItemID as Erec
                from t_Item e
                where e.FItemClassID={EtypeItemClassID} and FItemID in (select top(1) ErpEtypeID from raldalin_sys_data..RaldalinEmployeeSalesManRelations where EcShopSalesManID =@SalesManId and shopID=@shopID ); ";

            db.AddInParam("SalesManId", SalesManId);
            db.AddInParam("shopID", shopID);
            return db.GetEntity<EtypeInfo>(sql);
        }

        /// <summary>
        /// Returns this shop's storage relations for the given shop storage IDs, keeping only those
        /// whose ERP storage still has a t_Stock row. The WHERE repeats the join condition, which
        /// turns the LEFT JOIN into an inner match.
        /// </summary>
        public override List<RaldalinStorageRelations> GetStorageRelationsByEcshopKID(IDataBase db, RaldalinConfig cfg, List<string> kids)
        {
            var kidParams = new List<string>();
            var kidList = kids ?? new List<string>();
            // Each ID gets its own parameter. For example, ["A","B"] registers @kid0 and @kid1 and
            // produces "in(@kid0,@kid1)".
            for (int i = 0; i < kidList.Count; i++)
            {
                db.AddInParam("kid" + i, kidList[i]);
                kidParams.Add("@kid" + i);
            }
            // A null or empty list yields in('') instead of the invalid empty list in().
            string strKids = kidParams.Count > 0 ? string.Join(",", kidParams) : "''";
            // cfg.shopID is written into the SQL as a quoted literal in both the join and the
            // WHERE. It is not passed as a parameter.
            string sql = $@"select 
                    a.ErpStorageID,
                    a.EcShopStorageID,
                    a.ErpStorageName,
                    a.ErpStorageNo,
                    a.EcShopStorageName,
                    a.EcShopStorageNo,
                    k.FItemID as ERPType
                from raldalin_sys_data..RaldalinStorageRelations a
                left join t_Stock k on a.ErpStorageID=k.FItemID and shopID='{cfg.shopID}'
                where a.ErpStorageID=k.FItemID and
                EcShopStorageID in({strKids}) and shopID='{cfg.shopID}'";
            return db.GetEntityList<RaldalinStorageRelations>(sql);
        }

        /// <summary>
        /// Checks the configured default items and returns their item IDs. The configured Brec,
        /// Krec and Erec must each exist and be leaves (Soncount 0). If any check fails, the whole
        /// result is null rather than partly filled.
        /// </summary>
        public override RaldalinConfigErp GetErpType(IDataBase db, RaldalinConfig cfg)
        {
            var res = new RaldalinConfigErp();

            // The lookups run in order on the same db. Each one registers its own named parameter
            // (brec, krec, erec, prec) before its query.
            var btype = GetBtypeInfoByBrec(db, cfg.Brec);
            if (btype == null || btype.Soncount != 0)
                return null;
            res.BTypeId = btype.Brec.ToString();

            var ktype = GetKtypeInfoByKrec(db, cfg.Krec);
            if (ktype == null || ktype.Soncount != 0)
                return null;
            res.KTypeId = ktype.Krec.ToString();

            var etype = GetEmployeeInfoByErec(db, cfg.Erec);
            if (etype == null || etype.Soncount != 0)
                return null;
            res.ETypeId = etype.Erec.ToString();

            //如果ExtCfg为空则说明该商店不会去拉运费这个类别
            if (cfg.extCfg != null && !string.IsNullOrEmpty(cfg.extCfg.dlyFeePrec))
            {
                // The delivery-fee item only needs to exist; unlike the others, it is not checked
                // for being a leaf. When no delivery-fee item is configured, the ID is set to an
                // empty string rather than left null.
                var ptype = GetPtypeInfoByPrec(db, cfg.extCfg.dlyFeePrec);
                if (ptype == null)
                    return null;
                res.DlyFeePTypeId = ptype.Prec.ToString();
            }
            else
                res.DlyFeePTypeId = "";

            res.DTypeId = "";//部门无法查询
            // STypeId is fixed to "00001" and is never looked up. The Stype lookups in this class
            // return null.
            res.STypeId = "00001";
            return res;
        }

        /// <summary>
        /// Loads a row by item ID with no class filter. parid is the raw numeric FParentID, not a
        /// parent number.
        /// </summary>
        public override KtypeInfo GetKtypeInfoByKrec(IDataBase db, string krec)
        {
            //vw_BD_Stock
            db.AddInParam("krec", krec);
            var sql = $@"select 
                            FItemID as ktypeid,
                            FNumber as kusercode,
                            FName as kfullname,
                            (select count(1) from t_Item where FItemClassID={KtypeItemClassID} and FParentID = a.FItemID) as Soncount,
                            FParentID as parid,
                            FItemID as Krec
                        from t_Item a where FItemID=@krec and Fdeleted=0";
            return db.GetEntity<KtypeInfo>(sql);
        }

        /// <summary>
        /// Same query as GetKtypeInfoByKrec: ktypeid is matched against FItemID.
        /// </summary>
        public override KtypeInfo GetKtypeInfoByKTypeID(IDataBase db, string ktypeid)
        {
            db.AddInParam("ktypeid", ktypeid);
            var sql = $@"select 
                            FItemID as ktypeid,
                            FNumber as kusercode,
                            FName as kfullname,
                            (select count(1) from t_Item where FItemClassID={KtypeItemClassID} and FParentID = a.FItemID) as Soncount,
                            FParentID as parid,
                            FItemID as Krec
                        from t_Item a where FItemID=@ktypeid and Fdeleted=0";
            return db.GetEntity<KtypeInfo>(sql);
        }

        /// <summary>
        /// Unlike the Btype and Ptype lists, parid here is compared with FItemID, so it must be a
        /// parent item ID, such as the parid returned by the Ktype lookups. "00000" or blank lists
        /// the roots.
        /// </summary>
        public override List<KtypeInfo> GetKtypeInfoListByParID(IDataBase db, string parid)
        {
            parid = parid == "00000" ? "" : parid;
            string sql = "";
            if (!string.IsNullOrWhiteSpace(parid))
            {
                db.AddInParam("parid", parid);
                sql = $@"select 
                            FItemID as ktypeid,
                            FNumber as kusercode,
                            FName as kfullname,
                            (select count(1) from t_Item where FItemClassID={KtypeItemClassID} and FParentID = a.FItemID) as Soncount,
                            FParentID as parid,
                            FItemID as Krec
                        from t_Item a where FItemClassID={KtypeItemClassID} and Fdeleted=0 
                        and FParentID=(select top 1 FItemID from t_Item where FItemClassID={KtypeItemClassID} and FItemID=@parid)";
            }
            else
            {
                sql = $@"select 
                            FItemID as ktypeid,
                            FNumber as kusercode,
                            FName as kfullname,
                            (select count(1) from t_Item where FItemClassID={KtypeItemClassID} and FParentID = a.FItemID) as Soncount,
                            FParentID as parid,
                            FItemID as Krec
                        from t_Item a where FItemClassID={KtypeItemClassID} and Fdeleted=0 and FParentID=0";

            }
            return db.GetEntityList<KtypeInfo>(sql);
        }

        /// <summary>
        /// Looks up a class-4 item by item ID without an FDeleted filter, so deleted items still
        /// resolve. GetErpType uses this for the delivery-fee item.
        /// </summary>
        public override PtypeInfo GetPtypeInfoByPrec(IDataBase db, string prec)
        {
            db.AddInParam("prec", prec);
            var sql = $@"select 
                            FNumber as PtypeID,
                            FNumber as PUserCode,
                            FName as PFullName,
                            (select count(0) from t_Item where FItemClassID={PtypeItemClassID} and FParentID = a.FItemID) as Soncount,
                            (select FNumber from t_Item where FItemClassID={PtypeItemClassID} and FItemID = a.FParentID) as ParID,
                            FItemID as Prec 
                        from t_Item a
                        where FItemClassID={PtypeItemClassID} and FItemID=@prec";
            return db.GetEntity<PtypeInfo>(sql);
        }

        /// <summary>
        /// Same projection as GetPtypeInfoByPrec, matched by FNumber within class 4, again without
        /// an FDeleted filter.
        /// </summary>
        public override PtypeInfo GetPtypeInfoByPTypeID(IDataBase db, string ptypeid)
        {
            db.AddInParam("ptypeid", ptypeid);
            var sql = $@"select 
                            FNumber as PtypeID,
                            FNumber as PUserCode,
                            FName as PFullName,
                            (select count(0) from t_Item where FItemClassID={PtypeItemClassID} and FParentID = a.FItemID) as Soncount,
                            (select FNumber from t_Item where FItemClassID={PtypeItemClassID} and FItemID = a.FParentID) as ParID,
                            FItemID as Prec 
                        from t_Item a
                        where FItemClassID={PtypeItemClassID} and FNumber=@ptypeid";
            return db.GetEntity<PtypeInfo>(sql);
        }

        public override List<PtypeInfo> GetPtypeInfoListByParID(IDataBase db, string parid)
        {
            return GetPtypeInfoListByParID(db, parid, false);
        }

        /// <summary>
        /// Follows the GetBtypeInfoListByParID pattern for class 4: parid is a parent number,
        /// "00000" or blank means the root, and onlyType keeps only FDetail=0 rows.
        /// </summary>
        public override List<PtypeInfo> GetPtypeInfoListByParID(IDataBase db, string parid, bool onlyType)
        {
            parid = parid == "00000" ? "" : parid;
            string sql = "";
            if (!string.IsNullOrWhiteSpace(parid))
            {
                db.AddInParam("parid", parid);
                sql = $@"select 
                            FNumber as PtypeID,
                            FNumber as PUserCode,
                            FName as PFullName,
                            (select count(0) from t_Item where FItemClassID={PtypeItemClassID} and FParentID = a.FItemID) as Soncount,
                            (select FNumber from t_Item where FItemClassID={PtypeItemClassID} and FItemID = a.FParentID) as ParID,
                            FItemID as Prec 
                        from t_Item a
                        where FItemClassID={PtypeItemClassID} and FDeleted=0 
                        and FParentID=(select top 1 FItemID from t_Item where FItemClassID={PtypeItemClassID} and FNumber=@parid)";
            }
            else
            {
                sql = $@"select 
                            FNumber as PtypeID,
                            FNumber as PUserCode,
                            FName as PFullName,
                            (select count(0) from t_Item where FItemClassID={PtypeItemClassID} and FParentID = a.FItemID) as Soncount,
                            (select FNumber from t_Item where FItemClassID={PtypeItemClassID} and FItemID = a.FParentID) as ParID,
                            FItemID as Prec 
                        from t_Item a
                        where FItemClassID={PtypeItemClassID} and FDeleted=0 and FParentID=0";
            }
            if (onlyType)
                sql += " and FDetail=0";
            return db.GetEntityList<PtypeInfo>(sql);
        }

        /// <summary>
        /// Packs the text filters into the dictionary form used by the QueryPageParam overload.
        /// That overload writes the total row count back into the query object, and it is copied
        /// out here. A ParID filter cannot be given through this overload.
        /// </summary>
        public override List<RaldalinCustomerRelations> GetRaldalinCustomerRelations(IDataBase db, string ErpNo, string ErpName, string RelationsType, int shopID, int pageCurrent, int pageSize, out int rowCount)
        {
            var dicWhere = new Dictionary<string, string>();
            dicWhere.Add("ErpNo", ErpNo);
            dicWhere.Add("ErpName", ErpName);
            dicWhere.Add("RelationsType", RelationsType);
            var query = new QueryPageParam()
            {
                shopId = shopID,
                pageIndex = pageCurrent,
                pageSize = pageSize,
                dicWhere = dicWhere
            };
            var list = GetRaldalinCustomerRelations(db, query);
            rowCount = query.rowCount;
            return list;
        }

        /// <summary>
        /// Lists every leaf, non-deleted class-1 item, whether linked to this shop or not. Relation
        /// columns stay null for unlinked items, which is what RelationsType "2" tests.
        /// </summary>
        public override List<RaldalinCustomerRelations> GetRaldalinCustomerRelations(IDataBase db, QueryPageParam query)
        {
            // This must run before the paged query, because it registers the LIKE and ParID
            // parameters on db that the appended WHERE fragment refers to.
            string sqlWhere = GetProductWhereByDcWhere(db, query.dicWhere);
            string sql = $@"select 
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
                            LEFT JOIN raldalin_sys_data..RaldalinCustomerRelations qc on b.FItemID=qc.ErpBtypeID and qc.shopID={query.shopId}
                            where b.FItemClassID={BtypeItemClassID} and b.FDeleted=0 and b.FDetail=1 {sqlWhere}";

            db.AddSelect($"({sql})y", "y.ErpBtypeID");
            db.PageSize = query.pageSize;
            // Paging and totals come from the builder. rowCount and pageCount are stored back into
            // query, which is how callers read them.
            DataTable dt = db.GetResultToTable(query.pageIndex, out int rowCount, out int pageCount);
            query.rowCount = rowCount;
            query.pageCount = pageCount;
            return dt.ToEntitiyList<RaldalinCustomerRelations>();
        }

        protected string GetProductWhereByDcWhere(IDataBase db, Dictionary<string, string> dicWhere)
        {
            // A null or empty dictionary adds no conditions, which leaves the caller's query
            // unfiltered.
            if (dicWhere == null || !dicWhere.Any())
                return string.Empty;
            string strErpNo = null;
            string strErpName = null;
            string relationsType = null;
            string strParID = null;
            StringBuilder strWhere = new StringBuilder();

            if (dicWhere.TryGetValue("ErpNo", out strErpNo) && !string.IsNullOrWhiteSpace(strErpNo))
            {
                db.AddInParam("ErpNo", $"%{strErpNo}%");
                strWhere.Append(" and b.FNumber like @ErpNo");
            }

            if (dicWhere.TryGetValue("ErpName", out strErpName) && !string.IsNullOrWhiteSpace(strErpName))
            {
                db.AddInParam("ErpName", $"%{strErpName}%");
                strWhere.Append(" and b.FName like @ErpName");
            }

            if (dicWhere.TryGetValue("RelationsType", out relationsType) && !string.IsNullOrWhiteSpace(relationsType))
            {
                // "1" keeps linked items and "2" keeps unlinked ones. Any other value adds
                // nothing, so it acts as "all".
                switch (relationsType)
                {
                    case "1":
                        {
                            strWhere.Append(" and qc.ID is not null");
                        }
                        break;

                    case "2":
                        {
                            strWhere.Append(" and qc.ID is null");
                        }
                        break;
                }
            }

            if (dicWhere.TryGetValue("ParID", out strParID) && !string.IsNullOrWhiteSpace(strParID))
            {
                db.AddInParam("ParID", strParID);
                // ParID is a parent number, resolved to an item ID through the first class-1 row
                // with that FNumber.
                strWhere.Append($" and b.FParentID=(select top 1 FItemID from t_Item where FItemClassID={BtypeItemClassID} and FNumber=@ParID)");
            }
            return strWhere.ToString();
        }
        /// <summary>
        /// Returns at most the first page of 10 leaf, non-deleted class-1 items whose number
        /// exactly equals erpNo, each with this shop's relation columns if present. With unique
        /// numbers this is at most one row.
        /// </summary>
        public override List<RaldalinCustomerRelations> GetRaldalinCustomerRelations(IDataBase db, string erpNo, int shopId)
        {
            var pageSize = 10;
            var pageCurrent = 1;
            db.PageSize = pageSize;
            db.AddSelect("t_Item b LEFT JOIN raldalin_sys_data..RaldalinCustomerRelations qc on b.FItemID=qc.ErpBtypeID and qc.shopID=" + shopId.ToString(), "b.FItemID");
            db.AddFilter($"FItemClassID={BtypeItemClassID}");
            db.AddFilter("FDeleted=0");
            db.AddFilter("FDetail=1");
            db.ColumnNames = @"qc.ID,qc.EcShopStoreID,qc.EcShopStoreNo,qc.EcShopStoreName,b.FItemID as ErpBtypeID,
            b.FNumber as ErpBtypeNo,b.FName as ErpBtypeName,qc.CreateTime";

            // QueryOperator.Equal asks for an exact match instead of the partial text match used
            // by the other AddWhereByTextBox calls in this class.
            db.AddWhereByTextBox("b.FNumber", erpNo, QueryOperator.Equal);
            DataTable dt = db.GetResultToTable(pageCurrent, out int rowCount, out int pageCount);
            return dt.ToEntitiyList<RaldalinCustomerRelations>();
        }

        #endregion

        /// <summary>
        /// The three Stype methods run no query and always return null, so callers must handle
        /// null.
        /// </summary>
        public override List<StypeInfo> GetStypeInfoListByParID(IDataBase db, string parid)
        {
            return null;
        }

        public override StypeInfo GetStypeInfoBySTypeID(IDataBase db, string stypeid)
        {
            return null;
        }

        public override StypeInfo GetStypeInfoBySrec(IDataBase db, string srec)
        {
            return null;
        }

    }
}
