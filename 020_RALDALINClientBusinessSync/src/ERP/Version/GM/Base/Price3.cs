/*
 * Manages which ERP customers take part in price tracking for a shop, and reads the tracked
 * prices. Candidate customers are listed by excluding those already in
 * RaldalinCustomerPriceTrackSelect, and AddSyncCustomerPriceTrack inserts the chosen ids into that
 * table. GetDeletePriceTrack later uses the same table to decide which tracked prices belong to
 * selected customers. GetPriceTrack calls one of two stored procedures, chosen by a shop config
 * entry, and passes its page through GMPriceHelper.GetTracePriceByCfg. Each query method registers
 * its parameters on the given db before executing, so one db instance must be used throughout a
 * call.
 */
namespace RALDALIN.Client.Business.Sync.ERP.Version.GM.Base
{
    using global::RALDALIN.Client.Business.Sync.ERP.Interface;
    using global::RALDALIN.Client.Infrastructure;
    using global::RALDALIN.Client.Infrastructure.DataBase;
    using global::RALDALIN.Client.Infrastructure.Extension;
    using global::RALDALIN.Client.Model;
    using System;
    using System.Collections.Generic;
    using System.Data;
    using System.Linq;
    using System.Web;

    /// <summary>
    ///  price business class.
    /// </summary>
    public class Price3 : IPrice3
    {
        #region Get  Unsync BType Price

