/*
 * Runs the ERP-side database queries for syncing shop records with ERP rows, using PostgreSQL
 * syntax such as ::int casts and limit. Single-row lookups find a btype, employee, stock, ptype or
 * Department row by its rec key, or through a shop relation table. Relation lists join the ERP
 * rows to the shop's relation table. The "Can" queries list rows already linked to the shop. The
 * "CanNot" queries sort pending rows into reason codes 1–5: not yet linked, changed since linking,
 * gone from the ERP, duplicate code or name, and recorded failures. Every method works only
 * through the IDataBase it is given: it binds parameters with AddInParam, then runs one query, or
 * sets AddSelect and PageSize and reads a page with GetResultToTable.
 */
using RALDALIN.Client.Business.Sync.ERP.Version.HH.V133;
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

namespace RALDALIN.Client.Business.Sync.ERP.Version.HHPG.V150
{
    /// <summary>
    /// Derives from the HH V133 Config and overrides its query methods with SQL for the tables and
    /// columns used here; it declares no fields, so all state lives on the db argument.
    /// </summary>
    public class Config : global::RALDALIN.Client.Business.Sync.ERP.Version.HH.V133.Config
    {
        /// <summary>
        /// Reads one btype row with deleted=0 whose brec equals the given key, converted to int
        /// with 0 as the fallback argument. bsonnum is aliased to Soncount so the entity gets the
        /// same property name the other lookups fill.
        /// </summary>
        public override BtypeInfo GetBtypeInfoByBrec(IDataBase db, string brec)
        {
            db.AddInParam("brec", brec.ToInt32IfNullOrEmpty(0));
            string sql = "select btypeid,busercode,bfullname,bsonnum as Soncount,parid,Brec from btype where brec=@brec and deleted=0 ";
            return db.GetEntity<BtypeInfo>(sql);
        }

        /// <summary>
        /// Same pattern on employee, keyed by erec; the Department column is also returned under
        /// the name DtypeID.
        /// </summary>
        public override EtypeInfo GetEmployeeInfoByErec(IDataBase db, string erec)
        {
            db.AddInParam("erec", erec.ToInt32IfNullOrEmpty(0));
            string sql = "select etypeid,eusercode,efullname,esonnum as Soncount,parid,Erec,Department as DtypeID from employee where erec=@erec and deleted=0";
            return db.GetEntity<EtypeInfo>(sql);
        }

        public override KtypeInfo GetKtypeInfoByKrec(IDataBase db, string krec)
        {
            db.AddInParam("krec", krec.ToInt32IfNullOrEmpty(0));
            string sql = "select ktypeid,kusercode,kfullname,ksonnum as Soncount,parid,Krec from stock where krec=@krec and deleted=0";
            return db.GetEntity<KtypeInfo>(sql);
        }

        public override PtypeInfo GetPtypeInfoByPrec(IDataBase db, string prec)
        {
            db.AddInParam("prec", prec.ToInt32IfNullOrEmpty(0));
            string sql = "select ptypeid,pusercode,pfullname,psonnum as Soncount,parid,prec from ptype where prec=@prec and deleted=0";
            return db.GetEntity<PtypeInfo>(sql);
        }

        /// <summary>
        /// Unlike the other rec lookups, this query has no deleted=0 filter and reads soncount as
        /// is, because Department is queried without the bsonnum-style alias.
        /// </summary>
        public override DtypeInfo GetDtypeInfoByDrec(IDataBase db, string drec)
        {
            db.AddInParam("drec", drec.ToInt32IfNullOrEmpty(0));
            string sql = "select Dtypeid,DUserCode,DFullName,soncount,parid,Drec from Department where Drec=@drec";
            return db.GetEntity<DtypeInfo>(sql);
        }

        /// <summary>
        /// Finds the stock row whose Krec is the ErpStorageID linked to this shop storage id; limit
        /// 1 in the subquery means only one relation row is used even if several match.
        /// </summary>
        public override KtypeInfo GetErpKtypeByEcShopStorageId(IDataBase db, int shopID, string StorageId)
        {
            db.AddInParam("StorageId", StorageId);
            db.AddInParam("shopID", shopID);
            string sql = @"select ktypeid,kusercode,kfullname,ksonnum as Soncount,parid,Krec from stock 
                      where Krec in(select ErpStorageID from  RaldalinStorageRelations where EcShopStorageID =@StorageId and shopID=@shopID limit 1)  ";
            return db.GetEntity<KtypeInfo>(sql);
        }

