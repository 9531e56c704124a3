/*
 * Answers this ERP's setup and customer-mapping queries by building SQL through the shared
 * IDataBase helper. It reads customers from ksdak and [客商] and their shop links in
 * RaldalinCustomerRelations. The paged methods follow one sequence: set PageSize, AddSelect with
 * the source and key column, set ColumnNames, add parameters and filters, then call
 * GetResultToTable for rows, total rows and page count. Parameters added with AddInParam stay on
 * db until the next query call, so each method adds them just before running its SQL. GetErpType
 * builds on GetBtypeInfoByBrec, and the order-based GetErpBtypeByEcShopUserId passes to the
 * shop-and-user overload.
 */
using RALDALIN.Client.Business.Sync.ERP.Interface;
using RALDALIN.Client.Infrastructure.DataBase;
using RALDALIN.Client.Infrastructure.Extension;
using RALDALIN.Client.Model;
using RALDALIN.Client.Model.APIResult;
using RALDALIN.Client.Model.QueryParam;
using System;
using System.Collections.Generic;
using System.Linq;

namespace RALDALIN.Client.Business.Sync.ERP.Version.BelvaLix.Base
{
    public class Config : IConfig
    {
        #region 客户分配待分配客户详情
        /// <summary>
        /// KS_ID fills Brec, BtypeID and BUserCode alike, so all three hold the same ksdak key.
        /// </summary>
        public override BtypeInfo GetBtypeInfoByBrec(IDataBase db, string brec)
        {
            string sql = @"select KS_ID as Brec,KS_ID as BtypeID, KS_ID as BUserCode,GSMC as BFullName
                            from ksdak
                            where KS_ID=@brec
                            ";
            db.AddInParam("brec", brec);
            return db.GetEntity<BtypeInfo>(sql);
        }

        /// <summary>
        /// The filter on b._id drops any relation whose customer is missing from [客商], so the LEFT
        /// JOIN behaves like an inner join.
        /// </summary>
        public override List<RaldalinCustomerRelations> GetCustomerCan(IDataBase db, string ErpCustomerNo, string ErpCustomerName, int shopID, int pageCurrent, int pageSize, out int rowCount)
        {
            db.PageSize = pageSize;
            // The shop test sits in the ON clause, so another shop's relation gets a null b and
            // the next filter removes it.
            db.AddSelect($"RaldalinCustomerRelations qc LEFT JOIN [客商] b on b._id=qc.ErpBtypeID and qc.shopID={shopID}", "qc.ErpBtypeID");
            db.AddFilter("b._id is not null");
            db.ColumnNames = "b._id as ErpBtypeID,b.[编号] as ErpBtypeNo,b.[名称] as ErpBtypeName ";

            // A null value becomes "", which gives the pattern '%%' and keeps every non-null code.
            // "A1" gives '%A1%', a substring match.
            db.AddInParam("ErpCustomerNo", ErpCustomerNo ?? "");
            db.AddFilter("b.[编号] like '%'+@ErpCustomerNo+'%'");
            db.AddInParam("ErpCustomerName", ErpCustomerName ?? "");
            db.AddFilter("b.[名称] like '%'+@ErpCustomerName+'%'");

            // reCount receives the page count, which is dropped; only rowCount goes back to the
            // caller.
            int reCount = 0;

            return db.GetResultToTable(pageCurrent, out rowCount, out reCount).ToEntitiyList<RaldalinCustomerRelations>();
        }

