/*
 * Turns an online SKU into a new ERP product through the RENMETRA SDK, finds existing ERP products
 * (leaf, non-deleted ptype rows) by type id, barcode, user code or full name, and pages through
 * product-to-default-storage mappings for a shop. AddProductToERP builds a ParamProductAdd from
 * the SKU and its units, sends it, then reads the new product back through
 * GetErpPtypeByEcshopSkuNo to return its PtypeID and Rec. Each lookup adds a named parameter to
 * the shared db object right before running its query on that same object. The class overrides the
 * T9V210 Product implementation.
 */
using System.Linq;
using RALDALIN.Client.Infrastructure.Extension;

namespace RALDALIN.Client.Business.Sync.ERP.Version.GM.T9V215
{
    /// <summary>
    /// ERP商品操作实现
    /// </summary>
    public class Product : global::RALDALIN.Client.Business.Sync.ERP.Version.GM.T9V210.Product
    {
        /// <summary>
        /// 上传商品到ERP
        /// </summary>
        /// <param name="db"></param>
        /// <param name="cfg"></param>
        /// <param name="sku"></param>
        /// <returns></returns>
        protected override global::RALDALIN.Client.Model.MethodResult.ImportProductResult AddProductToERP(global::RALDALIN.Client.Infrastructure.DataBase.IDataBase db, global::RALDALIN.Client.Model.RaldalinConfig cfg, global::RALDALIN.Client.Model.APIResult.Sku sku)
        {
            Version.CM.RENMETRAApiHelper helper = new Version.CM.RENMETRAApiHelper();
            global::RALDALIN.SDK.RENMETRA.CMSQAPI api = helper.GetCMSQSDK(db, cfg);

            Base.Price price = new Base.Price();
            // The three field names decide which unit fields receive the sale, market and cost
            // prices below, and whether cost goes on the product instead.
            string priceFiledName = price.PriceTypeFiledName[cfg.PriceType];
            string mktpriceFiledName = price.PriceTypeFiledName[cfg.MktPriceType];
            string costpriceFiledName = price.PriceTypeFiledName[cfg.CostPriceType];

            SDK.RENMETRA.ModelParam.ParamProductAdd productAdd = new SDK.RENMETRA.ModelParam.ParamProductAdd();
            //genInfo
            string pusercode = sku.skuNo;
            productAdd.usercode = pusercode;
            productAdd.fullname = sku.skuName;
            productAdd.name = sku.skuName;
            // Takes the name of the first leaf, non-deleted goods property as the product's
            // category; a null or empty result falls back to the fixed default category.
            string sql3 = string.Format(@"select top 1 FULLNAME from t_GoodsProp where SONCOUNT=0 and DELETED=0");
            string gpfullname = db.GetString(sql3);
            productAdd.gpfullname = string.IsNullOrEmpty(gpfullname) ? "库存商品" : gpfullname;
            productAdd.namepy = global::RALDALIN.Client.Business.Sync.Utils.PinyinHelper.GetPYString(sku.skuName).ToUpper();
            // Cost goes on the product-level refprice only when that is the configured cost field;
            // otherwise it is written per unit further down.
            if (costpriceFiledName == "refprice")
            {
                productAdd.refprice = sku.cost;
            }
            productAdd.standard = "";
            productAdd.type = "";
            productAdd.area = "";
           
            // The comment records the shop id so auto-created products can be told apart in the
            // ERP.
            productAdd.comment ="线上自动下载商品shopId:"+cfg.shopID.ToString();
            productAdd.units = new System.Collections.Generic.List<SDK.RENMETRA.ModelParam.ParamProductAddUnits>();
            // Descending string order puts units with baseUnit "1" ahead of those with "0", so the
            // base unit is added first and survives the three-unit cap. The sorted list replaces
            // sku.units on the caller's object.
            sku.units = sku.units.OrderByDescending(p => p.baseUnit).ToList();
            foreach (global::RALDALIN.Client.Model.APIResult.Unit item in sku.units)
            {
                SDK.RENMETRA.ModelParam.ParamProductAddUnits unit = new SDK.RENMETRA.ModelParam.ParamProductAddUnits();
                unit.unitname = item.name;
                unit.unitrate = item.rate.ToDecimalIfNull(1);
                decimal pprice = item.price.ToDecimalIfNull();
                // A base unit with no positive price of its own takes the SKU price as is.
                if (item.baseUnit == "1" && pprice<=0 )
                {   
                    pprice = sku.price.ToDecimalIfNull();
                }
                // A non-base unit with no positive price is priced as SKU price times its rate:
                // SKU price 10, rate 6 gives 60. A unit whose baseUnit is neither "0" nor "1"
                // keeps its own price, even when zero.
                if (item.baseUnit == "0" && pprice <= 0)
                {
                    pprice = sku.price.ToDecimalIfNull() * item.rate.ToDecimalIfNull(1);
                }
                unit.SetFiledValue(priceFiledName, pprice, true);
                // Market price is the SKU market price for the base unit and that price times the
                // rate for other units: market price 12, rate 6 gives 72.
                unit.SetFiledValue(mktpriceFiledName, item.baseUnit == "1" ? sku.mktPrice.ToDecimalIfNull() : sku.mktPrice.ToDecimalIfNull() * item.rate.ToDecimalIfNull(1), true);
                // Per-unit cost is scaled by rate the same way, but only when cost was not already
                // placed on refprice.
                if (costpriceFiledName != "refprice")
                {
                    unit.SetFiledValue(costpriceFiledName, item.baseUnit == "1" ? sku.cost.ToDecimalIfNull() : sku.cost.ToDecimalIfNull() * item.rate.ToDecimalIfNull(1), true);
                }
                
                // A null barcode is sent as an empty string.
                unit.barcode = string.IsNullOrEmpty(item.barCode) ? "" : item.barCode;
                productAdd.units.Add(unit);
                // At most three units are sent; since the base unit is sorted first, any units
                // past the third are dropped.
                if (productAdd.units.Count == 3)//最多三级单位
                {
                    break;
                }
            }
            try
            {
                var erpResut = api.ProductAdd(productAdd);
                // A result code of zero or below is treated as failure; the message falls back to
                // the first response entry's errormessage.
                if (erpResut.code <= 0)
                {
                    throw new global::RALDALIN.Client.Business.Sync.CustomEx.BusinessException(erpResut.message ?? erpResut.response[0].errormessage, erpResut.code);
                }
                // The add call is followed by a read-back by user code to get the ERP type id and
                // Rec; if no leaf, non-deleted row is found, the result fails with code -100.
                var ptype = this.GetErpPtypeByEcshopSkuNo(db, cfg, pusercode);
                if ((ptype == null) || (string.IsNullOrWhiteSpace(ptype.PUserCode)))
                {
                    throw new global::RALDALIN.Client.Business.Sync.CustomEx.BusinessException("线上自动下载商品错误", -100);
                }
                return new global::RALDALIN.Client.Model.MethodResult.ImportProductResult()
                {
                    // Success returns code 0, with the type id as ptypeId and Rec as prec.
                    IsSuccess = true,
                    code = 0,
                    ptypeId = ptype.PtypeID,
                    prec = ptype.Prec.ToString(),
                    message = ""
                };
            }
            catch (global::RALDALIN.Client.Business.Sync.CustomEx.BusinessException ex)
            {
                // Only BusinessException is turned into a failed result; any other exception from
                // the SDK or database passes to the caller.
                return new global::RALDALIN.Client.Model.MethodResult.ImportProductResult()
                {
                    IsSuccess = false,
                    code = ex.Code,
                    message = ex.Message
                };
            }
        } 

