/*
 * Looks up, creates and lists ERP customer (btype) records for an e-shop integration, and pages
 * customer relations together with their scope-sync state. Every method works through the shared
 * IDataBase instance: parameters are registered with AddInParam or AddOutParam, and the next query
 * or procedure call reads them by name. Paged lists set PageSize, wrap their SQL as a derived
 * table with AddSelect, then call GetResultToTable, which returns the row and page counts. The
 * single-customer lookups select only non-deleted leaf rows (soncount=0) and map the result into
 * BtypeInfo. Creation goes through the stored procedure Gp_InsertB, and the scope lists either
 * build SQL filters from query.dicWhere or call RALDALIN_GetUnSyncCustomerScopeList.
 */
using RALDALIN.Client.Business.Sync.ERP.Interface;
using RALDALIN.Client.Infrastructure.DataBase;
using RALDALIN.Client.Infrastructure.Extension;
using RALDALIN.Client.Model;
using RALDALIN.Client.Model.ErpStore;
using RALDALIN.Client.Model.QueryParam;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Text;
using RALDALIN.Client.Model.APIResult;
using RALDALIN.Client.Business.Sync.Utils;
using RALDALIN.Client.Infrastructure;
using RALDALIN.Client.Model.Enum;

namespace RALDALIN.Client.Business.Sync.ERP.Version.QF.Base
{
    public class Customer : ICustomer
    {  
        /// <summary>
        /// Returns one page of customer relations for cfg.shopID, limited to ERP customers whose
        /// PriceMode is above zero, each with the e-shop price id mapped from that price mode.
        /// </summary>
        public override QueryListResult<RaldalinCustomerRelations> GetErpBtypePriceCfgInfo(IDataBase db, RaldalinConfig cfg, int pageIndex, int pageSize,string keywrod)
        {
            // The subquery builds the ERP price code by appending the customer's PriceMode to
            // 'preprice', so PriceMode 2 looks up 'preprice2', and it takes the first relation for
            // this shop; with no match EcshopPriceID is null. The keywrod argument is not used.
            string btypeSql = $@"
                select  a.EcShopStoreID,a.ErpBtypeID,b.FullName as BFullName,
                (select top 1 EcshopPriceID from RaldalinPriceRelations where ErpPriceCode='preprice'+cast(b.PriceMode as varchar)
                and shopID={cfg.shopID})as EcshopPriceID
                 from btype b
                inner join  RaldalinCustomerRelations a on  b.Rec=a.ErpBtypeID and a.shopID={cfg.shopID}
                where  b.PriceMode>0
                ";

            int rowCount = 0, pageCount = 0;

            db.PageSize = pageSize;

            // The SQL is wrapped as derived table y and handed to the paging helper with
            // y.EcShopStoreID; PageSize has to be set before this call.
            db.AddSelect($"({btypeSql})y", $"y.EcShopStoreID");

            DataTable dt = db.GetResultToTable(pageIndex, out rowCount, out pageCount);

            // rowCount and pageCount are copied from the helper unchanged, and pageIndex and
            // pageSize are echoed back as the caller passed them.
            return new QueryListResult<RaldalinCustomerRelations>()
            {
                list = dt.ToEntitiyList<RaldalinCustomerRelations>(),
                count = rowCount,
                pagecount = pageCount,
                pageindex = pageIndex,
                pagesize = pageSize
            };
        }

        /// <summary>
        /// Resolves the ERP customer mapped to an e-shop user id in this shop. Shops that
        /// QFHelper.IsReaderShop flags go through the PosInfo route; otherwise the btype row whose
        /// Rec equals the first mapped ErpBtypeID is read, and its employee fields come from a left
        /// join, so they are null when no employee is linked.
        /// </summary>
        public override BtypeInfo GetErpBtypeByEcShopUserId(IDataBase db, int shopID, string userId)
        {
            if (QFHelper.IsReaderShop(db, shopID))//门业通门店
                return GetErpBtypefoByPosInfoRelation(db, shopID, userId);

            string eb2bSql = @" select 
                            a.typeId as btypeid,
                            a.UserCode as busercode,
                            a.FullName as bfullname,
                            a.soncount as Soncount,
                            a.parid,
                            a.Rec as Brec, 
                            b.rec as Erec,  
                            b.typeId as EtypeID  
                     from btype a
                     left join employee b on a.ERec=b.REC
                     where a.rec in (
                                       select top(1) ErpBtypeID from RaldalinCustomerRelations where EcShopStoreID=@userid  and shopID=@shopID
                                    )   
                     and  a.deleted=0 and a.soncount=0";

            // The names must match @userid and @shopID in the SQL above, because the query reads
            // the values bound on db by name.
            db.AddInParam("userid", userId);
            db.AddInParam("shopID", shopID);

            return db.GetDataTable(eb2bSql).ToEntity<BtypeInfo>();
        }