        /// <summary>
        /// The procedure takes its parameters by name, so these names must stay in step with
        /// Raldalin_GetUnSyncCustomer.
        /// </summary>
        public override List<RaldalinCustomerRelations> GetCustomerCanNot(IDataBase db, string ErpCustomerNo, string ErpCustomerName, string ReasonType, int shopID, int pageCurrent, int pageSize, out int rowCount)
        {
            // Null and empty both become "", so the procedure gets a string and never a null for
            // these two.
            db.AddInParam("ErpBtypeNo", string.IsNullOrEmpty(ErpCustomerNo) ? "" : ErpCustomerNo);
            db.AddInParam("ErpBtypeName", string.IsNullOrEmpty(ErpCustomerName) ? "" : ErpCustomerName);
            db.AddInParam("page", pageCurrent);
            db.AddInParam("pageSize", pageSize);
            db.AddInParam("shopId", shopID);
            db.AddInParam("ReasonType", ReasonType);

            // Table 0 holds the rows of the page, and table 1 holds a single cell with the total
            // row count.
            var ds = db.GetDataSetByProc("Raldalin_GetUnSyncCustomer");
            // When no DataSet comes back, the count stays 0 and the result is an empty list.
            rowCount = 0;
            if (ds != null && ds.Tables.Count > 0)
            {
                rowCount = ds.Tables[1].Rows[0][0].ToString().ToInt32IfNull();
                return ds.Tables[0].ToEntitiyList<RaldalinCustomerRelations>();
            }
            else
            {
                return new List<RaldalinCustomerRelations>();
            }
        }
        #endregion

        /// <summary>
        /// parid and onlyType are not used; every ksdak row is paged. A fixed Soncount of 0 and
        /// ParID of '0' make each customer a top-level entry with no children.
        /// </summary>
        public override PageResult<List<BtypeInfo>> GetBtypeInfoPageListByParID(IDataBase db, QueryPageParam queryParam, string parid, bool onlyType)
        {
            db.AddSelect(@" ksdak ", "KS_ID");
            db.ColumnNames = @"KS_ID as Brec,KS_ID as BtypeID, KS_ID as BUserCode,GSMC as BFullName,0 as Soncount,'0' as ParID";
            db.PageSize = queryParam.pageSize;

            int rowCount = 0;
            int pageCount = 0;

            // pageIndex selects the page, and pageCount comes back from the helper together with
            // the row count.
            var dt = db.GetResultToTable(queryParam.pageIndex, out rowCount, out pageCount);
            PageResult<List<BtypeInfo>> result = new PageResult<List<BtypeInfo>>()
            {
                data = dt.ToEntitiyList<BtypeInfo>(),
                pageCount = pageCount,
                pageSize = queryParam.pageSize,
                rowCount = rowCount
            };


            return result;
        }

        #region 客户分配待分配客户详情

        /// <summary>
        /// No query is run; a fixed employee with Erec "0" is returned for any input.
        /// </summary>
        public override EtypeInfo GetEmployeeInfoByErec(IDataBase db, string erec)
        {
            return new EtypeInfo() { Erec = "0" };
        }
        #endregion

        /// <summary>
        /// The ERP customer is found through the relation whose EcShopStoreID equals userId within
        /// the given shop.
        /// </summary>
        public override BtypeInfo GetErpBtypeByEcShopUserId(IDataBase db, int shopID, string userId)
        {
            // The relation lookup goes to the raldalin_sys_data database by full name; top(1) keeps
            // one mapping even if a shop user is bound to several ERP customers.
            string sql = @"  
                    select KS_ID as btypeid,KS_ID as busercode,GSMC as bfullname   
                    from KSDAK where KS_ID in (
                   select top(1) ErpBtypeID from raldalin_sys_data..RaldalinCustomerRelations where EcShopStoreID=@userid  and shopID=@shopID
                ) ";
            db.AddInParam("userid", userId);
            db.AddInParam("shopID", shopID);

            return db.GetDataTable(sql).ToEntity<BtypeInfo>();
        }
        /// <summary>
        /// config is not read; only order.userID is used as the shop user id.
        /// </summary>
        public override BtypeInfo GetErpBtypeByEcShopUserId(IDataBase db, RaldalinConfig config, int shopId, OrderIndexResult order)
        {
            BtypeInfo btype = GetErpBtypeByEcShopUserId(db, shopId, order.userID);//自动绑定在ecshopid里面
            return btype;
        }