        /// <summary>
        /// 根据类型ID获取对应的ERP商品
        /// </summary>
        /// <param name="db"></param>
        /// <param name="typeId"></param>
        /// <returns></returns>
        protected virtual global::RALDALIN.Client.Model.PtypeInfo GetErpPtypeByTypeId(global::RALDALIN.Client.Infrastructure.DataBase.IDataBase db, string typeId)
        {
            // Only non-deleted leaf products (soncount=0) match; top 1 has no ORDER BY, so which
            // row comes back among several matches is not fixed.
            string sql = @"select top 1 Rec as prec,UserCode as pusercode,FullName as  pfullname,typeId as ptypeid,soncount 
                        from ptype where deleted=0 and soncount=0 and typeId=@typeId";
            db.AddInParam("typeId", typeId);
            var row = db.GetDataRow(sql);
            return row.ToEntity<global::RALDALIN.Client.Model.PtypeInfo>();
        }

        /// <summary>
        /// 根据线上条码获取对应的ERP商品
        /// </summary>
        /// <param name="db"></param>
        /// <param name="cfg"></param>
        /// <param name="barcode"></param>
        /// <returns></returns>
        protected override global::RALDALIN.Client.Model.PtypeInfo GetErpPtypeByEcshopBarcode(global::RALDALIN.Client.Infrastructure.DataBase.IDataBase db, global::RALDALIN.Client.Model.RaldalinConfig cfg, string barcode)
        {
            // Matches when either the product's own barcode or any of its unit barcodes equals the
            // value; the inner join leaves out products with no row in T_Jxc_PtypeUnit.
            string sql = "\tselect top 1 p.Rec as prec,p.UserCode as pusercode,p.FullName as  pfullname,p.typeId as ptypeid,p.soncount from ptype p inner join T_Jxc_PtypeUnit pu\ton pu.PtypeID=p.typeId where  p.soncount=0 and p.deleted=0  and  (p.Barcode=@Barcode or pu.Barcode=@Barcode)";
            db.AddInParam("Barcode", barcode);
            var row = db.GetDataRow(sql);
            return row.ToEntity<global::RALDALIN.Client.Model.PtypeInfo>();
        }