        /// <summary>
        /// 门业通门店通过posid获取第一门店的信息
        /// </summary>
        public virtual BtypeInfo GetErpBtypefoByPosInfoRelation(IDataBase db, int shopID, string userId)
        {
            // Here the mapped ErpBtypeID is compared with PosInfo.PosToBTypeRec instead of
            // btype.Rec, and the customer returned is the btype that a non-deleted PosInfo row
            // points to through brec. Because the where clause tests a pos column, a btype with no
            // PosInfo row cannot match, so the left join acts like an inner join.
            string eb2bSql = @" select 
                            a.typeId as btypeid,
                            a.UserCode as busercode,
                            a.FullName as bfullname,
                            a.soncount as Soncount,
                            a.parid,
                            a.Rec as Brec, 
                            b.rec as Erec,  
                            b.typeId as EtypeID    
                     from btype a
                     left join employee b on a.ERec=b.REC
                     left join PosInfo pos on pos.brec=a.rec and pos.deleted=0
                     where  pos.PosToBTypeRec in (select top(1) ErpBtypeID from  RaldalinCustomerRelations where EcShopStoreID =@userId and shopID=@shopID ) 
                     and  a.deleted=0 and a.soncount=0";

            // These are bound under the same names as in GetErpBtypeByEcShopUserId, so both
            // lookups are set up the same way.
            db.AddInParam("userid", userId);
            db.AddInParam("shopID", shopID);

            return db.GetDataTable(eb2bSql).ToEntity<BtypeInfo>();
        }

        /// <summary>
        /// Finds a non-deleted leaf customer whose LinkPhone or UserCode equals the given mobile,
        /// so a number stored in either column matches. shopID plays no part in the query, and Erec
        /// is not selected here.
        /// </summary>
        public override BtypeInfo GetErpBtypeByEcshopMobile(IDataBase db, int shopID, string mobile)
        {
            string eb2bSql = $@"  
                    select 
                            a.typeId as btypeid,
                            a.UserCode as busercode,
                            a.FullName as bfullname,
                            a.soncount as Soncount,
                            a.parid,
                            a.Rec as Brec, 
                            b.typeId as EtypeID  
                    from btype a
                    left join employee b on a.ERec=b.REC
                    where  (a.LinkPhone=@mobile or a.UserCode=@mobile) and  a.deleted=0 and a.soncount=0
                ";

            db.AddInParam("mobile", mobile);

            return db.GetDataTable(eb2bSql).ToEntity<BtypeInfo>();
        }

        /// <summary>
        /// Matches FullName exactly against name, with the same deleted and leaf filters; shopID is
        /// not used.
        /// </summary>
        public override BtypeInfo GetErpBtypeByName(IDataBase db, int shopID, string name)
        {            
            string eb2bSql = $@"  
                     select 
                            a.typeId as btypeid,
                            a.UserCode as busercode,
                            a.FullName as bfullname,
                            a.soncount as Soncount,
                            a.parid,
                            a.Rec as Brec, 
                            b.typeId as EtypeID  
                    from btype a
                    left join employee b on a.ERec=b.REC
                    where a.FullName=@name  and  a.deleted=0 and a.soncount=0
                 ";

            db.AddInParam("name", name);

            return db.GetDataTable(eb2bSql).ToEntity<BtypeInfo>();
        }

