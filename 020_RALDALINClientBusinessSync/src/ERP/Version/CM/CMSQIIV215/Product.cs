/*
 * Creates products in the ERP from online SKUs and finds existing ERP products (ptype rows) for
 * this CM version, building on the V210 product handler. AddProductToERP sends a product with up
 * to three priced units through the SDK. It then reads the new product back by user code to get
 * its type id and record number. The lookup methods each return the first undeleted leaf row
 * (soncount=0) that matches type id, barcode, user code or full name. A paged query lists products
 * with their default stock, limited to those related to the given shop. Parameters go onto the
 * shared db object with AddInParam just before the query that uses them.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Text;
using RALDALIN.Client.Business.Sync.CustomEx;
using RALDALIN.Client.Business.Sync.ERP.Version.CM.Base;
using RALDALIN.Client.Business.Sync.ERP.Version.CM.CMSQIIV210;
using RALDALIN.Client.Business.Sync.Utils;
using RALDALIN.Client.Infrastructure.DataBase;
using RALDALIN.Client.Infrastructure.Extension;
using RALDALIN.Client.Model;
using RALDALIN.Client.Model.APIResult;
using RALDALIN.Client.Model.MethodResult;
using RALDALIN.Client.Model.QueryResult;
using RALDALIN.SDK.RENMETRA;
using RALDALIN.SDK.RENMETRA.ModelParam;
using RALDALIN.SDK.RENMETRA.ModelResult;
using RALDALIN.Client.Model.QueryParam;

namespace RALDALIN.Client.Business.Sync.ERP.Version.CM.CMSQIIV215
{
    public class Product : CMSQIIV210.Product
    {
        protected override ImportProductResult AddProductToERP(IDataBase db, RaldalinConfig cfg, Sku sku)
        {
            RENMETRAApiHelper renmetraApi = new RENMETRAApiHelper();
            CMSQAPI cmSdk = renmetraApi.GetCMSQSDK(db, cfg);
            CMSQIIV210.Price priceHanlder = new CMSQIIV210.Price();
            // The V210 price handler maps each configured price type to a unit field name; these
            // three names decide which unit fields receive the sale, market and cost prices.
            string priceFiledName = priceHanlder.PriceTypeFiledName[cfg.PriceType];
            string mkpriceFiledName = priceHanlder.PriceTypeFiledName[cfg.MktPriceType];
            string costpriceFiledName = priceHanlder.PriceTypeFiledName[cfg.CostPriceType];
            var addParam = new ParamProductAdd();
            string ec_barcode = sku.skuNo;
            // The SKU number becomes the ERP user code. The read-back after the add matches on
            // this same value, so the two must agree.
            addParam.usercode = ec_barcode;
            addParam.fullname = sku.skuName;
            addParam.name = sku.skuName;
            string gpfullname = db.GetString("select top 1 FULLNAME from t_GoodsProp where SONCOUNT=0 and DELETED=0");
            // Uses the first undeleted leaf goods-property row as the category. If no such row
            // exists, a fixed default category name is used.
            addParam.gpfullname = string.IsNullOrEmpty(gpfullname) ? "库存商品" : gpfullname;
            addParam.namepy = PinyinHelper.GetPYString(sku.skuName).ToUpper();
            // When cost is mapped to refprice, the cost goes once on the product instead of on
            // each unit. The check inside the unit loop then skips writing cost per unit.
            if (costpriceFiledName == "refprice")
            {
                if (!string.IsNullOrWhiteSpace(sku.cost))
                {
                    addParam.refprice = sku.cost;
                }
            }
            addParam.standard = "";
            addParam.type = "";
            addParam.area = "";
            addParam.comment = "线上自动下载商品shopId:" + cfg.shopID;
            addParam.units = new List<ParamProductAddUnits>();
            // Sorting the string flag descending puts units with baseUnit "1" ahead of "0", so the
            // base unit is sent first.
            sku.units = sku.units.OrderByDescending(p => p.baseUnit).ToList();
            foreach (var sukUnitItem in sku.units)
            {
                var unit = new ParamProductAddUnits();
                unit.unitname = sukUnitItem.name;
                // A missing rate counts as 1, so a unit with no rate is priced like the base unit.
                unit.unitrate = sukUnitItem.rate.ToDecimalIfNull(1);
                decimal price = sukUnitItem.price.ToDecimalIfNull(0);
                if (sukUnitItem.baseUnit == "1" && price <= 0)
                {
                    price = sku.price.ToDecimalIfNull(0);
                }
                // A non-base unit with no price of its own gets the SKU price times its rate. For
                // example, SKU price 5 and rate 12 give 60.
                if (sukUnitItem.baseUnit == "0" && price <= 0)
                {
                    price =sku.price.ToDecimalIfNull(0) * sukUnitItem.rate.ToDecimalIfNull(1);
                }
                unit.SetFiledValue(priceFiledName, price);
                // Market price follows the same scaling. With mktPrice 8, a base unit gets 8 and a
                // unit of rate 6 gets 48. Unlike the sale price, no per-unit market price is read.
                unit.SetFiledValue(mkpriceFiledName, sukUnitItem.baseUnit == "1" ? sku.mktPrice.ToDecimalIfNull(0) : sku.mktPrice.ToDecimalIfNull(0)*sukUnitItem.rate.ToDecimalIfNull(1));
                if (costpriceFiledName != "refprice")
                {
                    unit.SetFiledValue(costpriceFiledName, sukUnitItem.baseUnit == "1" ? sku.cost.ToDecimalIfNull(0) : sku.cost.ToDecimalIfNull(0)*sukUnitItem.rate.ToDecimalIfNull(1));
                }
                // A null or empty unit barcode is sent as an empty string.
                unit.barcode = string.IsNullOrEmpty(sukUnitItem.barCode) ? "" : sukUnitItem.barCode;
                addParam.units.Add(unit);
                // Only the first three units, counted after sorting, are sent; the loop stops at
                // the third.
                if (addParam.units.Count == 3)
                {
                    //只设置三个单位,多余的不要了
                    break;
                }
            }
            try
            {
                var res = cmSdk.ProductAdd(addParam);
                // A code of zero or less means failure. The error message falls back to the first
                // response entry's errormessage when message is blank.
                if (res.code <= 0)
                {
                    throw new BusinessException(string.IsNullOrWhiteSpace(res.message) ? res.response[0].errormessage : res.message, res.code);
                }
                // Reads the created product back by user code to get its type id and record
                // number. If it cannot be found, the call fails with code -100.
                PtypeInfo pInfo = GetErpPtypeByEcshopSkuNo(db, cfg, ec_barcode);
                if (pInfo == null || string.IsNullOrWhiteSpace(pInfo.PUserCode))
                {
                    throw new BusinessException("线上自动下载商品错误", -100);
                }

                return new ImportProductResult()
                {
                    IsSuccess = true,
                    code = 0,
                    ptypeId = pInfo.PtypeID,
                    prec = pInfo.Prec.ToString(),
                    message = ""
                };
            }
            catch (BusinessException ex)
            {
                // Only BusinessException becomes a failed result here; other exception types from
                // the SDK or database reach the caller.
                return new ImportProductResult()
                {
                    IsSuccess = false,
                    code = ex.Code,
                    message = ex.Message,
                };

            }
        }

        /// <summary>
        /// Looks up a leaf product by its typeId, taking the first matching row.
        /// </summary>
        protected virtual PtypeInfo GetErpPtypeByTypeId(IDataBase db, string typeId)
        {
            string sql = @"select top 1 Rec as prec,UserCode as pusercode,FullName as  pfullname,typeId as ptypeid,soncount 
                        from ptype where deleted=0 and soncount=0 and typeId=@typeId";
            db.AddInParam("typeId", typeId);
            return db.GetDataRow(sql).ToEntity<PtypeInfo>();
        }

        protected override PtypeInfo GetErpPtypeByEcshopBarcode(IDataBase db, RaldalinConfig cfg, string barcode)
        {
            // The inner join with the unit table means a product with no unit rows is not found,
            // even when its own Barcode matches. Either the product barcode or any unit barcode
            // can match.
            string sql = @"	select top 1 p.Rec as prec,p.UserCode as pusercode,p.FullName as  pfullname,p.typeId as ptypeid,p.soncount from ptype p inner join T_Jxc_PtypeUnit pu	on pu.PtypeID=p.typeId where  p.soncount=0 and p.deleted=0  and  (p.Barcode=@Barcode or pu.Barcode=@Barcode)";
            db.AddInParam("Barcode", barcode);
            return db.GetDataRow(sql).ToEntity<PtypeInfo>();
        }

        protected override PtypeInfo GetErpPtypeByEcshopSkuNo(IDataBase db, RaldalinConfig cfg, string skuNo)
        {
            // Matches UserCode, the same field AddProductToERP fills from the SKU number.
            string sql = @"select top 1 Rec as prec,UserCode as pusercode,FullName as  pfullname,typeId as ptypeid,soncount 
                        from ptype where  deleted=0 and soncount=0 and UserCode=@pusercode";
            db.AddInParam("pusercode", skuNo);
            return db.GetDataRow(sql).ToEntity<PtypeInfo>();
        }

        protected override PtypeInfo GetErpPtypeByEcshopName(IDataBase db, RaldalinConfig cfg, string skuName)
        {
            // Matches on the exact full name.
            string sql = @"select  top 1 Rec as prec,UserCode as pusercode,FullName as  pfullname,typeId as ptypeid,soncount 
                        from ptype where  deleted=0 and soncount=0 and FullName=@pfullname";
            db.AddInParam("pfullname", skuName);
            return db.GetDataRow(sql).ToEntity<PtypeInfo>();
        }
        public override PageResult<List<RaldalinProductDefDefStorageLog>> GetProductDefStorageID(IDataBase db , QueryPageParam param)
        {
            // Rejects a null param or a negative shopId with code -1. A shopId of 0 passes.
            if (param == null || param.shopId < 0)
            {
                throw new BusinessException("参数不能为空", -1);
            }
            // A row appears only when the product's KtypeId matches a Stock row and both the
            // product and that stock have relation rows for this shop. The shopId parameter is
            // used in both joins.
            string productSql = @"select 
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
            // The query is wrapped as derived table y and passed to AddSelect with the column
            // y.ErpProductId.
            db.AddSelect("(" + productSql + ") y","y.ErpProductId");
            // PageSize is set before GetResultToList, which fetches page param.pageIndex and
            // returns the total row and page counts through its out parameters.
            db.PageSize = param.pageSize;
            int rowCount ;
            int pageCount;
            var list = db.GetResultToList<RaldalinProductDefDefStorageLog>(param.pageIndex, out rowCount,out pageCount);
            return new PageResult<List<RaldalinProductDefDefStorageLog>>()
            {
                pageSize = param.pageSize,
                data = list,
                pageCount = pageCount,
                rowCount = rowCount
            };

        }
    }
}
