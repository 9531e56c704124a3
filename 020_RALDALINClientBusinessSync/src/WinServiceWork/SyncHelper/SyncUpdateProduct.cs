/*
 * Sends ERP product changes for one shop to the EC platform and records the outcome of each one.
 * TimeCallBack holds a per-shop busy flag and either hands the shop to SyncUpdateProductMulti or
 * runs doSync on the shop's single database. doSync loads the changed products, optionally expands
 * their barcodes, applies SetBaseInfoOwner and passes the list to UpdateProduct. UpdateProduct
 * sends each product as one of three request shapes: a flat single-spec dictionary, a colour/size
 * JSON payload (with a DRP variant), or an attribute-based JSON payload. Each response then goes
 * to a matching set method that writes success or failure back to the database and pushes a
 * message on failure.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using RALDALIN.Client.Model.APIResult;
using RALDALIN.Client.Business.Sync.WinServiceWork.SyncHelper;
using RALDALIN.Client.Infrastructure;
using RALDALIN.Client.Model;
using RALDALIN.Client.Business.Sync;
using RALDALIN.Client.Business.Sync.ERP.Interface;
using RALDALIN.Client.Business.Sync.ERP.Version;
using RALDALIN.SDK;
using RALDALIN.Client.Model.APIParam;
using RALDALIN.Client.Infrastructure.DataBase;
using RALDALIN.Client.Infrastructure.DataBase.Param;
using RALDALIN.Client.Business.Sync.ERP;
using RALDALIN.Client.Business.Sync.Utils;
using RALDALIN.Client.Infrastructure.Extension;
using RALDALIN.Client.Business.Sync.MyDBHelper;
using RALDALIN.Client.Business.Sync.RALDALIN;

namespace RALDALIN.Client.Business.Sync.WinServiceWork.SyncHelper
{
    /// <summary>
    /// 修改和新增商品
    /// </summary>
    public class SyncUpdateProduct : BaseServiceWork
    {
        public SyncUpdateProduct(object _data): base(_data)
        {
        }

        /// <summary>
        /// Timer entry point for one shop; obj must be that shop's RaldalinConfig, or the cast throws
        /// before the try block.
        /// </summary>
        public override void TimeCallBack(object obj)
        {
            RaldalinConfig raldalinConfig = (RaldalinConfig)obj;

            // Per-shop busy flag, so a timer tick that arrives while a previous run for the same
            // shop is still working does nothing. It returns before the try block, so the flag,
            // which this call did not set, is not cleared.
            if (SyncTag.getSyncProductUpdateState(raldalinConfig.shopID)) return;

            try
            {
                // Set inside the try so the finally block always clears it, even when a sync step
                // throws or one of the early returns is taken.
                SyncTag.setSyncProductUpdateState(true, raldalinConfig.shopID);
                // When IsOpenMatchMutiGoods is on, no update sync runs at all; only the shop's
                // add-product flag is cleared, and the finally block still clears the update flag.
                if (raldalinConfig.IsOpenMatchMutiGoods)
                {
                    SyncTag.setSyncProductAddState(false, raldalinConfig.shopID);
                    return;
                }
                if (raldalinConfig.isSyncUpdateProduct)
                {
                    // Shops with several databases are handed to SyncUpdateProductMulti with the
                    // same config. Other shops use the database registered under the shop id's
                    // string form.
                    if (MultiHelper.IsOpenMultiByShopId(raldalinConfig.shopID))
                    {
                        var helper = new SyncUpdateProductMulti(raldalinConfig);
                        helper.TimeCallBack(raldalinConfig);
                    }
                    else
                    {
                        //单库同步
                        var db = DataBaseHelper.GetDB(raldalinConfig.shopID.ToString());
                        doSync(db, raldalinConfig);
                    }
                }
            }
            catch (Exception ex)
            {
                // Any exception from the whole run, including one thrown inside UpdateProduct's
                // loop, ends up here and is logged against this shop's config.
                WriteLog(raldalinConfig, "同步修改商品", ex.Message, ex);
            }
            finally
            {
                SyncTag.setSyncProductUpdateState(false, raldalinConfig.shopID);
            }
        }

        /// <summary>
        /// Pipeline for one database: load the changed products, optionally expand their barcodes,
        /// apply SetBaseInfoOwner, then push them all with UpdateProduct. Virtual, so a subclass
        /// can replace the whole pipeline.
        /// </summary>
        protected virtual void doSync(IDataBase db, RaldalinConfig raldalinConfig)
        {
            IProduct erpProduct = SyncFactory.GetProduct(raldalinConfig.shopID.ToString());

            #region   取变更商品列表
            int shopid = raldalinConfig.shopID;
            // Last argument to GetUpdateProduct: 20 when ErpVersion.IsFZ holds for this shop,
            // otherwise 50.
            int smallCount = ErpVersion.IsFZ(raldalinConfig.shopID.ToString()) ? 20 : 50;
            var prolist = erpProduct.GetUpdateProduct(db, raldalinConfig, shopid, smallCount);
            var exist = raldalinConfig.ExtInfo.FirstOrDefault(p => p.KeyWord == EnumIdentification.EC返回条码列表.ToString());
            // Barcode expansion happens only when the list is non-empty and the shop's ExtInfo
            // holds an entry keyed by EC返回条码列表 whose value is exactly "1". Any other value, or no
            // entry, keeps the list as loaded.
            if (prolist != null && prolist.Count > 0 && exist != null && !exist.KeyValue.IsNullOrEmpty() && exist.KeyValue == "1")
            {
                //获取所有转换商品
                prolist = erpProduct.GetMultipleBarCodes(db, prolist);
            }

            //如果设置了商品基础数据以ERP为准就将基础数据赋值
            SetBaseInfoOwner(db, raldalinConfig, prolist);

            // The number of successes that UpdateProduct returns is not used here.
            UpdateProduct(db, prolist, raldalinConfig);
            #endregion
        }

        /// <summary>
        /// Takes a fresh logger, uses msg as the caption and adds the exception message only when
        /// ex is not null, then writes the entry at ERROR level.
        /// </summary>
        private void log(Exception ex, string msg)
        {
            ILog _log = LogHelper.GetLogger();
            _log.Caption = msg;
            if (ex != null)
            {
                _log.Content.AppendNewLine(ex.Message);
            }
            _log.WriteLog(LogType.ERROR);
        }

        /// <summary>
        /// Sends products one at a time and returns how many were stored as successful; a null list
        /// gives 0. The route depends on the product. A non-empty ErpColorIds selects the
        /// colour/size payload, using the DRP builder when ErpVersion.IsFZDRP holds. Otherwise a
        /// non-empty skuAttributes selects the attribute payload. Anything else goes as a
        /// single-spec product. There is no try here, so an exception from any call ends the loop
        /// for the remaining products.
        /// </summary>
        public int UpdateProduct(IDataBase db, List<RaldalinProductRelations> productList, RaldalinConfig qctconfig)
        {
            int receiveProductSucucess = 0;
            if (productList != null)
            {
                foreach (RaldalinProductRelations product in productList)
                {
                    // This check comes first, so a product that has both colour ids and
                    // skuAttributes takes the colour/size route.
                    if (!string.IsNullOrEmpty(product.ErpColorIds))
                    {
                        CoreAPIResult<MoreSpecUpdateProductResult> result;
                        if (ErpVersion.IsFZDRP(qctconfig.shopID.ToString()))
                        {
                            result = EcPlusUpdateMoreSpecProductDRP(product, qctconfig);
                        }
                        else
                        {
                            result = EcPlusUpdateMoreSpecProduct(product, qctconfig);
                        }
                        if (setErpUpdateMoreSpecProduct(db, product, result, qctconfig))
                        {
                            receiveProductSucucess++;
                        }
                    }
                    else if (product.skuAttributes != null && product.skuAttributes.Any())
                    {
                        var resultNormal = EcPlusAddNormalSpecProduct(product, qctconfig);
                        if (SetErpAddNormalSpecProduct(db, product, resultNormal, qctconfig))
                        {
                            receiveProductSucucess++;
                        }
                    }
                    else
                    {
                        CoreAPIResult<UpdateProductResult> result = EcPlusUpdateProduct(db, product, qctconfig);
                        if (setErpUpdateProduct(db, product, result, qctconfig))
                        {
                            receiveProductSucucess++;
                        }
                    }
                }
            }
            return receiveProductSucucess;
        }

        /// <summary>
        /// 复制店自用混合版同一条商品偏移条码生成
        /// </summary>
        /// <param name="ErpProductId"></param>
        /// <param name="dbInfo"></param>
        /// <returns></returns>
        private string getOutId(string ErpProductId, MultiDBInfo dbInfo)
        {
            // Builds the outer id sent for single-spec products. With no database info, or
            // database ID 0, the ERP product id is used as is; otherwise the database ID is
            // appended, e.g. "A100" with ID 3 becomes "A100_db_3".
            if (dbInfo == null || dbInfo.ID == 0)
            {
                return ErpProductId;
            }

            return String.Format("{0}_db_{1}", ErpProductId, dbInfo.ID);
        }

        /// <summary>
        /// 向EC平台更新单一规格商品
        /// </summary>
        /// <param name="db"></param>
        /// <param name="product"></param>
        /// <param name="qctconfig"></param>
        /// <returns></returns>
        private CoreAPIResult<UpdateProductResult> EcPlusUpdateProduct(IDataBase db, RaldalinProductRelations product, RaldalinConfig qctconfig)
        {
            // Placeholder only; it is replaced by the API response before return.
            CoreAPIResult<UpdateProductResult> result = new CoreAPIResult<UpdateProductResult>();

            var sysDictionary = new Dictionary<string, string>();
            // The outer id depends on db.MultiDb, so the same ERP product gets a distinct outer id
            // in each non-zero database.
            sysDictionary["outID"] = getOutId(product.ErpProductID, db.MultiDb);
            sysDictionary["productID"] = product.EcShopProductID.ToString();
            sysDictionary["skuID"] = product.EcShopSkuID.ToString();
            sysDictionary["productNo"] = product.ErpProductNo;
            sysDictionary["productName"] = SyncTool.GetFormatProductName(product, qctconfig);
            sysDictionary["barCode"] = product.barCode;
            if (product.barCodeList != null && product.barCodeList.Count > 0)
            {
                // Barcode lists are sent as JSON text, and only when they have entries; otherwise
                // the key is left out of the request.
                sysDictionary["barCodeList"] = product.barCodeList.GetJsonByObj();
            }
            sysDictionary["unit"] = product.unit;
            if (!string.IsNullOrEmpty(product.bigUnit1))
            {
                // Unit pairs are sent as "name:rate", e.g. a unit "case" with rate 12 becomes
                // "case:12". Here the rate uses its own ToString, whereas the multi-spec builders
                // cast it to int first and drop any fraction.
                sysDictionary["bigUnit1"] = product.bigUnit1 + ":" + product.UnitRate1.ToString();
            }
            if (!string.IsNullOrEmpty(product.bigBarCode1))
            {
                sysDictionary["bigBarCode1"] = product.bigBarCode1;
            }
            if (product.bigBarCode1List != null && product.bigBarCode1List.Count > 0)
            {
                sysDictionary["bigBarCode1List"] = product.bigBarCode1List.GetJsonByObj();
            }
            if (!string.IsNullOrEmpty(product.bigUnit2))
            {
                sysDictionary["bigUnit2"] = product.bigUnit2 + ":" + product.UnitRate2.ToString();
            }
            if (!string.IsNullOrEmpty(product.bigBarCode2))
            {
                sysDictionary["bigBarCode2"] = product.bigBarCode2;
            }
            if (product.bigBarCode2List != null && product.bigBarCode2List.Count > 0)
            {
                sysDictionary["bigBarCode2List"] = product.bigBarCode2List.GetJsonByObj();
            }
            if (!string.IsNullOrEmpty(product.bigUnit3))
            {
                sysDictionary["bigUnit3"] = product.bigUnit3 + ":" + product.UnitRate3.ToString();
            }
            if (!string.IsNullOrEmpty(product.bigBarCode3))
            {
                sysDictionary["bigBarCode3"] = product.bigBarCode3;
            }
            if (product.bigBarCode3List != null && product.bigBarCode3List.Count > 0)
            {
                sysDictionary["bigBarCode3List"] = product.bigBarCode3List.GetJsonByObj();
            }
            // Prices come from the ERP only when isSyncProductBasePrice is set. Otherwise all four
            // price keys are sent as -1. Unlike the multi-spec builders, this path leaves the
            // product's own prices unchanged.
            if (qctconfig.isSyncProductBasePrice)
            {
                sysDictionary["mktPrice"] = product.MktPrice.ToString();
                sysDictionary["price"] = product.Price.ToString();
                sysDictionary["cost"] = product.CostPrice.ToString();
                sysDictionary["MinSalePrice"] = product.MinSalePrice.ToString();
            }
            else
            {
                sysDictionary["mktPrice"] = "-1";
                sysDictionary["price"] = "-1";
                sysDictionary["cost"] = "-1";
                sysDictionary["MinSalePrice"] = "-1";
            }
            sysDictionary["SupplierCode"] = product.SupplierCode;
            sysDictionary["SupplierName"] = product.SupplierName;
            sysDictionary["PackageSpec"] = product.package;
            sysDictionary["PackSpec"] = product.PackSpec;
            sysDictionary["model"] = product.modelType;
            sysDictionary["Factory"] = product.Factory;
            // The product is on sale only when IsStop is 0; any other value sends "0".
            sysDictionary["isOnsale"] = product.IsStop == 0 ? "1" : "0";
            sysDictionary["MedType"] = product.MedType;
            sysDictionary["GeneralName"] = product.GeneralName;
            sysDictionary["ApprovalNumber"] = product.ApprovalNumber;
            sysDictionary["SupplierCode"] = product.SupplierCode;
            sysDictionary["SupplierName"] = product.SupplierName;
            sysDictionary["Volume"] = product.Volume;
            sysDictionary["Weight"] = product.Weight;
            sysDictionary["BrandName"] = product.BrandName;
            // An empty expiry, or one whose text is exactly "0001-01-01 00:00:00", is sent as an
            // empty string.
            sysDictionary["ApprovalNumberExpire"] = product.ApprovalNumberExpire.IsNullOrEmpty() ? "" : product.ApprovalNumberExpire.ToString() == "0001-01-01 00:00:00" ? "" : product.ApprovalNumberExpire.ToString();
            // An ExpireMonth of 0 is sent as an empty string rather than "0".
            sysDictionary["ExpireMonth"] = product.ExpireMonth.ToString() == "0" ? "" : product.ExpireMonth.ToString();
            sysDictionary["GSPAttr"] = product.GSPAttr;
            sysDictionary["ErpCategoryId"] = product.ErpCategoryId; ;
            sysDictionary["CategoryName"] = product.ErpCategoryName; ;
            sysDictionary["IsEnableBatch"] = product.IsEnableBatch;
            sysDictionary["IsEnableSerial"] = product.IsEnableSerial;
            sysDictionary["ValidityDay"] = product.ValidityDay;
            sysDictionary["nearValidityDay"] = product.nearValidityDay;
            // OFullName is sent as JSON only when it has entries; null or empty sends an empty
            // string.
            sysDictionary["OFullName"] = product.OFullName == null || product.OFullName.Count == 0 ? "" : product.OFullName.GetJsonByObj();
            // A new API client is built for each request from the shop's appSecret, AccessToken
            // and shopID; every request method in this class does the same.
            RaldalinServiceAPI api = new RaldalinServiceAPI(qctconfig.appSecret, qctconfig.AccessToken, qctconfig.shopID);
            result = api.UpdateProduct(sysDictionary);
            return result;
        }

        /// <summary>
        /// 获取ERP要更新的单一商品信息
        /// </summary>
        /// <param name="productList"></param>
        /// <param name="result"></param>
        /// <returns></returns>
        private bool setErpUpdateProduct(IDataBase db, RaldalinProductRelations productList, CoreAPIResult<UpdateProductResult> result, RaldalinConfig qctconfig)
        {
            // Decides and records the outcome of a single-spec update. Code 0 with result state
            // "1" returns whatever UpdateProductSuccess returns. Code 0 with any other state is a
            // rejection. A non-zero code is a call failure. Both failure cases set state "2",
            // store the product through AddProductFail, push a failure message naming the product
            // and return false.
            if (productList == null || result == null)
                return false;

            RaldalinDal raldalinDal = new RaldalinDal();
            if (result.code == 0)
            {
                // The returned state and message are copied first, so a rejection keeps the
                // platform's message while the state is then overwritten with "2".
                productList.state = result.result.state;
                productList.message = result.result.message;
                if (result.result.state == "1")
                {
                    return raldalinDal.UpdateProductSuccess(db, productList, qctconfig, result.result.message);
                }
                else
                {
                    productList.state = "2";
                    raldalinDal.AddProductFail(db, productList, qctconfig);
                    MsgPushHelper.instance(qctconfig).SendProductFail(productList.ErpProductName);
                    return false;
                }
            }
            else
            {
                productList.state = "2";
                // On a call failure the API's own message is kept; only a null message falls back
                // to the default text.
                productList.message = result.message ?? "修改商品失败";
                raldalinDal.AddProductFail(db, productList, qctconfig);
                MsgPushHelper.instance(qctconfig).SendProductFail(productList.ErpProductName);
                return false;
            }
        }

        /// <summary>
        /// 向EC平台更新多规格商品
        /// </summary>
        /// <param name="product"></param>
        /// <param name="qctconfig"></param>
        /// <returns></returns>
        private CoreAPIResult<MoreSpecUpdateProductResult> EcPlusUpdateMoreSpecProduct(RaldalinProductRelations product, RaldalinConfig qctconfig)
        {
            // Builds the colour/size payload. It has product-level fields, a Specification list
            // naming the colour and/or size axes, and one goods entry per item with its spec
            // values. The whole payload is sent as JSON under the single key "Products".
            CoreAPIResult<MoreSpecUpdateProductResult> result = new CoreAPIResult<MoreSpecUpdateProductResult>();
            var sysDictionary = new Dictionary<string, string>();

            ParamProducts paramProducts = new ParamProducts();
            paramProducts.productID = product.EcShopProductID.ToString();
            paramProducts.productNo = product.ErpProductNo;
            paramProducts.productName = product.ErpProductName;
            paramProducts.barCode = product.barCode;
            paramProducts.unit = product.unit;
            paramProducts.packageSpec = product.package;
            paramProducts.model = product.modelType;
            paramProducts.Factory = product.Factory;
            paramProducts.BrandName = product.BrandName;
            paramProducts.CategoryName = product.ErpCategoryName;
            paramProducts.SupplierCode = product.SupplierCode;
            paramProducts.SupplierName = product.SupplierName;
            paramProducts.Remark = product.remark;
            if (!string.IsNullOrEmpty(product.bigUnit1))
            {
                paramProducts.bigUnit1 = product.bigUnit1 + ":" + ((int)product.UnitRate1).ToString();
            }
            if (!string.IsNullOrEmpty(product.bigUnit2))
            {
                paramProducts.bigUnit2 = product.bigUnit2 + ":" + ((int)product.UnitRate2).ToString();
            }
            if (!string.IsNullOrEmpty(product.bigUnit3))
            {
                paramProducts.bigUnit3 = product.bigUnit3 + ":" + ((int)product.UnitRate3).ToString();
            }
            
            // This writes -1 into the product object itself. Both the payload below and the later
            // success or failure write for this product therefore see -1 prices.
            if (!qctconfig.isSyncProductBasePrice)
            {
                product.MktPrice = -1;
                product.Price = -1;
                product.CostPrice = -1;
            }


            paramProducts.mktPrice = product.MktPrice.ToString();
            paramProducts.price = product.Price.ToString();
            paramProducts.cost = product.CostPrice.ToString();
            paramProducts.isOnsale = "0";
            List<ParamSpecification> paramspecifications = new List<ParamSpecification>();
            ParamSpecification paramspecification = new ParamSpecification();
            // In this builder an ErpColorIds or ErpSizeIds of exactly "1" means the product has no
            // such axis, so that axis is left out of Specification. The DRP builder uses "0"
            // instead.
            if (product.ErpColorIds != "1")
            {
                paramspecification.Name = "颜色";
                paramspecifications.Add(paramspecification);
            }
            paramspecification = new ParamSpecification();
            if (product.ErpSizeIds != "1")
            {
                paramspecification.Name = "尺码";
                paramspecifications.Add(paramspecification);
            }
            paramProducts.Specification = paramspecifications;
            List<ParamGoods> paramgoodses = new List<ParamGoods>();
            if (product.items != null && product.items.Count > 0)
            {
                foreach (RaldalinProductRelationsDetail item in product.items)
                {
                    // Item ids of 0 are rewritten to 1 on the item itself, so 0 and 1 both count
                    // as absent below. Because this happens before GetProductFZOutID, the outer id
                    // sent is built from the rewritten ids. setErpUpdateMoreSpecProduct later
                    // recomputes it from the same items, so the two match.
                    item.ErpSizeId = item.ErpSizeId == 0 ? 1 : item.ErpSizeId;
                    item.ErpColorId = item.ErpColorId == 0 ? 1 : item.ErpColorId;
                    ParamGoods paramgoods = new ParamGoods();
                    paramgoods.outID = SyncTool.GetProductFZOutID(item);
                    // goodsID is "0" when the item has no SKU id, or when its SKU number ends with
                    // that id. For example, SKU number "P01-778" with id "778" sends "0", while id
                    // "900" sends "900".
                    if (string.IsNullOrWhiteSpace(item.EcShopSkuID)) paramgoods.goodsID = "0";
                    else paramgoods.goodsID = item.EcShopSkuNo.EndsWith(item.EcShopSkuID) ? "0" : item.EcShopSkuID;
                    paramgoods.goodsNo = item.EcShopSkuNo;
                    paramgoods.goodsName = item.EcShopSkuName;
                    // Only a null or empty item barcode falls back to the product barcode.
                    paramgoods.barCode = string.IsNullOrEmpty(item.barCode) ? product.barCode : item.barCode;
                    paramgoods.mktPrice = product.MktPrice.ToString();
                    paramgoods.price = product.Price.ToString();
                    paramgoods.Cost = product.CostPrice.ToString();
                    paramgoods.isOnsale = "0";
                    List<ParamSpecValue> paramspecvalues = new List<ParamSpecValue>();
                    ParamSpecValue paramspecvalue = new ParamSpecValue();
                    // Spec values are added size first, then colour, while Specification lists
                    // colour first. An item whose size and colour ids are both 1 gets an empty
                    // SpecValue list.
                    if (item.ErpSizeId != 1)
                    {
                        paramspecvalue.Name = "尺码";
                        paramspecvalue.Value = item.ErpSizeName;
                        paramspecvalues.Add(paramspecvalue);
                    }
                    paramspecvalue = new ParamSpecValue();
                    if (item.ErpColorId != 1)
                    {
                        paramspecvalue.Name = "颜色";
                        paramspecvalue.Value = item.ErpColorName;
                        paramspecvalues.Add(paramspecvalue);
                    }
                    paramgoods.SpecValue = paramspecvalues;
                    paramgoodses.Add(paramgoods);
                }
            }
            paramProducts.goods = paramgoodses;
            sysDictionary["Products"] = paramProducts.GetJsonByObj();

            RaldalinServiceAPI api = new RaldalinServiceAPI(qctconfig.appSecret, qctconfig.AccessToken, qctconfig.shopID);
            // The update is sent through AddMoreSpecProduct with the existing productID filled in.
            // All three multi-spec builders use this same call.
            result = api.AddMoreSpecProduct(sysDictionary);
            return result;
        }

        /// <summary>
        /// DRP form of the colour/size payload. It also sends ValidityDay, IsEnableBatch and
        /// IsEnableSerial, but not model or Factory. It treats "0" and 0 as the absent marker, does
        /// not rewrite item ids, and always uses the product barcode for every goods entry.
        /// </summary>
        private CoreAPIResult<MoreSpecUpdateProductResult> EcPlusUpdateMoreSpecProductDRP(RaldalinProductRelations product, RaldalinConfig qctconfig)
        {
            CoreAPIResult<MoreSpecUpdateProductResult> result = new CoreAPIResult<MoreSpecUpdateProductResult>();
            var sysDictionary = new Dictionary<string, string>();

            ParamProducts paramProducts = new ParamProducts();
            paramProducts.productID = product.EcShopProductID.ToString();
            paramProducts.productNo = product.ErpProductNo;
            paramProducts.productName = product.ErpProductName;
            paramProducts.SupplierCode = product.SupplierCode;
            paramProducts.SupplierName = product.SupplierName;
            paramProducts.BrandName = product.BrandName;
            paramProducts.barCode = product.barCode;
            paramProducts.CategoryName = product.ErpCategoryName;
            paramProducts.ValidityDay = product.ValidityDay;
            paramProducts.IsEnableBatch = product.IsEnableBatch;
            paramProducts.IsEnableSerial = product.IsEnableSerial;
            paramProducts.packageSpec = product.package;
            paramProducts.Remark = product.remark;
            paramProducts.unit = product.unit;
            if (!string.IsNullOrEmpty(product.bigUnit1))
            {
                paramProducts.bigUnit1 = product.bigUnit1 + ":" + ((int)product.UnitRate1).ToString();
            }
            if (!string.IsNullOrEmpty(product.bigUnit2))
            {
                paramProducts.bigUnit2 = product.bigUnit2 + ":" + ((int)product.UnitRate2).ToString();
            }
            if (!string.IsNullOrEmpty(product.bigUnit3))
            {
                paramProducts.bigUnit3 = product.bigUnit3 + ":" + ((int)product.UnitRate3).ToString();
            }

            if (!qctconfig.isSyncProductBasePrice)
            {
                product.MktPrice = -1;
                product.Price = -1;
                product.CostPrice = -1;
            }


            paramProducts.mktPrice = product.MktPrice.ToString();
            paramProducts.price = product.Price.ToString();
            paramProducts.cost = product.CostPrice.ToString();
            paramProducts.isOnsale = "0";
            List<ParamSpecification> paramspecifications = new List<ParamSpecification>();
            ParamSpecification paramspecification = new ParamSpecification();
            // Here an axis is left out only when the id text is exactly "0"; the value "1" counts
            // as present in this builder.
            if (product.ErpColorIds != "0")
            {
                paramspecification.Name = "颜色";
                paramspecifications.Add(paramspecification);
            }
            paramspecification = new ParamSpecification();
            if (product.ErpSizeIds != "0")
            {
                paramspecification.Name = "尺码";
                paramspecifications.Add(paramspecification);
            }
            paramProducts.Specification = paramspecifications;
            List<ParamGoods> paramgoodses = new List<ParamGoods>();
            if (product.items != null && product.items.Count > 0)
            {
                foreach (RaldalinProductRelationsDetail item in product.items)
                {
                    ParamGoods paramgoods = new ParamGoods();
                    paramgoods.outID = SyncTool.GetProductFZOutID(item);
                    if (string.IsNullOrWhiteSpace(item.EcShopSkuID)) paramgoods.goodsID = "0";
                    else paramgoods.goodsID = item.EcShopSkuNo.EndsWith(item.EcShopSkuID) ? "0" : item.EcShopSkuID;
                    paramgoods.goodsNo = item.EcShopSkuNo;
                    paramgoods.goodsName = item.EcShopSkuName;
                    paramgoods.barCode = product.barCode;
                    paramgoods.mktPrice = product.MktPrice.ToString();
                    paramgoods.price = product.Price.ToString();
                    paramgoods.Cost = product.CostPrice.ToString();
                    paramgoods.isOnsale = "0";
                    List<ParamSpecValue> paramspecvalues = new List<ParamSpecValue>();
                    ParamSpecValue paramspecvalue = new ParamSpecValue();
                    // Item ids are compared with 0 exactly as loaded, so an item with id 1 still
                    // gets a spec value here.
                    if (item.ErpSizeId != 0)
                    {
                        paramspecvalue.Name = "尺码";
                        paramspecvalue.Value = item.ErpSizeName;
                        paramspecvalues.Add(paramspecvalue);
                    }
                    paramspecvalue = new ParamSpecValue();
                    if (item.ErpColorId != 0)
                    {
                        paramspecvalue.Name = "颜色";
                        paramspecvalue.Value = item.ErpColorName;
                        paramspecvalues.Add(paramspecvalue);
                    }
                    paramgoods.SpecValue = paramspecvalues;
                    paramgoodses.Add(paramgoods);
                }
            }
            paramProducts.goods = paramgoodses;
            sysDictionary["Products"] = paramProducts.GetJsonByObj();

            RaldalinServiceAPI api = new RaldalinServiceAPI(qctconfig.appSecret, qctconfig.AccessToken, qctconfig.shopID);
            result = api.AddMoreSpecProduct(sysDictionary);
            return result;
        }

        /// <summary>
        /// 获取ERP要更新的多规格商品信息
        /// </summary>
        /// <param name="productList"></param>
        /// <param name="result"></param>
        /// <returns></returns>
        private bool setErpUpdateMoreSpecProduct(IDataBase db, RaldalinProductRelations productList, CoreAPIResult<MoreSpecUpdateProductResult> result, RaldalinConfig qctconfig)
        {
            // Records the outcome of a colour/size update. Code 0 with state "1" counts as
            // success; any other state, or a non-zero code, stores state "2" through
            // AddProductFail, pushes a failure message and returns false.
            if (productList != null && result.code == 0)
            {
                productList.state = result.result.state;
                productList.message = result.result.message;
                RaldalinDal raldalinDal = new RaldalinDal();
                if (result.result.state == "1")
                {//更新成功
                    // The owner details come from a second API call that looks up the SKU id of
                    // the first returned goods entry, so a success response must contain at least
                    // one goods entry.
                    CoreAPIResult<SkuListResult> resultList = GetEcShopSkuList(result.result.goods[0].skuID.ToString(), qctconfig);
                    // If the SKU lookup fails or returns an empty list, owner, product id and item
                    // SKU ids stay unchanged. The success write below still happens either way.
                    if (resultList.code == 0 && resultList.result != null && resultList.result.skuList != null && resultList.result.skuList.Count > 0)
                    {
                        productList.OwnerID = resultList.result.skuList[0].ownerID.ToInt32IfNull(0);
                        productList.OwnerNo = resultList.result.skuList[0].ownerNo;
                        productList.OwnerName = resultList.result.skuList[0].ownerName;
                        productList.EcShopProductID = result.result.productID;
                        foreach (var item in productList.items)
                        {
                            // Each item is matched to its returned goods by outer id, which must
                            // be built exactly as when the request was sent; an item with no match
                            // keeps its stored SKU id.
                            item.EcShopSkuID = result.result.goods.Find(x => x.outID == SyncTool.GetProductFZOutID(item))?.skuID.ToString() ?? item.EcShopSkuID;
                        }
                    }

                    // Whether this counts as success depends on UpdateMoreSpecProductSuccess; the
                    // platform's message is passed along with the product.
                    return raldalinDal.UpdateMoreSpecProductSuccess(db, productList, qctconfig, result.result.message);
                }
                else
                {
                    productList.state = "2";
                    raldalinDal.AddProductFail(db, productList, qctconfig);
                    MsgPushHelper.instance(qctconfig).SendProductFail(productList.ErpProductName);
                    return false;
                }
            }
            else
            {
                // A non-zero code is treated as a connection or timeout failure; the API message
                // is stored as it is, even when null.
                productList.message = result.message;
                //连接||超时异常
                RaldalinDal raldalinDal = new RaldalinDal();
                productList.state = "2";
                raldalinDal.AddProductFail(db, productList, qctconfig);
                MsgPushHelper.instance(qctconfig).SendProductFail(productList.ErpProductName);

                return false;
            }
        }

        /// <summary>
        /// Builds the attribute-based payload. Specification takes its axis names, in order, from
        /// skuAttributes. Each item becomes a goods entry whose spec values are its own attr
        /// name/value pairs. product.items and each item's attr list are iterated without null
        /// checks, so both must be present.
        /// </summary>
        private CoreAPIResult<MoreSpecUpdateProductResult> EcPlusAddNormalSpecProduct(RaldalinProductRelations product, RaldalinConfig qctconfig)
        {
            CoreAPIResult<MoreSpecUpdateProductResult> result = new CoreAPIResult<MoreSpecUpdateProductResult>();
            var sysDictionary = new Dictionary<string, string>();

            ParamProducts paramProducts = new ParamProducts();
            paramProducts.productID = product.EcShopProductID.ToString();
            paramProducts.productNo = product.ErpProductNo;
            paramProducts.productName = product.ErpProductName;
            paramProducts.barCode = product.barCode;
            paramProducts.unit = product.unit;
            paramProducts.packageSpec = product.package;
            if (!string.IsNullOrEmpty(product.bigUnit1))
            {
                paramProducts.bigUnit1 = product.bigUnit1 + ":" + ((int)product.UnitRate1).ToString();
            }
            if (!string.IsNullOrEmpty(product.bigUnit2))
            {
                paramProducts.bigUnit2 = product.bigUnit2 + ":" + ((int)product.UnitRate2).ToString();
            }
            if (!string.IsNullOrEmpty(product.bigUnit3))
            {
                paramProducts.bigUnit3 = product.bigUnit3 + ":" + ((int)product.UnitRate3).ToString();
            }

            // As in the colour/size builders, the product's own prices are overwritten with -1
            // when base prices are not synced, and the later write sees -1 too.
            if (!qctconfig.isSyncProductBasePrice)
            {
                product.MktPrice = -1;
                product.Price = -1;
                product.CostPrice = -1;
            }

            paramProducts.SupplierCode = product.SupplierCode;
            paramProducts.SupplierName = product.SupplierName;

            paramProducts.mktPrice = product.MktPrice.ToString();
            paramProducts.price = product.Price.ToString();
            paramProducts.cost = product.CostPrice.ToString();
            paramProducts.isOnsale = "0";
            List<ParamSpecification> paramspecifications = new List<ParamSpecification>();
            ParamSpecification paramspecification;
            foreach (var specification in product.skuAttributes)
            {
                paramspecification = new ParamSpecification();
                paramspecification.Name = specification.attrName;
                paramspecifications.Add(paramspecification);
            }
            paramProducts.Specification = paramspecifications;
            List<ParamGoods> paramgoodses = new List<ParamGoods>();
            foreach (var item in product.items)
            {
                ParamGoods paramgoods = new ParamGoods();
                // Outer ids in this path come from GetProductNormalOutID.
                // SetErpAddNormalSpecProduct recomputes them the same way to match returned goods
                // back to items.
                paramgoods.outID = SyncTool.GetProductNormalOutID(item);
                // As in the colour/size builders, an empty SKU id sends goodsID "0".
                paramgoods.goodsID = string.IsNullOrWhiteSpace(item.EcShopSkuID) || item.EcShopSkuNo.EndsWith(item.EcShopSkuID.ToString()) ? "0" : item.EcShopSkuID.ToString();
                paramgoods.goodsNo = item.EcShopSkuNo;
                paramgoods.goodsName = item.EcShopSkuName;
                // Only a null ErpKwBarCode falls back to the product barcode; an empty string is
                // sent as it is.
                paramgoods.barCode = item.ErpKwBarCode ?? product.barCode;
                paramgoods.mktPrice = product.MktPrice.ToString();
                paramgoods.price = product.Price.ToString();
                paramgoods.Cost = product.CostPrice.ToString();
                paramgoods.isOnsale = "0";
                List<ParamSpecValue> paramspecvalues = new List<ParamSpecValue>();
                foreach (var attr in item.attr)
                {
                    ParamSpecValue paramspecvalue = new ParamSpecValue { Name = attr.attrName, Value = attr.attrVal };
                    paramspecvalues.Add(paramspecvalue);
                }
                paramgoods.SpecValue = paramspecvalues;
                paramgoodses.Add(paramgoods);
            }
            paramProducts.goods = paramgoodses;
            sysDictionary["Products"] = paramProducts.GetJsonByObj();

            RaldalinServiceAPI api = new RaldalinServiceAPI(qctconfig.appSecret, qctconfig.AccessToken, qctconfig.shopID);
            result = api.AddMoreSpecProduct(sysDictionary);
            return result;
        }

        private bool SetErpAddNormalSpecProduct(IDataBase db, RaldalinProductRelations product, CoreAPIResult<MoreSpecUpdateProductResult> result, RaldalinConfig qctconfig)
        {
            // A single guard covers every failure: a null product, a missing result, a non-zero
            // code, a state other than "1", or no returned goods. The stored message prefers the
            // platform result's message and falls back to the API message.
            if (product == null || result?.code != 0 || result.result?.state != "1" || (result.result.goods?.Any() != true))
            {
                product.message = result?.result?.message ?? result?.message;
                //连接||超时异常
                RaldalinDal raldalinDal = new RaldalinDal();
                product.state = "2";
                raldalinDal.AddProductFail(db, product, qctconfig);
                MsgPushHelper.instance(qctconfig).SendProductFail(product.ErpProductName);

                return false;
            }

            // From here the call succeeded and at least one goods entry exists, so goods[0] is
            // always available.
            product.state = result.result.state;
            product.message = result.result.message;
            var resultList = GetEcShopSkuList(result.result.goods[0].skuID.ToString(), qctconfig);
            // If the SKU lookup fails or is empty, this returns false without calling
            // AddProductFail. The product keeps state "1" in memory and nothing is written.
            if (resultList.code != 0 || resultList.result == null || resultList.result.skuList == null || !resultList.result.skuList.Any())
            {
                return false;
            }

            // The first SKU in the list supplies the product-level SKU id, number, name and
            // specification. The specification is already in the "(x:y)" form produced by
            // GetEcShopSkuList.
            var sku = resultList.result.skuList[0];
            product.OwnerID = sku.ownerID.ToInt32IfNull(0);
            product.OwnerNo = sku.ownerNo;
            product.OwnerName = sku.ownerName;
            product.EcShopProductID = result.result.productID;
            product.EcShopSkuID = sku.skuID;
            product.EcShopSkuNo = sku.skuNo;
            product.EcShopSkuName = sku.skuName;
            product.EcShopSpecification = sku.specification;
            if (product.items != null && product.items.Any())
            {
                product.items.ForEach(i =>
                {
                    i.shopID = qctconfig.shopID;
                    i.EcShopProductID = product.EcShopProductID;
                    var outId = SyncTool.GetProductNormalOutID(i);
                    // Items are matched to returned goods by outer id. Unlike the colour/size
                    // path, an item with no match gets an empty SKU id instead of keeping its old
                    // one.
                    i.EcShopSkuID = result.result.goods.Find(j => j.outID.Equals(outId))?.skuID.ToString() ?? "";
                    i.OwnerID = product.OwnerID;
                    i.OwnerNo = product.OwnerNo;
                    i.OwnerName = product.OwnerName;
                });
            }

            // The success write goes through the shop's ERP product implementation, not RaldalinDal
            // as the other paths do.
            var hh = ERP.Version.SyncFactory.GetProduct(qctconfig.shopID.ToString());
            // Whether the run counts this product as a success depends on this call's result.
            return hh.UpdateMoreSpecProductSuccess(db, product, qctconfig, result.result.message);
        }

        /// <summary>
        /// 获取EC平台商品SKU列表
        /// </summary>
        /// <param name="skuID"></param>
        /// <param name="qctconfig"></param>
        /// <returns></returns>
        private CoreAPIResult<SkuListResult> GetEcShopSkuList(String skuID, RaldalinConfig qctconfig)
        {
            // Looks up SKUs by one SKU id and rewrites each specification text before returning
            // the API result.
            RaldalinServiceAPI raldalinApi = new RaldalinServiceAPI(qctconfig.appSecret, qctconfig.AccessToken, qctconfig.shopID);
            //POST参数
            Dictionary<string, string> sysDictionary = new Dictionary<string, string>();
            sysDictionary["skuID"] = skuID;
            CoreAPIResult<SkuListResult> result = raldalinApi.GetSkuList(sysDictionary);
            // A failed call with no result skips the reformatting and is returned as is.
            if (result != null && result.result != null && result.result.skuList != null)
            {
                foreach (var item in result.result.skuList)
                {
                    if (item.specification != null)
                    {
                        // Each specification must have at least four colon-separated parts; only
                        // the third and fourth are kept. For example, "a:b:c:d" becomes "(c:d)",
                        // and "a:b:c:d:e" also becomes "(c:d)".
                        string[] specVals = item.specification.Split(':');
                        item.specification = "(" + specVals[2] + ":" + specVals[3] + ")";
                    }
                }
            }
            return result;
        }
    }
}