        /// <summary>
        /// The body is empty, so no relations are deleted for the shop.
        /// </summary>
        public override void GetErpDeleteRaldalinCustomerRelations(IDataBase db, int shopId)
        {
        }

        /// <summary>
        /// The result is null when cfg.Brec matches no customer or when the customer's Soncount is
        /// nonzero. Otherwise it carries the customer id, with DTypeId and STypeId left as empty
        /// strings.
        /// </summary>
        public override RaldalinConfigErp GetErpType(IDataBase db, RaldalinConfig cfg)
        {
            var erpcfg = new RaldalinConfigErp();

            var btype = GetBtypeInfoByBrec(db, cfg.Brec);
            if (btype == null || btype.Soncount != 0)
                return null;

            erpcfg.BTypeId = btype.BtypeID;
            erpcfg.DTypeId = "";

            erpcfg.STypeId = "";

            return erpcfg;
        }

        /// <summary>
        /// A fixed warehouse with Krec "0" is returned, and the database is not queried.
        /// </summary>
        public override KtypeInfo GetKtypeInfoByKrec(IDataBase db, string krec)
        {
            return new KtypeInfo() { Krec = "0" };
        }

        /// <summary>
        /// Gives the same fixed warehouse whatever ktypeid is passed.
        /// </summary>
        public override KtypeInfo GetKtypeInfoByKTypeID(IDataBase db, string ktypeid)
        {
            return new KtypeInfo() { Krec = "0" };
        }

        public override List<PtypeInfo> GetPtypeInfoListByParID(IDataBase db, string parid)
        {
            // Always returns an empty list.
            return new List<PtypeInfo>();
        }


        #region 客户分配记录
        /// <summary>
        /// Pages every [客商] customer with its relation for query.shopId, and writes the page count
        /// and row count back onto query.
        /// </summary>
        public override List<RaldalinCustomerRelations> GetRaldalinCustomerRelations(IDataBase db, QueryPageParam query)
        {
            string ErpNo = null;
            // dicWhere is dereferenced directly here, so it must not be null. A missing key leaves
            // the value null.
            query.dicWhere.TryGetValue("ErpNo", out ErpNo);

            string ErpName = null;
            query.dicWhere.TryGetValue("ErpName", out ErpName);

            string RelationsType = null;
            query.dicWhere.TryGetValue("RelationsType", out RelationsType);

            db.PageSize = query.pageSize;
            // Joining from [客商] keeps customers that have no relation; their qc columns come back
            // null.
            db.AddSelect($"[客商] b LEFT JOIN RaldalinCustomerRelations qc on b._id=qc.ErpBtypeID and qc.shopID={query.shopId}", "b._id");
            // "1" keeps linked customers and "2" keeps unlinked ones. Any other value, or none,
            // keeps both.
            if (RelationsType == "1")
            {
                db.AddFilter("qc.ID is not null");
            }
            else if (RelationsType == "2")
            {
                db.AddFilter("qc.ID is null");
            }

            db.ColumnNames = "qc.ID,qc.EcShopStoreID,qc.EcShopStoreNo,qc.EcShopStoreName,b._id as ErpBtypeID,b.[编号] as ErpBtypeNo,b.[名称] as ErpBtypeName,qc.CreateTime,qc.IsEcDelete";
            // Code and name filters are added only when a value is given. Both are substring
            // matches.
            if (!string.IsNullOrEmpty(ErpNo))
            {
                db.AddInParam("ErpNo", ErpNo);
                db.AddFilter("b.[编号] like '%'+@ErpNo+'%'");
            }
            if (!string.IsNullOrEmpty(ErpName))
            {
                db.AddInParam("ErpName", ErpName);
                db.AddFilter("b.[名称] like '%'+@ErpName+'%'");
            }

            int rowCount;
            int pageCount;
            var resultList = db.GetResultToTable(query.pageIndex, out rowCount, out pageCount).ToEntitiyList<RaldalinCustomerRelations>();
            query.pageCount = pageCount;
            query.rowCount = rowCount;
            return resultList;

        }
        #endregion
    }
}