        /// <summary>
        /// Lists every active leaf btype row (deleted=0, bsonnum=0), whether or not this shop has
        /// linked it, and pages the result.
        /// </summary>
        public override List<RaldalinCustomerRelations> GetRaldalinCustomerRelations(IDataBase db, QueryPageParam query)
        {
            // The base-class filter built from query.dicWhere is spliced in right after bsonnum=0,
            // so it has to be empty or a fragment that continues the where clause.
            string ProductWhere = GetProductWhereByDcWhere(db, query.dicWhere);
            // The shop id sits in the LEFT JOIN condition, not in WHERE, so unlinked btype rows
            // still appear, with null qc columns. isStop is reported as Deleted and Area as
            // Address.
            string sqlText = string.Format(@"select 
                                qc.ID,
                                qc.EcShopStoreID,
                                qc.EcShopStoreNo,
                                qc.EcShopStoreName,
                                qc.IsEcDelete,
                                qc.CreateTime,
                                b.brec as ErpBtypeID,
                                b.busercode as ErpBtypeNo,
                                b.bfullname as ErpBtypeName,
                                b.isStop as Deleted,
                                b.Area as Address
                            from btype b 
                            LEFT JOIN RaldalinCustomerRelations qc on b.brec=qc.ErpBtypeID::int and qc.shopID={0}
                            where deleted=0 and bsonnum=0 {1}", query.shopId, ProductWhere);
            // The query is wrapped as the derived table y, so the column passed to the paging call
            // can be named as y.ErpBtypeID.
            db.AddSelect("(" + sqlText + ")y", "y.ErpBtypeID");
            db.PageSize = query.pageSize;
            int pageCount = 0, rowCount = 0;
            DataTable _dt = db.GetResultToTable(query.pageIndex, out rowCount, out pageCount);
            // Row and page totals are written back onto the query object, which is how the caller
            // gets them; the returned list holds only the requested page.
            query.rowCount = rowCount;
            query.pageCount = pageCount;
            return _dt.ToEntitiyList<RaldalinCustomerRelations>();
        }

        /// <summary>
        /// Lists the btype rows this shop has linked in RaldalinCustomerRelations, with optional
        /// contains-filters on code and name.
        /// </summary>
        public override List<RaldalinCustomerRelations> GetCustomerCan(IDataBase db, string ErpCustomerNo, string ErpCustomerName, int shopID, int pageCurrent, int pageSize, out int rowCount)
        {
            var sb = new StringBuilder(1000);
            // The shop test sits in the join, so relation rows of other shops get null b columns.
            // The b.brec is not null test then drops them, along with relations whose btype no
            // longer exists.
            sb.Append(string.Format(@"select b.brec as ErpBtypeID,b.busercode as ErpBtypeNo,b.bfullname as ErpBtypeName
                        from RaldalinCustomerRelations qc LEFT JOIN btype b on b.brec=qc.ErpBtypeID::int and qc.shopID={0}
                        where b.brec is not null
                        ", shopID));
            if (!string.IsNullOrEmpty(ErpCustomerNo))
            {
                sb.Append(" and b.busercode like @ErpCustomerNo");
                // The value is wrapped in % on both sides, so the like is a substring match: for
                // example "A01" matches "XA012". The text is bound as a parameter rather than
                // pasted into the SQL.
                db.AddInParam("ErpCustomerNo", "%" + ErpCustomerNo + "%");
            }
            if (!string.IsNullOrEmpty(ErpCustomerName))
            {
                sb.Append(" and b.bfullname like @ErpCustomerName");
                db.AddInParam("ErpCustomerName", "%" + ErpCustomerName + "%");
            }
            db.AddSelect($"({sb}) y", "y.ErpBtypeID");
            db.PageSize = pageSize;
            var dt = db.GetResultToTable(pageCurrent, out rowCount, out int pageCount);
            return dt.ToEntitiyList<RaldalinCustomerRelations>();
        }

        /// <summary>
        /// Deletes this shop's customer relations whose ErpBtypeID matches no btype row at all. A
        /// btype row still counts as a match if it is flagged deleted, because the join has no
        /// deleted filter.
        /// </summary>
        public override void GetErpDeleteRaldalinCustomerRelations(IDataBase db, int shopId)
        {
            var sql = @"delete from RaldalinCustomerRelations where ID in 
                                         (select qc.ID from RaldalinCustomerRelations qc left join btype b on b.brec=qc.ErpBtypeID::int
                                          where b.brec is null) and shopId=" + shopId;
            db.ExecSQL(sql);
        }

        /// <summary>
        /// Builds the list of customers not yet synced from SQL made by HHPGCustomerHelper, and
        /// returns either one unpaged batch or a normal page.
        /// </summary>
        public override QueryListResult<RaldalinCustomerRelations> GetCustomerCanNot(IDataBase db, RaldalinConfig cfg, GetCustomerCanNotQuery query)
        {
            var result = new QueryListResult<RaldalinCustomerRelations>() { pageindex = query.pageIndex, pagesize = query.pageSize };
            var sql = HHPGCustomerHelper.GetCustomerCanNotSql(db, query, false);
            // A blank SQL string means the helper produced nothing to query, so the result keeps
            // only the page index and size and has no list.
            if (string.IsNullOrWhiteSpace(sql))
            {
                return result;
            }

            // For a sync task only the first pageSize rows are read, with no count query. The
            // result is then marked as page 1 of 1.
            if (query.isSyncTask)
            {
                var _sql = string.Format("select * from ({0}) y limit {1}", sql, query.pageSize);
                var da = db.GetDataTable(_sql);
                var list = da.ToEntitiyList<RaldalinCustomerRelations>();
                result.list = list;
                // count is set to pageSize, not to the number of rows read: with pageSize 50 and 3
                // rows returned, count is still 50.
                result.count = query.pageSize;
                result.pagecount = 1;
                result.pageindex = 1;
            }
            else
            {
                db.PageSize = query.pageSize;
                db.AddSelect("(" + sql + ") y", "y.ErpBtypeID");
                // Pages are ordered by the Reason column, so rows with lower reason codes come
                // first.
                db.SortColumnNames = "y.Reason asc";
                int counts, rows;
                DataTable _dt = db.GetResultToTable(query.pageIndex, out rows, out counts);
                result.list = _dt.ToEntitiyList<RaldalinCustomerRelations>();
                result.count = rows;
                result.pagecount = counts;
            }

            return result;
        }

        /// <summary>
        /// Lists active leaf btype rows with their supplier relation for this shop. The shop id is
        /// kept in the join condition so unlinked rows survive the LEFT JOIN.
        /// </summary>
        public override List<RaldalinSupplierRelations> GetRaldalinSupplierRelations(IDataBase db, string ErpNo, string ErpName, string RelationsType, int shopID, int pageCurrent, int pageSize, out int rowCount)
        {
            string sqlText =
                string.Format(@"select qc.ID,qc.EcShopSupplierID,qc.EcShopSupplierNo,qc.EcShopSupplierName,b.brec as ErpBtypeID,
                            b.busercode as ErpBtypeNo,b.bfullname as ErpBtypeName,qc.CreateTime
                            from btype b LEFT JOIN RaldalinSupplierRelations qc on b.brec=qc.ErpBtypeID::int and qc.shopID={0}
                            where deleted=0 and bsonnum=0", shopID);
            // RelationsType "1" keeps only linked rows and "2" only unlinked rows; any other
            // value, including null or empty, adds no filter and returns both.
            if (RelationsType == "1")
            {
                sqlText += " and qc.ID is not null";
            }
            else if (RelationsType == "2")
            {
                sqlText += " and qc.ID is null";
            }

            if (!string.IsNullOrWhiteSpace(ErpNo))
            {
                db.AddInParam("ErpNo", "%" + ErpNo + "%");
                sqlText += " and b.busercode like @ErpNo";
            }

            if (!string.IsNullOrWhiteSpace(ErpName))
            {
                db.AddInParam("ErpName", "%" + ErpName + "%");
                sqlText += " and b.bfullname like @ErpName";
            }

            db.AddSelect("(" + sqlText + ") y", "y.ErpBtypeID");
            db.PageSize = pageSize;
            var dt = db.GetResultToTable(pageCurrent, out rowCount, out int pageCount);
            return dt.ToEntitiyList<RaldalinSupplierRelations>();
        }

        public override BtypeInfo GetErpBtypeByEcShopSupplierId(IDataBase db, int shopID, string supplierId)
        {
            // Returns the btype row linked to this shop supplier id. limit 1 means at most one
            // relation row is used, and ErpBtypeID is cast to int to match brec.
            string sql = string.Format(@"  
                    select btypeid,busercode,bfullname,bsonnum as Soncount,parid,Brec from btype where brec in (
                   select ErpBtypeID::int from RaldalinSupplierRelations where EcShopSupplierID=@userid  and shopID=@shopID limit 1
                ) ");

            db.AddInParam("userid", supplierId);
            db.AddInParam("shopID", shopID);
            // Runs through GetDataTable and ToEntity rather than GetEntity; the two parameters are
            // bound after the text is built but before the query runs, which is when they are
            // needed.
            return db.GetDataTable(sql).ToEntity<BtypeInfo>();
        }

        /// <summary>
        /// Deletes this shop's supplier relations whose ErpBtypeID has no btype row, whether that
        /// row is deleted or not.
        /// </summary>
        public override void DeleteErpRaldalinSupplierRelations(IDataBase db, int shopId)
        {
            var sql = $@"delete from RaldalinSupplierRelations where ID in 
                                         (select qc.ID from RaldalinSupplierRelations qc left join btype b on b.brec=qc.ErpBtypeID::int
                                          where b.brec is null) and shopId={shopId}";
            db.ExecSQL(sql);
        }

        /// <summary>
        /// Builds one UNION ALL query from the reason branches picked in ReasonType and pages it.
        /// Reason 1 is unlinked rows, 2 changed rows, 3 rows linked but missing from btype, 4
        /// duplicate code or name, and 5 entries in RaldalinSupplierFail.
        /// </summary>
        public override List<RaldalinSupplierRelations> GetSupplierCanNot(IDataBase db, string ErpSupplierNo, string ErpSupplierName, string ReasonType, int shopID, int pageCurrent, int pageSize, out int rowCount)
        {
            // ReasonType is a comma list of codes. An empty string splits into one empty element
            // and so selects every branch, as does any list containing "0". For example, "1,3"
            // builds only the new and delete branches.
            var reasons = ReasonType.Split(',');
            bool isAll = reasons.Length == 0 || reasons.Contains("0") || reasons.Contains("");//0
            var sb = new StringBuilder();

            StringBuilder sbWhere = new StringBuilder("");
            if (!string.IsNullOrEmpty(ErpSupplierNo))
            {
                sbWhere.Append(" and b.busercode like @ErpSupplierNo");
                db.AddInParam("ErpSupplierNo", "%" + ErpSupplierNo + "%");
            }

            if (!string.IsNullOrEmpty(ErpSupplierName))
            {
                sbWhere.Append(" and b.bfullname like @ErpSupplierName");
                db.AddInParam("ErpSupplierName", "%" + ErpSupplierName + "%");
            }
            // The delete branch selects relation rows whose btype row is absent, so its b columns
            // are null. The same code and name filters are therefore rewritten to use the values
            // stored on the relation (qc.ErpBtypeNo, qc.ErpBtypeName).
            string sbWhereDel = sbWhere.ToString().Replace("b.busercode", "qc.ErpBtypeNo").Replace("b.bfullname", "qc.ErpBtypeName");
            //新增
            if (isAll || reasons.Contains("1"))//1
            {
                // Reason 1: active leaf btype rows with no relation and no failure row for this
                // shop. The two NOT EXISTS tests leave out any row whose busercode or bfullname is
                // shared with another active leaf row; such rows appear under reason 4 instead.
                sb.Append($@" select b.brec as ErpBtypeID,b.busercode as ErpBtypeNo,b.bfullname as ErpBtypeName,
                b.ARTotal as YsTotal,b.APTotal as YfTotal,
                1 as Reason,'0' as EcShopSupplierID,'新增' as message,b.TelAndAddress as ErpBtypeTel,b.province,b.city,b.region as county,b.Area as address,b.bcomment Remark,COALESCE(bp.bfullname,'') parName 
                from btype b 
                left join btype bp on bp.soncount > 0 and bp.leveal <> 0 and b.parid = bp.btypeid  
                LEFT JOIN RaldalinSupplierRelations qc on qc.ErpBtypeID::int=b.brec and qc.shopID={shopID}
                left join RaldalinSupplierFail qpf on qpf.ErpBtypeID::int=b.brec and qpf.shopID={shopID}
                where b.deleted=0 and b.bsonnum=0 and qc.ErpBtypeID is NULL  and qpf.ErpBtypeID is null 
                and Not EXISTS(select busercode from btype where deleted=0 and bsonnum=0 and busercode=b.busercode and b.brec!=brec )
				and Not EXISTS(select busercode from btype where deleted=0 and bsonnum=0 and bfullname=b.bfullname and b.brec!=brec )
                {sbWhere}
               ");
            }

            //修改
            if (isAll || reasons.Contains("2"))//2
            {
                // The separator is added only when an earlier branch was appended, so the first
                // chosen branch starts the query. Every branch returns the same columns in the
                // same order, as UNION ALL requires.
                if (sb.Length > 0)
                    sb.AppendLine(" union ALL ");
                // Reason 2: linked rows with no failure row, where the name, the code, ARTotal or
                // APTotal differs from the values stored on the relation. COALESCE treats a null
                // total as 0, so a null ARTotal against a stored YsTotal of 0 does not count as a
                // change.
                sb.Append($@" 
                --修改
                select b.brec as ErpBtypeID,b.busercode as ErpBtypeNo,b.bfullname as ErpBtypeName,
                b.ARTotal as YsTotal,b.APTotal as YfTotal,
                2 as Reason,qc.EcShopSupplierID,'修改' as message,b.TelAndAddress as ErpBtypeTel,b.province,b.city,b.region as county,b.Area as address,b.bcomment Remark,COALESCE(bp.bfullname,'') parName 
                from btype b 
                left join btype bp on bp.soncount > 0 and bp.leveal <> 0 and b.parid = bp.btypeid  
                LEFT JOIN RaldalinSupplierRelations qc on qc.ErpBtypeID::int=b.brec and qc.shopID={shopID}
                left join RaldalinSupplierFail qpf on qpf.ErpBtypeID::int=b.brec and qpf.shopID={shopID} 
                where b.deleted=0 and b.bsonnum=0 and qc.ErpBtypeID is not NULL and qpf.ErpBtypeID is null  
                and (b.bfullname!= qc.ErpBtypeName Or b.busercode!=qc.ErpBtypeNo or  COALESCE(b.ARTotal,0)!=COALESCE(qc.YsTotal,0) or COALESCE(b.APTotal,0)!=COALESCE(qc.YfTotal,0))
                and Not EXISTS(select busercode from btype where deleted=0 and bsonnum=0 and busercode=b.busercode and b.brec!=brec )
				and Not EXISTS(select busercode from btype where deleted=0 and bsonnum=0 and bfullname=b.bfullname and b.brec!=brec )
                {sbWhere}
                ");
            }

            //删除
            if (isAll || reasons.Contains("3"))
            {
                if (sb.Length > 0)
                    sb.AppendLine(" union ALL ");
                // Reason 3: this shop's relations with no active btype row behind them. The ERP
                // columns come from the relation, totals are reported as 0, and relations with a
                // failure row are left out.
                sb.Append($@" 
                --删除
                select qc.ErpBtypeID::int,qc.ErpBtypeNo,qc.ErpBtypeName,0 as YsTotal,0 as YfTotal,3 as Reason,qc.EcShopSupplierID,'删除' as message,b.TelAndAddress as ErpBtypeTel,b.province,b.city,b.region as county,b.Area as address,b.bcomment Remark,COALESCE(bp.bfullname,'') parName 
                from RaldalinSupplierRelations qc LEFT JOIN btype b on qc.ErpBtypeID::int = b.brec  and  b.deleted=0 and qc.shopID ={shopID} 
                left join btype bp on bp.soncount > 0 and bp.leveal <> 0 and b.parid = bp.btypeid  
                left join RaldalinSupplierFail qpf on qpf.ErpBtypeID=qc.ErpBtypeID and qpf.shopID={shopID} 
                where b.brec is NULL and qpf.ErpBtypeID is null and qc.shopID ={shopID}
                {sbWhereDel}
                ");
            }

            //编号重复
            if (isAll || reasons.Contains("4"))
            {
                if (sb.Length > 0)
                    sb.AppendLine(" union ALL ");
                // Reason 4 has two parts: codes held by more than one active leaf row, and names
                // held by more than one. Each group reports one matching row's brec and its name
                // (or code) through limit 1 subqueries, with EcShopSupplierID '0' and empty
                // contact fields.
                sb.Append($@" 
               --编号重复
                select(select b1.brec from btype b1 where b1.busercode = b.busercode limit 1) as ErpBtypeID,
                b.busercode as ErpBtypeNo,
                (select b1.bfullname from btype b1 where b1.busercode = b.busercode limit 1) as ErpBtypeName,0 as YsTotal,0 as YfTotal,
                4 as Reason,'0' as EcShopSupplierID,'编号重复' as message,'' as ErpBtypeTel,'' province,'' city,'' as county,'' address,'' Remark,'' parName 
                 from btype b
                where b.deleted = 0 and b.bsonnum = 0 {sbWhere} GROUP BY b.busercode HAVING count(1) > 1

                UNION all--名称重复
                select(select b1.brec from btype b1 where b1.bFullName = b.bfullname limit 1) as ErpBtypeID,
                (select b1.busercode from btype b1 where b1.bFullName = b.bfullname limit 1) as ErpBtypeNo,
                b.bfullname as ErpBtypeName,0 as YsTotal,0 as YfTotal,
                4 as Reason,'0' as EcShopSupplierID,'名称重复' as message,'' as ErpBtypeTel,'' province,'' city,'' as county,'' address,'' Remark,'' parName 
                 from btype b
                where b.deleted = 0 and b.bsonnum = 0 {sbWhere} GROUP BY b.bfullname HAVING count(1) > 1");
            }

            //失败列表
            if (isAll || reasons.Contains("5"))
            {
                if (sb.Length > 0)
                    sb.AppendLine(" union ALL ");
                // Reason 5: every failure row for this shop, with the stored failure message.
                // Details come from a LEFT JOIN to btype, so when filters are given, a failure
                // whose btype row is gone has null b columns and fails the like tests.
                sb.Append($@"
                 ---失败列表
                 select qpf.ErpBtypeID::int,b.busercode as ErpBtypeNo,b.bfullname as ErpBtypeName,0 as YsTotal,0 as YfTotal,5 as Reason,'0' as EcShopSupplierID,qpf.message,b.TelAndAddress as ErpBtypeTel,b.province,b.city,b.region as county,b.Area as address,b.bcomment Remark,COALESCE(bp.bfullname,'') parName 
                 from RaldalinSupplierFail qpf
                 left join btype b on qpf.ErpBtypeID::int=b.brec 
                left join btype bp on bp.soncount > 0 and bp.leveal <> 0 and b.parid = bp.btypeid  
                 where qpf.shopID={shopID} 
                {sbWhere}
                ");
            }

            // This happens when ReasonType names no code from 0 to 5, for example "7". The method
            // then returns null, not an empty list, and sets rowCount to 0.
            if (string.IsNullOrEmpty(sb.ToString()))
            {
                rowCount = 0;
                return null;
            }
            var sqlText = sb.ToString();
            db.AddSelect($"({sqlText}) y", "y.ErpBtypeID");
            db.PageSize = pageSize;
            var dt = db.GetResultToTable(pageCurrent, out rowCount, out int pageCount);
            return dt.ToEntitiyList<RaldalinSupplierRelations>();
        }

        /// <summary>
        /// Lists the btype rows this shop has linked in RaldalinSupplierRelations. The shop test in
        /// the join plus b.brec is not null drops other shops' relations and relations whose btype
        /// row is missing.
        /// </summary>
        public override List<RaldalinSupplierRelations> GetSupplierCan(IDataBase db, string ErpSupplierNo, string ErpSupplierName, int shopID, int pageCurrent, int pageSize, out int rowCount)
        {
            var sqlText = string.Format(@"select b.brec as ErpBtypeID,b.busercode as ErpBtypeNo,b.bfullname as ErpBtypeName
                            from RaldalinSupplierRelations qc LEFT JOIN btype b on b.brec=qc.ErpBtypeID::int and qc.shopID={0}
                            where b.brec is not null", shopID);
            if (!string.IsNullOrEmpty(ErpSupplierNo))
            {
                sqlText += " and b.busercode like @ErpSupplierNo";
                db.AddInParam("ErpSupplierNo", "%" + ErpSupplierNo + "%");
            }

            if (!string.IsNullOrEmpty(ErpSupplierName))
            {
                sqlText += " and b.bfullname like @ErpSupplierName";
                db.AddInParam("ErpSupplierName", "%" + ErpSupplierName + "%");
            }
            db.AddSelect("(" + sqlText + ") y", "y.ErpBtypeID");
            db.PageSize = pageSize;
            var dt = db.GetResultToTable(pageCurrent, out rowCount, out int pageCount);
            return dt.ToEntitiyList<RaldalinSupplierRelations>();
        }

        /// <summary>
        /// Lists active leaf employee rows with this shop's employee relation, if any. The filters
        /// work as in the supplier list, but use null-or-empty checks on ErpNo and ErpName.
        /// </summary>
        public override List<RaldalinEmployeeRelations> GetRaldalinEmployeeRelations(IDataBase db, string ErpNo, string ErpName, string RelationsType, int shopID, int pageCurrent, int pageSize, out int rowCount)
        {
            string sqlText =
                string.Format(@"select qc.ID,qc.EcShopEmployeeID,qc.EcShopEmployeeNO,qc.EcShopEmployeeName,b.Erec as ErpEtypeID,
                               b.eusercode as ErpEtypeNo,b.efullname as ErpEtypeName,qc.CreateTime
from employee b LEFT JOIN RaldalinEmployeeRelations qc on b.ERec=qc.ErpEtypeID::int and qc.shopID={0}
where deleted=0 and esonnum=0", shopID);
            if (RelationsType == "1")
            {
                sqlText += " and qc.ID is not null";
            }
            else if (RelationsType == "2")
            {
                sqlText += " and qc.ID is null";
            }

            if (!string.IsNullOrEmpty(ErpNo))
            {
                db.AddInParam("ErpNo", "%" + ErpNo + "%");
                sqlText += " and b.eusercode like @ErpNo";
            }

            if (!string.IsNullOrEmpty(ErpName))
            {
                db.AddInParam("ErpName", "%" + ErpName + "%");
                sqlText += " and b.efullname like @ErpName";
            }

            db.AddSelect("(" + sqlText + ") y", "y.ErpEtypeID");
            db.PageSize = pageSize;
            var dt = db.GetResultToTable(pageCurrent, out rowCount, out int pageCount);
            return dt.ToEntitiyList<RaldalinEmployeeRelations>();
        }

        /// <summary>
        /// Returns the employee linked to this shop employee id, using at most one relation row.
        /// Unlike the sales-man lookup, it reads soncount directly, not esonnum.
        /// </summary>
        public override EtypeInfo GetErpEtypeByEcShopEmployeeId(IDataBase db, int shopID, string EmployeeId)
        {
            string sql = @"
                select etypeid as etypeid,eusercode as eusercode,efullname as efullname,soncount,parid,erec as Erec,Department as DtypeID
                from Employee where
                erec in (select ErpEtypeID from  RaldalinEmployeeRelations where EcShopEmployeeID =@EmployeeId and shopID=@shopID limit 1 ); ";
            db.AddInParam("EmployeeId", EmployeeId);
            db.AddInParam("shopID", shopID);
            return db.GetEntity<EtypeInfo>(sql);
        }

        /// <summary>
        /// Returns one entity for each of this shop's employee relations whose EcShopEmployeeID is
        /// in the list. Each row carries EcShopEmployeeID so callers can match results to input
        /// ids; ids with no relation are left out.
        /// </summary>
        public override List<EtypeInfo> GetErpEtypeByEcShopEmployeeIdList(IDataBase db, int shopID, List<string> EmployeeIdList)
        {
            string sql = $@"
                select raldalin.EcShopEmployeeID,etypeid as etypeid,eusercode as eusercode,efullname as efullname,soncount,parid,erec as Erec,Department as DtypeID
                from Employee e
                inner join RaldalinEmployeeRelations raldalin on raldalin.shopID={shopID} and e.erec=raldalin.ErpEtypeID
                where raldalin.EcShopEmployeeID in ({EmployeeIdList.ToJoinSqlString()})";
            return db.GetDataTable(sql).ToEntitiyList<EtypeInfo>();
        }

        /// <summary>
        /// Same as the id lookup but matches on the shop employee number (EcShopEmployeeNo).
        /// </summary>
        public override EtypeInfo GetErpEtypeByEcShopEmployeeNo(IDataBase db, int shopID, string ecEmpNo)
        {
            string sql = @"
                select etypeid as etypeid,eusercode as eusercode,efullname as efullname,soncount,parid,erec as Erec,Department as DtypeID 
                from Employee where
                erec in (select ErpEtypeID from  RaldalinEmployeeRelations where EcShopEmployeeNo=@EcShopEmployeeNo and shopID=@shopID limit 1); ";
            db.AddInParam("EcShopEmployeeNo", ecEmpNo);
            db.AddInParam("shopID", shopID);
            return db.GetEntity<EtypeInfo>(sql);
        }

        /// <summary>
        /// Builds the employee version of the reason-coded UNION ALL. It selects branches from
        /// ReasonType the same way as GetSupplierCanNot, but returns only id, code, name, reason,
        /// shop employee id and message columns.
        /// </summary>
        public override List<RaldalinEmployeeRelations> GetEmployeeCanNot(IDataBase db, string ErpEmployeeNo, string ErpEmployeeName, string ReasonType, int shopID, int pageCurrent, int pageSize, out int rowCount)
        {
            var reasons = ReasonType.Split(',');
            bool isAll = reasons.Length == 0 || reasons.Contains("0") || reasons.Contains("");//0
            var sb = new StringBuilder();

            StringBuilder sbWhere = new StringBuilder();
            if (!string.IsNullOrEmpty(ErpEmployeeNo))
            {
                sbWhere.Append(" and b.eUsercode like @ErpEmployeeNo");
                db.AddInParam("ErpEmployeeNo", "%" + ErpEmployeeNo + "%");
            }

            if (!string.IsNullOrEmpty(ErpEmployeeName))
            {
                sbWhere.Append(" and b.efullname like @ErpEmployeeName");
                db.AddInParam("ErpEmployeeName", "%" + ErpEmployeeName + "%");
            }
            // The delete branch reads the code and name stored on the relation, so the b filters
            // are rewritten to the qc columns. The eUsercode casing must match the Replace call
            // exactly, or the rewrite will not happen.
            string sbWhereDel = sbWhere.ToString().Replace("b.eUsercode", "qc.ErpEtypeNo").Replace("b.efullname", "qc.ErpEtypeName");
            //新增
            if (isAll || reasons.Contains("1"))//1
            {
                // Reason 1: active leaf employees with no relation and no failure row for this
                // shop. The g1 and g2 derived tables count duplicate codes and names, and the is
                // null tests keep only rows whose code and name are both unique.
                sb.Append($@" select b.eRec as ErpEtypeID,b.eUsercode as ErpEtypeNo,b.efullname as ErpEtypeName,
                1 as Reason,'0' as EcShopEmployeeID,'新增' as message
                from Employee b 
                LEFT JOIN RaldalinEmployeeRelations qc on qc.ErpEtypeID=b.eRec and qc.shopID={shopID}
                left join RaldalinEmployeeFail qpf on qpf.ErpEtypeID=b.eRec and qpf.shopID={shopID} 
                left join (select eusercode,count(0) as num from Employee b where b.deleted=0 and b.esonnum=0 GROUP BY b.eusercode) g1 on g1.eusercode=b.eusercode and g1.num>1
                left join (select eFullName,count(0) as num from Employee b where b.deleted=0 and b.esonnum=0 GROUP BY b.eFullName) g2 on g2.eFullName=b.eFullName and g2.num>1
                where b.deleted=0 and b.esonnum=0 and qc.ErpEtypeID is NULL  and qpf.ErpEtypeID is null
                and g1.eusercode is null and g2.efullname is null
               {sbWhere}
               ");
            }

            //修改
            if (isAll || reasons.Contains("2"))//2
            {
                if (sb.Length > 0)
                    sb.AppendLine(" union ALL ");
                // Reason 2: linked employees whose name or code differs from the relation; there
                // are no totals to compare. Duplicates are left out here as in reason 1.
                sb.Append($@" 
                --修改
                select b.eRec as ErpEtypeID,b.eUsercode as ErpEtypeNo,b.efullname as ErpEtypeName,
                2 as Reason,qc.EcShopEmployeeID,'修改' as message
                from Employee b 
                LEFT JOIN RaldalinEmployeeRelations qc on qc.ErpEtypeID=b.eRec and qc.shopID={shopID}
                left join RaldalinEmployeeFail qpf on qpf.ErpEtypeID=b.eRec and qpf.shopID={shopID} 
                left join (select eusercode,count(0) as num from Employee b where b.deleted=0 and b.esonnum=0 GROUP BY b.eusercode) g1 on g1.eusercode=b.eusercode and g1.num>1
                left join (select eFullName,count(0) as num from Employee b where b.deleted=0 and b.esonnum=0 GROUP BY b.eFullName) g2 on g2.eFullName=b.eFullName and g2.num>1
                where b.deleted=0 and b.esonnum=0 and qc.ErpEtypeID is not NULL and qpf.ErpEtypeID is null
                and (b.efullname!= qc.ErpEtypeName Or b.eUsercode!=qc.ErpEtypeNo)
                and g1.eusercode is null and g2.efullname is null
               {sbWhere}
                ");
            }

            //删除
            if (isAll || reasons.Contains("3"))
            {
                if (sb.Length > 0)
                    sb.AppendLine(" union ALL ");
                // Reason 3: this shop's relations with no active employee row, reported with the
                // code and name stored on the relation.
                sb.Append($@" 
                --删除
                select qc.ErpEtypeID,qc.ErpEtypeNo,qc.ErpEtypeName,3 as Reason,qc.EcShopEmployeeID,'删除' as message
                from RaldalinEmployeeRelations qc LEFT JOIN Employee b on qc.ErpEtypeID = b.eRec and b.deleted=0 and qc.shopID ={shopID} 
                left join raldalinEmployeeFail qpf on qpf.ErpEtypeID=qc.ErpEtypeID and qpf.shopID={shopID} 
                where b.eRec is NULL and qpf.ErpEtypeID is null and qc.shopID ={shopID}
               {sbWhereDel}
                ");
            }

            //编号重复
            if (isAll || reasons.Contains("4"))
            {
                if (sb.Length > 0)
                    sb.AppendLine(" union ALL ");
                // Reason 4 lists duplicate employee codes, then duplicate names, each reported
                // with one matching row's erec and its other field.
                sb.Append($@" 
               --编号重复
                select(select b1.ERec from Employee b1 where b1.eUserCode = b.eUsercode limit 1) as ErpEtypeID,
                b.eUsercode as ErpEtypeNo,
                (select b1.efullname from Employee b1 where b1.eUserCode = b.eUsercode limit 1) as ErpEtypeName,
                4 as Reason,'0' as EcShopEmployeeID,'编号重复' as message
                 from Employee b
                where b.deleted = 0 and b.esonnum = 0 {sbWhere}  GROUP BY b.eUsercode HAVING count(1) > 1

                UNION all--名称重复
                select(select b1.ERec from Employee b1 where b1.eFullName = b.efullname limit 1) as ErpEtypeID,
                (select b1.eUserCode from Employee b1 where b1.eFullName = b.efullname limit 1) as ErpEtypeNo,
                b.efullname as ErpEtypeName,
                4 as Reason,'0' as EcShopEmployeeID,'名称重复' as message
                 from Employee b
                where b.deleted = 0 and b.esonnum = 0 {sbWhere}  GROUP BY b.efullname HAVING count(1) > 1");
            }

            //失败列表
            if (isAll || reasons.Contains("5"))
            {
                if (sb.Length > 0)
                    sb.AppendLine(" union ALL ");
                // Reason 5: the failure rows for this shop, joined to Employee for the code and
                // name; the optional filters test those joined columns.
                sb.Append($@"
                 ---失败列表
                 select qpf.ErpEtypeID,b.eUsercode as ErpEtypeNo,b.efullname as ErpEtypeName,5 as Reason,'0' as EcShopEmployeeID,qpf.message
                 from RaldalinEmployeeFail qpf
                 left join Employee b on qpf.ErpEtypeID=b.eRec
                 where  qpf.shopID={shopID} {sbWhere}
                ");
            }

            // If no branch was chosen, for example ReasonType "9", the method returns null with
            // rowCount 0.
            if (string.IsNullOrEmpty(sb.ToString()))
            {
                rowCount = 0;
                return null;
            }
            var sqlText = sb.ToString();
            db.AddSelect($"({sqlText.ToString()}) y", "y.ErpEtypeID");
            db.PageSize = pageSize;
            var dt = db.GetResultToTable(pageCurrent, out rowCount, out int pageCount);
            return dt.ToEntitiyList<RaldalinEmployeeRelations>();
        }

        /// <summary>
        /// Lists the employees this shop has linked. Relations of other shops, or relations without
        /// a matching employee row, end up with null b columns and are dropped by the is not null
        /// test.
        /// </summary>
        public override List<RaldalinEmployeeRelations> GetEmployeeCan(IDataBase db, string ErpEmployeeNo, string ErpEmployeeName, int shopID, int pageCurrent, int pageSize, out int rowCount)
        {
            var sqlText = string.Format(@"select b.eRec as ErpEtypeID,b.eUsercode as ErpEtypeNo,b.efullname as ErpEtypeName
                            from RaldalinEmployeeRelations qc LEFT JOIN employee b on b.eRec=qc.ErpEtypeID and qc.shopID={0}
                            where b.eRec is not null", shopID);
            if (!string.IsNullOrEmpty(ErpEmployeeNo))
            {
                sqlText += " and b.eUsercode like @ErpEmployeeNo";
                db.AddInParam("ErpEmployeeNo", "%" + ErpEmployeeNo + "%");
            }

            if (!string.IsNullOrEmpty(ErpEmployeeName))
            {
                sqlText += " and b.efullname like @ErpEmployeeName";
                db.AddInParam("ErpEmployeeName", "%" + ErpEmployeeName + "%");
            }
            db.AddSelect("(" + sqlText + ") y", "y.ErpEtypeID");
            db.PageSize = pageSize;
            var dt = db.GetResultToTable(pageCurrent, out rowCount, out int pageCount);
            return dt.ToEntitiyList<RaldalinEmployeeRelations>();
        }

        /// <summary>
        /// Lists active leaf employees with this shop's sales-man relation, with the same
        /// RelationsType and contains filters as the other relation lists.
        /// </summary>
        public override List<RaldalinEmployeeSalesManRelations> GetRaldalinEmployeeSalesManRelations(IDataBase db, string ErpNo, string ErpName, string RelationsType, int shopID, int pageCurrent, int pageSize, out int rowCount)
        {
            string sqlText =
                string.Format(@"select qc.ID,qc.EcShopSalesManID,qc.EcShopSalesManNo,qc.EcShopSalesManName,b.Erec as ErpEtypeID,
                            b.eusercode as ErpEtypeNo,b.efullname as ErpEtypeName,qc.CreateTime
                            from employee b LEFT JOIN RaldalinEmployeeSalesManRelations qc on b.ERec=qc.ErpEtypeID and qc.shopID={0}
                            where deleted=0 and esonnum=0", shopID);
            if (RelationsType == "1")
            {
                sqlText += " and qc.ID is not null";
            }
            else if (RelationsType == "2")
            {
                sqlText += " and qc.ID is null";
            }

            if (!string.IsNullOrEmpty(ErpNo))
            {
                db.AddInParam("ErpNo", "%" + ErpNo + "%");
                sqlText += " and b.eusercode like @ErpNo";
            }

            if (!string.IsNullOrEmpty(ErpName))
            {
                db.AddInParam("ErpName", "%" + ErpName + "%");
                sqlText += " and b.efullname like @ErpName";
            }

            db.AddSelect("(" + sqlText + ") y", "y.ErpEtypeID");
            db.PageSize = pageSize;
            var dt = db.GetResultToTable(pageCurrent, out rowCount, out int pageCount);
            return dt.ToEntitiyList<RaldalinEmployeeSalesManRelations>();
        }

        /// <summary>
        /// Returns the employee linked to this shop sales-man id through
        /// RaldalinEmployeeSalesManRelations, using at most one relation row; esonnum is aliased to
        /// Soncount.
        /// </summary>
        public override EtypeInfo GetErpEtypeByEcShopSalesManId(IDataBase db, int shopID, string SalesManId)
        {
            string sql = @"
                select etypeid,eusercode,efullname,esonnum as Soncount,parid,Erec,Department as DtypeID
                from Employee where
                Erec in (select ErpEtypeID from  RaldalinEmployeeSalesManRelations where EcShopSalesManID =@SalesManId and shopID=@shopID limit 1); ";
            db.AddInParam("SalesManId", SalesManId);
            db.AddInParam("shopID", shopID);
            return db.GetEntity<EtypeInfo>(sql);
        }

        public override List<EtypeInfo> GetErpEtypeByEcShopSalesManIdList(IDataBase db, int shopID, List<string> SalesManIdList)
        {
            // EcShopSalesManID is returned under the name EcShopEmployeeID, matching the column
            // name used in GetErpEtypeByEcShopEmployeeIdList so results map the same way. The
            // unqualified shopID refers to the relation table's column.
            string sql = $@"
                select raldalin.EcShopSalesManID as EcShopEmployeeID,etypeid,eusercode,efullname,esonnum as Soncount,parid,Erec,Department as DtypeID
                from Employee e 
                inner join RaldalinEmployeeSalesManRelations raldalin on shopID={shopID} and raldalin.ErpEtypeID=e.Erec
                where raldalin.EcShopSalesManID in ({SalesManIdList.ToJoinSqlString()}); ";
            return db.GetDataTable(sql).ToEntitiyList<EtypeInfo>();
        }

        /// <summary>
        /// Pages customer and sales-man pairs for upload. A row exists only when a btype row has a
        /// customer relation for this shop, its DefInput matches an employee's etypeId, and that
        /// employee has a sales-man relation for the shop; the inner joins drop any row missing one
        /// of these links.
        /// </summary>
        public override PageResult<List<RaldalinCustomerSalesManRelationUploadLog>> GetErpCustomerSalesManRelations(IDataBase db, QueryPageParam param)
        {
            int shopId = param.shopId;
            string sql = $@"select qcr.EcShopStoreID,qcr.EcShopStoreNo,qcr.EcShopStoreName,
                                qesr.EcShopSalesManID AS EcShopEmployeeID,qesr.EcShopSalesManNo AS EcShopEmployeeNo,qesr.EcShopSalesManName AS EcShopEmployeeName,
                                b.brec as ErpBtypeID,b.bUserCode as ErpBtypeNo,b.bFullname as ErpBtypeName,
                                e.erec as ErpEtypeId,e.eusercode as ErpEtypeNo, e.efullname AS ErpEtypeName  
                                FROM  btype b 
                                INNER JOIN RaldalinCustomerRelations qcr ON qcr.ErpBtypeID::int=b.brec AND qcr.shopId={shopId}
                                INNER JOIN employee e ON e.etypeId=b.DefInput
                                INNER JOIN RaldalinEmployeeSalesManRelations qesr ON qesr.ErpEtypeID=e.erec AND qesr.shopId={shopId}
                                WHERE b.deleted=0 AND b.bsonnum=0 
                                ";
            db.PageSize = param.pageSize;
            // The query is wrapped as the derived table a, and a.ErpEtypeId is the column passed
            // to the paging call. Row and page totals go into the returned PageResult, not onto
            // param.
            db.AddSelect($"( {sql}) a", "a.ErpEtypeId");

            int rowCount = 0, pageCount = 0;
            var da = db.GetResultToTable(param.pageIndex, out rowCount, out pageCount);
            return new PageResult<List<RaldalinCustomerSalesManRelationUploadLog>>()
            {
                data = da.ToEntitiyList<RaldalinCustomerSalesManRelationUploadLog>(),
                pageCount = pageCount,
                pageSize = param.pageSize,
                rowCount = rowCount
            };
        }
    }
}
