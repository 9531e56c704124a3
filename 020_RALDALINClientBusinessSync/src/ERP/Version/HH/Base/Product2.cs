using RALDALIN.Client.Model;
using System;
using System.Collections.Generic;
using System.Linq;
using RALDALIN.Client.Business.Sync.ERP.Interface;
using RALDALIN.Client.Infrastructure.Extension;
using System.Data;
using RALDALIN.Client.Infrastructure;
using RALDALIN.Client.Model.Price;
using RALDALIN.Client.Infrastructure.DataBase;
using RALDALIN.Client.Business.Sync.ERP;

namespace RALDALIN.Client.Business.Sync.ERP.Version.HH.Base
{
    /// <summary>
    /// Product selection and the listing of unsynced products for the shop.
    /// </summary>
    public class Product2 : IProduct2
    {

        public override QueryListResult<RaldalinProductRelations> GetAddProduct(IDataBase db, RaldalinConfig raldalinConfig, int pageIndex, int pageSize)
        {
            Product productBase = new Product
            {
                CurrentShopId = raldalinConfig.shopID
            };
            db.AddInParam("shopId", raldalinConfig.shopID.ToString());
            // Price types that are not mapped fall back to entry 0, which assumes PriceTypeTest
            // always contains key 0.
            db.AddInParam("PriceField", productBase.PriceTypeTest.ContainsKey(raldalinConfig.PriceType) ? productBase.PriceTypeTest[raldalinConfig.PriceType] : productBase.PriceTypeTest[0]);
            db.AddInParam("MktPriceField", productBase.PriceTypeTest.ContainsKey(raldalinConfig.MktPriceType) ? productBase.PriceTypeTest[raldalinConfig.MktPriceType] : productBase.PriceTypeTest[0]);
            db.AddInParam("costPriceField", "-");
            db.AddInParam("uploadType", 2);
            db.AddInParam("pageIndex", pageIndex);
            db.AddInParam("size", pageSize);
            DataTable dt = db.GetDataTableByProc("Raldalin_GetUnSyncProduct");
            // The result is not paged here. count is the size of this page and pagecount is fixed
            // at 1.
            List<RaldalinProductRelations> list = new Product().GetVolumeAndWeight(db, raldalinConfig, raldalinConfig.shopID, dt);
            return new QueryListResult<RaldalinProductRelations>
            {
                list = list,
                count = list.Count,
                pagecount = 1,
                pageindex = pageIndex,
                pagesize = pageSize
            };
        }

        public override QueryListResult<PtypeInfo> GetPtypeList(IDataBase db, int shopId, int pageIndex, int pageSize, string pareId, string keyword)
        {
            string sql = "";
            // An empty parent id means the top-level category "00000".
            if (pareId.IsNullOrEmpty())
            {
                pareId = "00000";
            }
            sql = " and ParId = @pareId and  a.deleted=0 and a.isStop=0  ";
            db.AddInParam("pareId", pareId);
            if (!keyword.IsNullOrEmpty())
            {
                sql += " and pfullname like '%'+@keyword+'%'";
                db.AddInParam("keyword", keyword);
            }

            // Excludes products already selected for this shop. shopId is an int, so it is
            // formatted into the SQL directly.
            var temp1 = string.Format(@"select ptypeid as PtypeID,ParId as ParID,psonnum as Soncount,pname,pfullname as PFullName,pusercode as PUserCode from ptype a where not exists(select erpproductid from RaldalinProductSelect where a.ptypeid = erpProductId and shopId = {0}) {1} ", shopId, sql);
            int rowCount = 0, pageCount = 0;
            db.PageSize = pageSize;
            db.AddSelect("(" + temp1 + ")y", "y.PtypeID");
            DataTable dt = db.GetResultToTable(pageIndex, out rowCount, out pageCount);

            return new QueryListResult<PtypeInfo>()
            {
                list = dt.ToEntitiyList<PtypeInfo>(),
                count = rowCount,
                pagecount = pageCount,
                pageindex = pageIndex,
                pagesize = pageSize
            };
        }

        public override QueryListResult<RaldalinProductRelations> GetProductCanNot(IDataBase db, RaldalinConfig raldalinConfig, string ErpProductNo, string ErpProductName, string ReasonType, int pageCurrent, int pageSize)
        {
            db.AddInParam("Parid", "");
            db.AddInParam("ReasonType", ReasonType);
            db.AddInParam("usercode", ErpProductNo);
            db.AddInParam("fullname", ErpProductName);
            db.AddInParam("page", pageCurrent);
            db.AddInParam("pageSize", pageSize);
            db.AddInParam("shopId", raldalinConfig.shopID);
            db.AddInParam("isPart", 1);

            // Assumes the procedure always returns two tables. The second holds the total count.
            DataSet dataSet = db.GetDataSetByProc("Raldalin_GetProductCanNot");
            DataTable table = dataSet.Tables[0];
            int rowCount = dataSet.Tables[1].Rows[0][0].ToString().ToInt32IfNull(0);
            List<RaldalinProductRelations> list = table.ToEntitiyList<RaldalinProductRelations>();
            return new QueryListResult<RaldalinProductRelations>()
            {
                list = list,
                pagecount = pageHelper.getPageCount(rowCount, pageSize),
                count = rowCount,
                pageindex = pageCurrent,
                pagesize = pageSize
            };
        }

        public override bool AddRaldalinSyncProduct(IDataBase db, int shopId, string pIds)
        {
            // The comma-wrapping in CHARINDEX matches whole ptypeids only, and a null list inserts
            // nothing.
            var temp = "insert into RaldalinProductSelect (erpProductId, erpProductNo, ErpProductName, shopId) " +
                " select ptypeid, pusercode, pfullname,{0} from ptype where CHARINDEX(',' + ptypeid + ',', ',' + @pIds + ',') > 0";
            temp = string.Format(temp, shopId);
            db.AddInParam("pIds", pIds ?? "");
            return db.ExecSQL(temp);
        }


    }
}