        /// <summary>
        /// Matches UserCode exactly, with the same filters and columns as the mobile and name
        /// lookups; shopID is not used.
        /// </summary>
        public override BtypeInfo GetErpBtypeByUserCode(IDataBase db, int shopID, string userCode)
        {
            string eb2bSql = $@"  
                    select 
                            a.typeId as btypeid,
                            a.UserCode as busercode,
                            a.FullName as bfullname,
                            a.soncount as Soncount,
                            a.parid,
                            a.Rec as Brec, 
                            b.typeId as EtypeID  
                    from btype a
                    left join employee b on a.ERec=b.REC
                    where a.UserCode=@userCode and a.deleted=0 and a.soncount=0
                ";

            db.AddInParam("userCode", userCode);

            return db.GetDataTable(eb2bSql).ToEntity<BtypeInfo>();
        }

        /// <summary>
        /// Creates a customer from the store and order data through Gp_InsertB. It returns rtnStore
        /// with ErpId set to the new Rec, or null when the procedure does not return a positive
        /// Rec.
        /// </summary>
        public override StoreModel AddBtype(IDataBase db, RaldalinConfig config, Model.APIResult.OrderIndexResult order, StoreModel rtnStore)
        {
            // The parent class defaults to "00000" and is replaced only when getInsertCusParentId
            // returns a non-empty value for this config.
            var defaultCustomerParentId = "00000";
            string insertCustomerParentId = getInsertCusParentId(config);
            if (!String.IsNullOrEmpty(insertCustomerParentId))
            {
                defaultCustomerParentId = insertCustomerParentId;
            }

            db.AddInParam("CurrIndexRec", 0);
            // The same mnemonic is passed as both PYZJM and WBZJM further down.
            string PYZJM = PinyinHelper.GetPYString(rtnStore.storeName);
            db.AddInParam("Parid", defaultCustomerParentId);//往来单位类别  
            db.AddInParam("UserCode", rtnStore.storeNo);//往来单位编码          
            db.AddInParam("FullName", rtnStore.storeName);//往来单位名称
            db.AddInParam("Name", rtnStore.storeName);//往来单位简称
            db.AddInParam("Area", 0);//区域

            // The address parts are joined with no separators, in the order province, city,
            // district, street, address; a null part adds nothing.
            string strAddress = order.addProvince + order.addCity + order.addDistrict + order.addStreet + order.addAddr;

            db.AddInParam("Address", strAddress);//联系地址
            db.AddInParam("PostCode", "");//邮政编码
            db.AddInParam("Person", "");//联系人
            db.AddInParam("TaxNumber", "");   //税号
            db.AddInParam("Bank", "");//开户银行
            db.AddInParam("Account", "");//帐号
            db.AddInParam("CreditCount", 0);//信用额度
            db.AddInParam("Artotal00", 0);//应收期初余额
            db.AddInParam("Aptotal00", 0);//应付期初余额
            db.AddInParam("Comment", "");//备注
            db.AddInParam("PYZJM", PYZJM);//拼音助记码
            db.AddInParam("PriceMode", 0);//指定价商品批发价
            db.AddInParam("FirstCheck", 0);//出库是否先检查库存
            db.AddInParam("CreditDays", 0);//默认信用天数
            db.AddInParam("UnitType", 0);//单位类型
            db.AddInParam("Email", "");//电子邮箱
            db.AddInParam("Fax", "");//传真
            db.AddInParam("ID_Card", "");//身份证号
            db.AddInParam("LinkPhone", (String.IsNullOrEmpty(rtnStore.Tel) ? "" : rtnStore.Tel));//联系电话
            db.AddInParam("corporation", "");//法人
            db.AddInParam("ProjectType", 0);//项目类型
            db.AddInParam("scope", "");//经营范围
            db.AddInParam("WBZJM", PYZJM);//五笔助记码
            db.AddInParam("sendway", "");//物流方式
            // The procedure fills these two output parameters with the new TypeID (size 25) and
            // the new Rec (size 11).
            db.AddOutParam("TypeID", DbType.String, 25);//往来单位编码
            db.AddOutParam("nrec", DbType.Int32, 11);//往来单位REC
            db.AddInParam("erec", "");//职员
            db.AddInParam("Flags", 0);//标记
            db.AddInParam("ifStopSale", 0);//是否停用
            db.AddInParam("GSPValidityPeriod", null);//储存GSPProportion 达效期
            db.AddInParam("GMPGSPCode", "");//GMP/GSP证书编号
            db.AddInParam("YfQuota", 0);//银豆抵扣比例
            db.AddInParam("UserRec", 0);//对接CRM员工
            db.AddInParam("YsTotal00", 0);//应收余额
            db.AddInParam("YFTotal00", 0);//应付余额
            db.AddInParam("ckdz", "");//仓库地址
            db.AddInParam("WebUniCode", null);//统一社会信用代码
            db.AddInParam("JSBrec", 0);//结算对象
            db.AddInParam("posid", 0); //POSID
            // Every parameter above has to be registered before this call, since the procedure
            // reads them all by name.
            db.ExecProc("Gp_InsertB");
            db.GetOutParamValue<string>("TypeID");
            // Only nrec is kept, and it becomes the returned ErpId.
            int btypeRec = db.GetOutParamValue<int>("nrec");
            // Parameters are cleared before the Rec check, so the shared db carries none of them
            // into its next query, whether or not the insert worked.
            db.ClearParam();

            // A Rec of zero or less means no customer was created.
            if (btypeRec <= 0) return null;

            rtnStore.ErpId = btypeRec.ToString();

            return rtnStore;
        }

