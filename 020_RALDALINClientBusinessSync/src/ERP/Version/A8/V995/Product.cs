/*
 * Adds one online sku as an ERP product and lists product-to-storage defaults for a shop.
 * AddProductToERP resolves ERP unit ids, then binds a large fixed parameter set and runs
 * QP_Gp_InsertP. It reads that procedure's status, reloads the new product by its code to get
 * PtypeID and Prec, and then writes the unit conversions for that PtypeID. Every failure along
 * this path becomes an ImportProductResult carrying an error code rather than an exception.
 * GetProductDefStorageID pages over products whose default stock, for the shop's configured stype,
 * maps to a linked online storage.
 */
using RALDALIN.Client.Business.Sync.CustomEx;
using RALDALIN.Client.Infrastructure.DataBase;
using RALDALIN.Client.Infrastructure.Extension;
using RALDALIN.Client.Model;
using RALDALIN.Client.Model.APIResult;
using RALDALIN.Client.Model.MethodResult;
using RALDALIN.Client.Business.Sync.Utils;
using RALDALIN.Client.Model.QueryParam;
using System;
using System.Data;
using System.Data.Common;
using System.Collections.Generic;
using System.Linq;

namespace RALDALIN.Client.Business.Sync.ERP.Version.A8.V995
{
    public class Product : V993.Product
    {

