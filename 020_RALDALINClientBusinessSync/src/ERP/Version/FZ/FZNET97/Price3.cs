/*
 * Narrows the price-trace listing to customers chosen for the shop. The query is the same
 * watermark-based head-office price listing as in the Price class, with one extra condition: the
 * customer, or one of its parent categories, must be selected in RaldalinCustomerPriceTrackSelect.
 * Pages are ordered by trace id instead of product id.
 */
using RALDALIN.Client.Business.Sync.ERP.Version.FZ.S_II_topPlus88;
using RALDALIN.Client.Business.Sync.RALDALIN;
using RALDALIN.Client.Infrastructure.DataBase;
using RALDALIN.Client.Infrastructure.Extension;
using RALDALIN.Client.Model;
using System;
using System.Linq;
using System.Text;

namespace RALDALIN.Client.Business.Sync.ERP.Version.FZ.FZNET97
{
    /// <summary>
    /// 价格方案2.0版
    /// </summary>
    public class Price3 : ERP.Version.FZ.S_II_topPlus88.Price3
    {
        /// <summary>
        /// Same as the base price listing, but only customers whose own id or a parent category
        /// appears in RaldalinCustomerPriceTrackSelect for the shop are included.
        /// </summary>
        public override QueryListResult<RaldalinPriceTrace> GetPriceTrack(IDataBase db, string keyword, RaldalinConfig cfg, int pageCurrent, int pageSize)
        {
            db.AddInParam("sid", cfg.Srec);
            string Branchid = db.GetString("select top 1 BranchID from Branch where zongbu=1");
            //获取最大更新时间
            long updateTime = new RaldalinPriceTraceDal().GetPriceTraceMaxTime(db, cfg.shopID);
            string searchDate = "";
            if (!string.IsNullOrEmpty(keyword))
            {
                searchDate = " and (p.fullname like '%'+@keyword+'%' or b.fullname like '%'+@keyword+'%')";
                // The keyword must appear in the product or the customer full name, and it is
                // passed as a parameter.
                db.AddInParam("keyword", keyword);
            }
            //电商只启用客户类别的才同步
            string priceTrackClass = string.Format(@" and exists(
                                 select ID from RaldalinCustomerPriceTrackSelect where (erpCustomerId = b.typeid or erpCustomerId = LEFT(b.ParId, len(erpCustomerId)) ) and shopId = {0}
                                )", cfg.shopID);
            // The selection check compares a stored id with the customer's own typeid, or with the
            // prefix of its ParId of the same length, so a selected category covers every customer
            // beneath it. Example: a stored id of 00001 matches a customer whose ParId is
            // 0000100002, because its first five characters are 00001. Rows still need an update
            // time above the watermark, or a missing trace, to appear.
            string sql = string.Format(@"
              select a.ErpBtypeId,a.Price,a.ErpBtypeName,a.ErpProductID,a.ErpProductNo,a.storeId,a.storeName,a.UpdateTime,a.ErpUnit,
                 (a.ErpProductName+iSNULL(d.ErpColorName,'')+ISNULL(d.ErpSizeName,'')) as ErpProductName,
				d.EcShopSkuID as skuId,d.OwnerID as SkuOwnerId,
                d.EcShopProductID as ProductID,d.shopId,a.EcShopSkuNo,a.EcShopSkuName,
				isnull(( select top 1 Id from RaldalinPriceTrace where skuId=d.EcShopSkuID and ErpBtypeId=a.ErpBtypeId and shopId={0} ),0) as id
              from ( 
                    select 
                    a.SalePrice as Price,b.Rec as ErpBtypeId,b.FullName as ErpBtypeName,p.Rec as ErpProductID,p.usercode as ErpProductNo,p.Unit1 as ErpUnit,
                    P.FullName as ErpProductName,c.EcShopStoreID as storeId,b.FullName as storeName,convert(bigint,a.RaldalinUpdateTime) UpdateTime,
                    d.EcShopSkuNo,d.EcShopSkuName
                    from 
                    PriceTrace a
                    inner join ptype p on a.PtypeID=p.typeId
                    inner join btype b on a.BtypeID=b.typeId
                    inner join RaldalinCustomerRelations c on b.Rec=c.ErpBtypeID and c.shopId={1}
                    inner join RaldalinProductRelations  d on p.rec=d.ErpProductID and d.shopId={2}
                    where b.Rec=c.ErpBtypeID and a.SaleDate IS NOT NULL and a.BranchID='{3}'
                    {4}
                    {5}
                ) a
                INNER JOIN RaldalinProductRelationsDetail  d on a.ErpProductID=d.ErpProductID and d.shopId={6}
                where a.ErpProductID=d.ErpProductID  and d.shopId={7}
               and ( a.UpdateTime>{8}
                    or NOT EXISTS( select Id from RaldalinPriceTrace where skuId=d.EcShopSkuID and ErpBtypeId=a.ErpBtypeId  and shopId={9})
                )", cfg.shopID, cfg.shopID, cfg.shopID, Branchid, searchDate, priceTrackClass, cfg.shopID, cfg.shopID, updateTime, cfg.shopID);
            int recordCount = 0;
            int pageCount = 0;
            db.ColumnNames = "*";
            db.AddSelect("(" + sql + ")y ", "y.ErpProductID");//分页必须要转为临时表，否则无法导出
            // Id holds the existing trace id or 0, so SKU and customer pairs that were never
            // traced sort ahead of those being updated.
            db.SortColumnNames = "Id asc";
            db.PageSize = pageSize;
            // The helper returns one page of the wrapped query and reports the total row and page
            // counts through the out arguments.
            var dt = db.GetResultToTable(pageCurrent, out recordCount, out pageCount);
            return new QueryListResult<RaldalinPriceTrace>
            {
                list = dt.ToEntitiyList<RaldalinPriceTrace>(),
                pagesize = pageSize, count = recordCount, pagecount = pageCount
            };
        }
    }
}