        /// <summary>
        /// 根据线上ERP货号获取对应的ERP商品
        /// </summary>
        /// <param name="db"></param>
        /// <param name="cfg"></param>
        /// <param name="skuNo"></param>
        /// <returns></returns>
        protected override global::RALDALIN.Client.Model.PtypeInfo GetErpPtypeByEcshopSkuNo(global::RALDALIN.Client.Infrastructure.DataBase.IDataBase db, global::RALDALIN.Client.Model.RaldalinConfig cfg, string skuNo)
        {
            // Exact match on UserCode, which AddProductToERP sets from the SKU number, so this is
            // also its read-back query.
            string sql = @"select top 1 Rec as prec,UserCode as pusercode,FullName as  pfullname,typeId as ptypeid,soncount 
                        from ptype where  deleted=0 and soncount=0 and UserCode=@pusercode";
            db.AddInParam("pusercode", skuNo);
            var row = db.GetDataRow(sql);
            return row.ToEntity<global::RALDALIN.Client.Model.PtypeInfo>();
        }

        /// <summary>
        /// 根据线上商品名称获取对应的ERP商品
        /// </summary>
        /// <param name="db"></param>
        /// <param name="cfg"></param>
        /// <param name="skuName"></param>
        /// <returns></returns>
        protected override global::RALDALIN.Client.Model.PtypeInfo GetErpPtypeByEcshopName(global::RALDALIN.Client.Infrastructure.DataBase.IDataBase db, global::RALDALIN.Client.Model.RaldalinConfig cfg, string skuName)
        {
            // Exact match on FullName among leaf, non-deleted products.
            string sql = @"select  top 1 Rec as prec,UserCode as pusercode,FullName as  pfullname,typeId as ptypeid,soncount 
                        from ptype where  deleted=0 and soncount=0 and FullName=@pfullname";
            db.AddInParam("pfullname", skuName);
            var row = db.GetDataRow(sql);
            return row.ToEntity<global::RALDALIN.Client.Model.PtypeInfo>();
        }

        /// <summary>
        /// 获取门店商品与默认仓库的对照记录
        /// </summary>
        /// <returns></returns>
        public override global::RALDALIN.Client.Model.PageResult<System.Collections.Generic.List<global::RALDALIN.Client.Model.RaldalinProductDefDefStorageLog>> GetProductDefStorageID(Infrastructure.DataBase.IDataBase db, global::RALDALIN.Client.Model.QueryParam.QueryPageParam param)
        {
            // A null param or a negative shopId is rejected with code -1; shopId 0 passes.
            if (param == null || param.shopId < 0)
            {
                throw new global::RALDALIN.Client.Business.Sync.CustomEx.BusinessException("参数不能为空", -1);
            }
            // Each product is joined to its default stock through KtypeId, then to this shop's
            // product and storage relations, so a row appears only when both the product and its
            // default storage are mapped for the shop.
            string sql = @"select 
	                            qp.shopID,
	                            qp.EcShopProductID,
	                            qp.EcShopSkuID,
	                            qp.EcShopSkuNo,
	                            qp.EcShopSkuName,
	                            qs.EcShopStorageID,
	                            qs.EcShopStorageNo,
	                            qs.EcShopStorageName,
	                            p.Rec as ErpProductId,
	                            p.UserCode as ErpProductNo,
	                            p.FullName as ErpProductName,
	                            s.Rec as ErpStorageID,
	                            s.UserCode as ErpStorageNo,
	                            s.FullName as ErpStorageName
                            from ptype p
                            inner join Stock s on p.KtypeId=s.typeId
                            inner join RaldalinProductRelations qp on p.Rec=qp.ErpProductID and qp.shopID=@shopId
                            inner join RaldalinStorageRelations qs on s.Rec=qs.ErpStorageID and qs.shopID=@shopId
                            ";
            db.AddInParam("shopId", param.shopId);
            // The query is wrapped as derived table y and handed to db with y.ErpProductId as the
            // key column for paging.
            db.AddSelect(string.Format("({0}) y", sql), "y.ErpProductId");
            db.PageSize = param.pageSize;
            int totalCount;
            int pageCount;
            // Total row count and page count come back from db alongside the requested page.
            var data = db.GetResultToList<global::RALDALIN.Client.Model.RaldalinProductDefDefStorageLog>(param.pageIndex, out totalCount, out pageCount);
            // pageSize is echoed from the request; rowCount carries the total across all pages.
            return new global::RALDALIN.Client.Model.PageResult<System.Collections.Generic.List<global::RALDALIN.Client.Model.RaldalinProductDefDefStorageLog>>()
            {
                pageSize = param.pageSize,
                data = data,
                pageCount = pageCount,
                rowCount = totalCount
            };
        }
    }
}