        /// <summary>
        /// Checks that a non-deleted leaf customer with item.userCode exists, leaving out type ids
        /// that start with '9'. It returns false only when a table comes back with zero rows; a
        /// null table gives true.
        /// </summary>
        private bool GetBtypeByInfo(IDataBase db, Model.APIResult.OrderIndexResult item)
        {
            bool isRet = true;
            //去btype 表查询客户基础信息            
            StringBuilder sb = new StringBuilder();
            sb.Append("SELECT ");
            sb.Append("a.Rec,a.typeId " );
            sb.Append("From  " );
            sb.Append("btype a  " );
            sb.Append("WHERE a.sonnum=0  " );
            sb.Append("and a.deleted=0  " );
            sb.Append("And (Left(a.typeid,1) <> '9') ");
            sb.Append("AND a.UserCode=@userCode");

            db.AddInParam("userCode", item.userCode);

            DataTable dtCus = db.GetDataTable(sb.ToString());

            if (dtCus != null && dtCus.Rows.Count <= 0)
                return false;

            return isRet;
        }

        /// <summary>
        /// Returns a table holding the non-deleted leaf customer with the highest Rec, leaving out
        /// type ids that start with '9', or null when no row is found.
        /// </summary>
        private DataTable GetBtypeByRec(IDataBase db)
        {

            DataTable dtRet = null;
            //去btype 表查询客户基础信息            
            StringBuilder sb = new StringBuilder();
            sb.Append("SELECT ");
            sb.Append("TOP 1 a.Rec,a.typeId ");
            sb.Append("From  ");
            sb.Append("btype a  ");
            sb.Append("WHERE a.sonnum=0  ");
            sb.Append("and a.deleted=0  ");
            sb.Append("And (Left(a.typeid,1) <> '9') ");
            sb.Append("ORDER BY a.Rec DESC ");

            DataTable dtCus = db.GetDataTable(sb.ToString());

            if (dtCus != null && dtCus.Rows.Count > 0)
                return dtCus;

            return dtRet;
        }