        /// <summary>
        /// 添加商品到ERP
        /// </summary>
        /// <param name="db"></param>
        /// <param name="cfg"></param>
        /// <param name="sku"></param>
        /// <returns></returns>
        protected override ImportProductResult AddProductToERP(IDataBase db, RaldalinConfig cfg, Sku sku)
        {
            // Any exception raised below, including BusinessException, is caught and turned into a
            // failed result, so callers check IsSuccess instead of catching.
            try
            {
                // The ERP type config supplies STypeId, which is passed as stypeid near the end.
                var raldalinCnfigErp = SyncFactory.GetConfig(cfg.shopID.ToString()).GetErpType(db, cfg);
                //获取ERP的单位id
                sku.units = GetErpUnitsId(db, sku.units, cfg.shopID);
                // If any unit lacks an ERP id, the method stops with code -1 before anything is
                // written to the ERP.
                if (sku.units.Where(p => string.IsNullOrWhiteSpace(p.ErpUnitId)).Any())
                {
                    throw new BusinessException($"商品的单位下载错误。", -1);
                }

                // Square brackets become parentheses and the name is trimmed, so " Tea [500g] " is
                // stored as "Tea (500g)". The cleaned name feeds FullName, Name and Pycode.
                sku.skuName = sku.skuName.Replace('[', '(').Replace(']', ')') //处理特殊字符
                    .Trim();
                //添加商品
                var productNo = sku.skuNo;
                var parId = this.getInsertProductParentId(cfg);
                // The parameters are named and accumulate on db until ExecProc. Prices, rates and
                // optional attributes are all sent as zero, empty or null, so the new product
                // starts with no prices.
                db.AddInParam("customitemid", null);
                db.AddInParam("customitemfrom", null);
                db.AddInParam("customitemname", null);
                db.AddInParam("customitemrefid", null);
                db.AddInParam("dbname", "Ptype");
                db.AddInParam("ParId", parId);
                db.AddInParam("UserCode", productNo);
                db.AddInParam("FullName", sku.skuName);
                // The pinyin initials of the cleaned name are uppercased for ERP search.
                db.AddInParam("Pycode", sku.skuName.GetPYString().ToUpper()); //得到拼音,并改成大写
                db.AddInParam("Name", sku.skuName);
                db.AddInParam("Standard", "");
                db.AddInParam("Type", "");
                db.AddInParam("Area", "");
                db.AddInParam("UnitsType", 1);
                db.AddInParam("UnitRate1", "0");
                db.AddInParam("UnitRate2", "0");
                db.AddInParam("UsefulLifeMonth", "0");
                db.AddInParam("UsefulLifeDay", "0");
                // The comment marks which shop id created the product.
                db.AddInParam("Comment", $"线上自动下载商品shopId:{cfg.shopID.ToString()}");
                db.AddInParam("ColorGroupID", "0");
                db.AddInParam("SizeGroupID", "0");
                db.AddInParam("EntryCode", sku.barCode);
                db.AddInParam("IfSerial", "0");
                db.AddInParam("SerialCount", "0");
                db.AddInParam("ValidDays", "0");
                db.AddInParam("DwgNo", "");
                db.AddInParam("PreBuyPrice1", 0);
                db.AddInParam("PreBuyPrice2", 0);
                db.AddInParam("PreBuyPrice3", 0);
                db.AddInParam("PreBuyPrice4", 0);
                db.AddInParam("PreBuyPrice5", 0);
                db.AddInParam("TopBuyPrice", 0);
                db.AddInParam("PreSalePrice1", 0);
                db.AddInParam("PreSalePrice2", 0);
                db.AddInParam("PreSalePrice3", 0);
                db.AddInParam("PreSalePrice4", 0);
                db.AddInParam("PreSalePrice5", 0);
                db.AddInParam("PreSalePrice6", 0);
                db.AddInParam("PreSalePrice7", 0);
                db.AddInParam("PreSalePrice8", 0);
                db.AddInParam("PreSalePrice9", 0);
                db.AddInParam("PreSalePrice10", 0);
                db.AddInParam("RetailPrice", 0);
                db.AddInParam("TopSalePrice", 0);
                db.AddInParam("LowSalePrice", 0);
                db.AddInParam("Brand", "");
                db.AddInParam("Import", "");
                db.AddInParam("GeneralType", "");
                db.AddInParam("GeneralDwgNo", "");
                db.AddInParam("Property", "");
                db.AddInParam("PackageQty", "");
                db.AddInParam("Weight", "0");
                db.AddInParam("TaxNumber", "");
                db.AddInParam("Taxrate", "0");
                db.AddInParam("BTypeID", "");
                db.AddInParam("FcUnit", "");
                db.AddInParam("FcPrice", "0");
                db.AddInParam("integral", "0");
                db.AddInParam("autotypepycode", "");
                // The base unit is the unit whose rate is 1, and it also serves as stock, buy and
                // produce unit. The sale unit is the one flagged baseUnit "1". For example, with
                // piece at rate 1 and box at rate 12 flagged "1", base is piece and sale is box.
                // If no unit matches, null is bound.
                var baseUnitId = sku.units.Where(p => p.rate.ToDecimalIfNull() == 1).FirstOrDefault()?.ErpUnitId;

                var saleUnitId = sku.units.Where(p => p.baseUnit == "1".ToString()).FirstOrDefault()?.ErpUnitId;
                db.AddInParam("baseUnitid", baseUnitId);
                db.AddInParam("StockUnitId", baseUnitId);
                db.AddInParam("BuyUnitId", baseUnitId);
                db.AddInParam("SaleUnitId", saleUnitId);
                db.AddInParam("AssistantUnitId", "");
                db.AddInParam("ProduceUnitId", baseUnitId);
                db.AddInParam("IfUseEntryCode", 0); //是否使用条码
                db.AddInParam("IfUseGoodsNum", 0);
                db.AddInParam("isservice", 0);
                db.AddInParam("sortid", 0);
                db.AddInParam("Omuse", 0);
                db.AddInParam("omprice", null);
                db.AddInParam("BuyDefaultRate", null);
                db.AddInParam("SaleDefaultRate", null);
                db.AddInParam("PtypeCategoryID", "");
                db.AddInParam("InventoryTypeID", "");
                db.AddInParam("iscombinationproduct", 0);
                db.AddInParam("IsScaleWeight", 0);
                db.AddInParam("ScaleWeightType", 0);
                db.AddInParam("Pweight", 0);
                db.AddInParam("volume", 0);
                db.AddInParam("PtypeBrandarID", "00001");
                db.AddInParam("othercomment1", "");
                db.AddInParam("othercomment2", "");
                db.AddInParam("othercomment3", "");
                db.AddInParam("othercomment4", "");
                db.AddInParam("othercomment5", "");
                db.AddInParam("pluCode", "");
                db.AddInParam("operatorid", "00001");
                db.AddInParam("shopcategoryid", "");
                db.AddInParam("stypeid", raldalinCnfigErp.STypeId); //经营方式
                // The procedure reports status through its return value. Anything other than empty
                // or "0" is treated as the error text and raised with code -100.
                db.AddReturnParam();
                db.ExecProc("QP_Gp_InsertP");

                string returnMessage = db.GetReturnValue<string>();
                if (!string.IsNullOrWhiteSpace(returnMessage) && returnMessage != "0")
                {
                    throw new BusinessException(returnMessage, -100);
                }
                // The procedure does not hand back the new id, so the product is looked up again
                // by its code. If no row or no code comes back, the import fails with -100.
                var ptypeInfo = GetErpPtypeByEcshopSkuNo(db, cfg, productNo);
                if (ptypeInfo == null || string.IsNullOrWhiteSpace(ptypeInfo.PUserCode))
                {
                    throw new BusinessException($"线上自动下载商品错误", -100);
                }

                // Unit conversions need the PtypeID found above, so they can only be written after
                // the reload.
                if (!this.AddGp_InsertUnitConvertSet(db, cfg, sku, ptypeInfo.PtypeID))
                {
                    throw new BusinessException($"线上自动下载商品单位相关信息错误", -100);
                }

                return new ImportProductResult()
                {
                    IsSuccess = true,
                    code = 0,
                    ptypeId = ptypeInfo.PtypeID,
                    prec = ptypeInfo.Prec.ToString(),
                    message = ""
                };

            }
            catch (Exception ex)
            {

                // Failures that are not BusinessException are reported with code -1, while
                // business failures keep their own code: -1 or -100 here.
                int code = -1;
                if (ex is BusinessException)
                {
                    code = (ex as BusinessException).Code;
                }
                return new ImportProductResult()
                {
                    IsSuccess = false,
                    code = code,
                    message = ex.Message
                };
            }
        }