        /// <summary>
        /// Get unsync Btype list.
        /// </summary>
        /// <param name="db">db database</param>
        /// <param name="shopId">shopId of shop</param>
        /// <param name="pageIndex">index of page</param>
        /// <param name="pageSize">size of page"</param>
        /// <param name="pareId">pareId is parent id</param>
        /// <param name="keyword">keyword</param>
        /// <returns>result list of btypes</returns>
        public override QueryListResult<BtypeInfo> GetUnPriceTrackBtypeList(IDataBase db, int shopId, int pageIndex, int pageSize, string pareId, string keyword)
        {
            // Local variable,store string of where.
            string where = "";

            // If Id is equal null,then set value of id.
            if (pareId.IsNullOrEmpty())
            {
                // An empty parent id falls back to this fixed value, so the ParId filter below is
                // applied in every case.
                pareId = "00000";
            }

            // Equals pareId,then set value of where.
            db.AddInParam("pareId", pareId);
            where = " and ParId = @pareId ";

            // If keyName is not null,then get will set keywords.
            if (!keyword.IsNullOrEmpty())
            {
                db.AddInParam("keyword", keyword);
                where += " and fullname like '%'+@keyword+'%'";
            }

            // Only client records (isclient=1) that are not deleted and not already selected for
            // this shop are returned. shopId is formatted into the text, while the parent and
            // keyword come in as parameters.
            string btype = string.Format(@"select typeid BtypeID,parid ParID,soncount Soncount,usercode BUserCode,fullname BFullName 
                                 from btype a 
                                 where isclient=1 AND a.deleted =0 AND 
                                  not exists(select erpCustomerId from RaldalinCustomerPriceTrackSelect where a.typeid=erpCustomerId and shopId = {0}) {1} ", shopId, where);

            int rowCount;
            int pageCount;
            db.PageSize = pageSize;
            db.AddSelect("(" + btype + ")y", "y.BtypeID");
            DataTable dt = db.GetResultToTable(pageIndex, out rowCount, out pageCount);
            return new QueryListResult<BtypeInfo>()
            {
                list = dt.ToEntitiyList<BtypeInfo>(),
                count = rowCount,
                pagecount = pageCount,
                pageindex = pageIndex,
                pagesize = pageSize
            };
        }

        /// <summary>
        /// Add synced customer to preTrack.
        /// </summary>
        /// <param name="db">db database</param>
        /// <param name="shopId">shopId of shop</param>
        /// <param name="bIds">bIds is ids array</param>
        public override bool AddSyncCustomerPriceTrack(IDataBase db, int shopId, string bIds)
        {
            // Rows are copied from btype for every typeid named in the comma-separated bIds. Both
            // sides are wrapped in commas so only whole ids match: with bIds "001,0020", typeid
            // "001" matches ",001,", but typeid "002" does not, since ",002," is absent from
            // ",001,0020,".
            string sqlText = @"insert into RaldalinCustomerPriceTrackSelect (erpCustomerId, erpCustomerNo, ErpCustomerName, shopId) 
            select typeid, usercode, fullname,{0} from btype where CHARINDEX(',' + typeid + ',', ',' + '{1}' + ',') > 0";
            // Null becomes an empty list, and single quotes are doubled so the text stays one SQL
            // string literal; the bool result is whatever db.ExecSQL reports.
            sqlText = string.Format(sqlText, shopId, (bIds ?? string.Empty).Replace("'", "''"));
            return db.ExecSQL(sqlText);
        }

        #endregion

        #region Get Unsync Price Track

        /// <summary>
        /// Get price.
        /// </summary>
        /// <param name="db">db of database</param>
        /// <param name="keyword">keyword</param>
        /// <param name="cfg">cfg</param>
        /// <param name="pageCurrent">current page</param>
        /// <param name="pageSize">size of page</param>
        /// <returns>result result of RaldalinPriceTrace</returns>
        public override QueryListResult<RaldalinPriceTrace> GetPriceTrack(IDataBase db, string keyword, RaldalinConfig cfg, int pageCurrent, int pageSize)
        {
            QueryListResult<RaldalinPriceTrace> result = new QueryListResult<RaldalinPriceTrace>()
            {
                pageindex = pageCurrent,
                pagesize = pageSize
            };

            // All five parameters are sent to whichever procedure is chosen below; isPart is fixed
            // at 1.
            db.AddInParam("shopId", cfg.shopID);
            db.AddInParam("keyword", keyword);
            db.AddInParam("isPart", 1);
            db.AddInParam("pageIndex", pageCurrent);
            db.AddInParam("pageSize", pageSize);

            // sqlserver returns two tables. one is data, the other is counts. 
            DataSet ds = null;

            // The sync source comes from the shop's ExtInfo entry keyed by PRICETRACKCUSTOMER. A
            // missing list, entry or value defaults to Ess, and only an exact Crm value switches
            // to the agreement price procedure.
            var pTraceCustomer = cfg.ExtInfo?.Find(x => x.KeyWord == EnumIdentification.PRICETRACKCUSTOMER.ToString());
            var hasSetErpConfig = pTraceCustomer?.KeyValue;
            hasSetErpConfig = hasSetErpConfig ?? PriceTrackSyncSourceEnum.Ess.ToString();
            if (hasSetErpConfig == PriceTrackSyncSourceEnum.Crm.ToString())
            {
                ds = db.GetDataSetByProc("Raldalin_GetCustomerAgreementPricePageList");
            }
            else
            {
                ds = db.GetDataSetByProc("Raldalin_GetPriceTrackPageList");
            }
            // With no data set, the result keeps only the page index and size, with no list and
            // zero count.
            if (ds == null || ds.Tables == null || ds.Tables.Count == 0)
            {
                return result;
            }

            List<RaldalinPriceTrace> list = ds.Tables[0].ToEntitiyList<RaldalinPriceTrace>();

            // The procedure is expected to return the total as the single value of a second table;
            // that value goes through ToInt32IfNull with default 0.
            int count = ds.Tables[1].Rows[0][0].ToInt32IfNull(0);

            result.list = list;
            result.count = count;

            // The filled page is handed to GMPriceHelper together with cfg, and its return value
            // replaces the result.
            result = GMPriceHelper.GetTracePriceByCfg(db, cfg, result);

            return result;
        }

        /// <summary>
        /// Get delete  price track list.
        /// </summary>
        /// <param name="db">db datatbase</param>
        /// <param name="keyword">keyword</param>
        /// <param name="cfg">configuration</param>
        /// <param name="pageCurrent">current page</param>
        /// <param name="pageSize"> size of page</param>
        /// <returns>the result of RaldalinPriceTrace</returns>
        public override QueryListResult<RaldalinPriceTrace> GetDeletePriceTrack(IDataBase db, string keyword, RaldalinConfig cfg, int pageCurrent, int pageSize)
        {
            string keywords = "";
            if (!string.IsNullOrEmpty(keyword))
            {
                // The keyword clause is added only when the keyword is non-empty; @keyword is
                // registered below either way.
                keywords = " and(P.PFullName like '%'+@keyword+'%' or b.bFullName like '%'+@keyword+'%')";
            }
            // Selects tracked prices for this shop whose customer and product are both linked to
            // the shop but have no matching xw_P_PriceFollow row for that unit and type. The
            // customer must be selected for tracking directly or through an ancestor, found by
            // comparing erpCustomerId with the start of ParId: selected id "00001" matches ParId
            // "0000100003". Price and UpdateTime are returned as -1, and stored prices -1 to -4
            // are left out.
            string detailOrder = $@"
              select -1 as Price,raldalin.ErpBtypeId,raldalin.ErpBtypeName,raldalin.ErpProductID,raldalin.ErpProductName,
                 raldalin.storeId,raldalin.SkuId,d.OwnerID as SkuOwnerId, d.EcShopProductID as ProductID,b.bFullName as storeName,-1 as UpdateTime,
                pu.Unit1 as erpunit,pu.Ordid as erpunitId
                   from RaldalinPriceTrace raldalin
                    left join btype b on b.brec=raldalin.ErpBtypeId
                    left join ptype p on p.prec=raldalin.ErpProductID
                    left join xw_PtypeUnit pu on p.ptypeid=pu.ptypeid  and raldalin.ErpUnitId=pu.Ordid
                    left join RaldalinCustomerRelations c on b.brec=c.ErpBtypeID and c.shopId={cfg.shopID}
                    left join RaldalinProductRelations  d on p.prec=d.ErpProductID and d.shopId={cfg.shopID}
                  where   
		 
                  b.brec=raldalin.ErpBtypeId and p.prec=raldalin.ErpProductID
		          and p.prec=d.ErpProductID and b.brec=c.ErpBtypeID 
                  and Not Exists (
                   select  a.BtypeID from  xw_P_PriceFollow a where a.BtypeID=b.btypeid and a.PtypeID=p.PtypeID and a.unitId=raldalin.ErpUnitId and a.PRTypeId='0007'
                   )
                  and  EXISTS(  select ID from RaldalinCustomerPriceTrackSelect where ( erpCustomerId=b.btypeId or erpCustomerId=LEFT(b.ParId,len(erpCustomerId)) ) and shopId={cfg.shopID})
                  and raldalin.Price not in (-1,-2,-3,-4)
                  and raldalin.shopId={cfg.shopID}  {keywords}";

            int rowCount;
            int pageCount;
            // All columns of subquery y are returned, and the page is keyed on y.ErpProductID.
            db.ColumnNames = "*";
            db.PageSize = pageSize;
            db.AddSelect("(" + detailOrder + ")y ", "y.ErpProductID");
            db.AddInParam("keyword", keyword);
            DataTable dt = db.GetResultToTable(pageCurrent, out rowCount, out pageCount);

            return new QueryListResult<RaldalinPriceTrace>
            {
                list = dt.ToEntitiyList<RaldalinPriceTrace>(),
                pagesize = pageSize,
                count = rowCount,
                pagecount = pageCount
            };
        }

        #endregion
    }
}