        /// <summary>
        /// Pages the customer relations of query.shopId joined to their scope log, applies the
        /// optional dicWhere filters, and writes the totals back onto query.
        /// </summary>
        public override QueryListResult<RaldalinCustomerScopeLog> GetSyncedCustomerScopeList(IDataBase db, QueryPageParam query)
        {
            var sb = new System.Text.StringBuilder();


            // The keyword matches UserCode exactly or FullName as a substring, so "abc" is bound
            // as "%abc%".
            if (query.dicWhere.TryGetValue("keyword", out string keyword))
            {
                if (!string.IsNullOrWhiteSpace(keyword))
                {
                    sb.Append(" and (b.UserCode=@ErpUserCode or b.FullName like @ErpFullName)");

                    db.AddInParam("ErpUserCode", keyword);
                    db.AddInParam("ErpFullName", "%" + keyword + "%");
                }
            }
            if (query.dicWhere.TryGetValue("selectType", out string selectType))
            {
                if (!string.IsNullOrWhiteSpace(selectType))
                {
                    // selectType "1" keeps customers that have a scope log row, "2" keeps those
                    // without one, and any other value adds no filter.
                    switch (selectType)
                    {
                        case "1":
                            sb.Append(" and qpcf.Id is not null");
                            break;
                        case "2":
                            sb.Append(" and qpcf.Id is null");
                            break;
                        default:
                            break;
                    }
                }
            }
            if (query.dicWhere.TryGetValue("parID", out string parID))
            {
                if (!string.IsNullOrWhiteSpace(parID))
                {
                    db.AddInParam("parID", parID);
                    // This is a prefix match on the parent class: for parID "00001" the clause
                    // becomes left(b.parid,5)=@ParID, which takes every customer whose parid
                    // starts with those five characters.
                    sb.Append(string.Format(" and left(b.parid,{0})=@ParID", parID.Length));
                }
            }


            if (query.dicWhere.TryGetValue("syncState", out string syncState))
            {
                if (!string.IsNullOrWhiteSpace(syncState))
                {
                    var syncStateInt = syncState.ToInt32IfNullOrEmpty();
                    db.AddInParam("syncState", syncStateInt);

                    // A syncState of 0 selects customers with no log row at all, and any other
                    // value must equal the log's SyncState.
                    if (syncStateInt == 0)
                        sb.Append(" and qpcf.Id is null");
                    else
                        sb.Append(" and qpcf.SyncState=@syncState");
                }
                else
                {
                    // When syncState is blank or absent, rows whose SyncState is 2 are hidden and
                    // customers with no log row are kept.
                    sb.Append(" and (qpcf.Id is null or qpcf.SyncState<>2)");
                }
            }
            else
            {
                sb.Append(" and (qpcf.Id is null or qpcf.SyncState<>2)");
            }
            // {0} receives the collected clauses, each beginning with " and", so an empty builder
            // leaves only the shop condition.
            string sql = string.Format(@"select 
                                qp.Id,
                                qp.ShopId,
                                qp.ErpBtypeID as ErpCustomerId,
                                b.UserCode  as ErpCustomerNo,
                                b.FullName as  ErpCustomerName,
                                qp.EcShopStoreID as EcShopCustomerId,
                                qpcf.ScopeInfo,
                                qpcf.SyncState,
                                qpcf.ErrorMsg,
                                qpcf.CreateTime,
                                qpcf.UpdateTime
                                from RaldalinCustomerRelations qp
                                INNER JOIN btype b on b.rec = qp.ErpBtypeID and qp.shopID=@ShopId
                                 LEFT JOIN RaldalinCustomerScopeLog qpcf on qpcf.ErpCustomerId=qp.ErpBtypeID and qpcf.ShopId=@ShopId
                                where qp.shopID=@ShopId {0}", sb);
            // @ShopId is used three times in the SQL and is bound once, before the paging call.
            db.AddInParam("ShopId", query.shopId);

            int rowCount = 0, pageCount = 0;
            db.PageSize = query.pageSize;
            db.AddSelect("(" + sql + ")y", "y.Id");
            var dt = db.GetResultToTable(query.pageIndex, out rowCount, out pageCount);
            var list = dt.ToEntitiyList<RaldalinCustomerScopeLog>();
            // The counts are also written onto query, so a caller holding query sees them without
            // reading the result.
            query.rowCount = rowCount;
            query.pageCount = pageCount;
            return new QueryListResult<RaldalinCustomerScopeLog>()
            {
                list = list,
                count = rowCount,
                pagecount = pageCount,
                pageindex = query.pageIndex,
                pagesize = query.pageSize
            };
        }

        /// <summary>
        /// Pages non-deleted leaf lbtype rows with their LAType name, mapping LAType code '001' to
        /// 1, '002' to 2 and any other code to 3. No dicWhere filters are applied.
        /// </summary>
        public override QueryListResult<ErpScopeDto> GetScopeList(IDataBase db, QueryPageParam query)
        {
            string sql = @"
                    select a.FullName as Name,b.FullName as lAName,a.rec,
                    case b.code when '001' then 1 when '002' then 2 else 3 end as [type]
                    from lbtype a
                    inner join LAType b on a.LARec = b.Rec
                    where b.rec>0 and a.DELETED=0 and a.sonnum=0";

            int rowCount = 0, pageCount = 0;
            db.PageSize = query.pageSize;
            db.AddSelect("(" + sql + ")y", "y.rec");
            var dt = db.GetResultToTable(query.pageIndex, out rowCount, out pageCount);
            var list = dt.ToEntitiyList<ErpScopeDto>();

            return new QueryListResult<ErpScopeDto>()
            {
                list = list,
                count = rowCount,
                pagecount = pageCount,
                pageindex = query.pageIndex,
                pagesize = query.pageSize
            };
        }

        /// <summary>
        /// Gets one page of scope rows from RALDALIN_GetUnSyncCustomerScopeList, passing bRec and
        /// parId from dicWhere and fixed empty or -1 values for the other filters.
        /// </summary>
        public override QueryListResult<RaldalinCustomerScopeLog> GetUnSyncCustomerScopeList(IDataBase db, QueryPageParam query)
        {
            string parId = "";
            string bRec = "";
            // When dicWhere is null, ?. skips both lookups and each value stays "". When dicWhere
            // exists but lacks a key, TryGetValue sets that value to null.
            query.dicWhere?.TryGetValue("bRec", out bRec);
            query.dicWhere?.TryGetValue("parId", out parId);
            db.AddInParam("Parid", parId);
            db.AddInParam("usercode", "");
            db.AddInParam("fullname", "");
            db.AddInParam("seletType", "");
            db.AddInParam("syncState", -1);
            db.AddInParam("page", query.pageIndex);
            db.AddInParam("pageSize", query.pageSize);
            db.AddInParam("shopId", query.shopId);
            db.AddInParam("bRec", bRec);
            DataSet ds = db.GetDataSetByProc("RALDALIN_GetUnSyncCustomerScopeList");
            // The procedure's second result set holds the total row count in its first cell, and
            // the page count is derived from that total and pageSize.
            int total = ds.Tables[1].Rows[0][0].ToString().ToInt32IfNull();
            int page = Infrastructure.pageHelper.getPageCount(total, query.pageSize);
            List<RaldalinCustomerScopeLog> list = ds.Tables[0].ToEntitiyList<RaldalinCustomerScopeLog>();
            return new QueryListResult<RaldalinCustomerScopeLog>()
            {
                list = list,
                count = total,
                pagecount = page,
                pageindex = query.pageIndex,
                pagesize = query.pageSize
            };
        }

        /// <summary>
        /// Calls the same procedure, filtered by bRec = erpId, for page 1 with up to 1000 rows. It
        /// returns the first row, or null when the list is null or empty.
        /// </summary>
        public override RaldalinCustomerScopeLog GetCustomerScopeInfoByErpId(IDataBase db, int shopId, string erpId)
        {
            db.AddInParam("Parid", "");
            db.AddInParam("usercode", "");
            db.AddInParam("fullname", "");
            db.AddInParam("seletType", "");
            db.AddInParam("syncState", -1);
            db.AddInParam("page", 1);
            db.AddInParam("pageSize", 1000);
            db.AddInParam("shopId", shopId);
            db.AddInParam("bRec", erpId);
            DataSet ds = db.GetDataSetByProc("RALDALIN_GetUnSyncCustomerScopeList");
            List<RaldalinCustomerScopeLog> list = ds.Tables[0].ToEntitiyList<RaldalinCustomerScopeLog>();
            if (list == null || list.Count <= 0)
                return null;
            return list[0];
        }

        /// <summary>
        /// Looks up by UserCode like GetErpBtypeByUserCode, but fills EtypeID from employee.Rec
        /// instead of employee.typeId and reads the row through GetEntity.
        /// </summary>
        public override BtypeInfo GetErpBtypeByEcShopUserCode(IDataBase db, int shopID, string userCode)
        {
            string eb2bSql = $@"
                       select 
                            a.typeId as btypeid,
                            a.UserCode as busercode,
                            a.FullName as bfullname,
                            a.soncount as Soncount,
                            a.parid,
                            a.Rec as Brec, 
                            b.Rec as EtypeID  
                    from btype a
                    left join employee b on a.ERec=b.REC
                    where a.UserCode=@userCode and a.deleted=0 and a.soncount=0; ";
            db.AddInParam("userCode", userCode);

            return db.GetEntity<BtypeInfo>(eb2bSql);
        }
    }
}