        /// <summary>
        /// Returns one page of rows that pair a linked product and a linked storage, where the
        /// storage is that product's default stock.
        /// </summary>
        public override PageResult<List<RaldalinProductDefDefStorageLog>> GetProductDefStorageID(IDataBase db, QueryPageParam param)
        {
            // The stype is found by matching Stype.Sid to RaldalinConfig.Srec for the shop. The
            // inner joins drop products or storages that have no relation for the shop.
            string selectSql = @"select 
	                            qp.shopID,
	                            qp.EcShopProductID,
	                            qp.EcShopSkuID,
	                            qp.EcShopSkuNo,
	                            qp.EcShopSkuName,
	                            qs.EcShopStorageID,
	                            qs.EcShopStorageNo,
	                            qs.EcShopStorageName,
	                            p.Pid as ErpProductId,
	                            p.UserCode as ErpProductNo,
	                            p.FullName as ErpProductName,
	                            s.Kid as ErpStorageID,
	                            s.UserCode as ErpStorageNo,
	                            s.FullName as ErpStorageName
                            from ptype p
                            inner join DefaultStock ds on p.typeId=ds.Ptypeid
							inner join Stock s on ds.ktypeid=s.typeId 
                            inner join RaldalinProductRelations qp on p.Pid=qp.ErpProductID and qp.shopID=@shopId
                            inner join RaldalinStorageRelations qs on s.Kid=qs.ErpStorageID and qs.shopID=@shopId
                            where ds.Stypeid=(select typeid from Stype where [Sid] in (select Srec from RaldalinConfig where shopID=@shopId))";
            // A null param or a negative shopId throws here. It is not caught in this method, and
            // shopId 0 passes.
            if (param == null || param.shopId < 0)
            {
                throw new BusinessException("参数不能为空", -1);
            }
            db.AddInParam("shopId", param.shopId);
            // The query is wrapped as derived table y for db's paging. GetResultToList then
            // returns page pageIndex of PageSize rows and fills in the total row and page counts.
            db.AddSelect($"({selectSql}) y", "y.ErpProductId");
            db.PageSize = param.pageSize;
            int total = 0, pageCount = 0;
            var data = db.GetResultToList<RaldalinProductDefDefStorageLog>(param.pageIndex, out total, out pageCount);
            return new PageResult<List<RaldalinProductDefDefStorageLog>>()
            {
                pageSize = param.pageSize,
                data = data,
                pageCount = pageCount,
                rowCount = total
            };
        }
    }
}
