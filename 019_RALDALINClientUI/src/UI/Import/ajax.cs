/*
 * Imports spreadsheet uploads for four kinds of data, chosen by the request's mth parameter:
 * orders, products, and links from shop customers or suppliers to ERP trading units. Each path
 * reads the first posted file, checks its extension, parses rows with ExcelHelper and rejects more
 * than 500 top-level rows. The relation and product paths first reserve a per-shop export entry
 * with a fresh file path. They then match or push each row, collect failed rows with a reason, and
 * either reset that entry or append the failures into its spreadsheet before writing the counts as
 * JSON. Orders are converted from display labels to codes, nested by order ID and passed to
 * SyncGetOrder, while separate getters return each kind's stored export entry.
 */
using RALDALIN.Client.Business.Sync.ERP.Interface;
using RALDALIN.Client.Business.Sync.ERP.Version;
using RALDALIN.Client.Business.Sync.MyDBHelper;
using RALDALIN.Client.Business.Sync.RALDALIN;
using RALDALIN.Client.Business.Sync.WinServiceWork.SyncHelper;
using RALDALIN.Client.Infrastructure;
using RALDALIN.Client.Infrastructure.DataBase;
using RALDALIN.Client.Infrastructure.Excel;
using RALDALIN.Client.Infrastructure.Extension;
using RALDALIN.Client.Model.APIResult;
using RALDALIN.Client.Model.ErpStore;
using RALDALIN.Client.Model.Excel;
using RALDALIN.Client.Model.ExportResult;
using RALDALIN.Client.Model.QueryParam;
using RALDALIN.Client.UI.API;
using RALDALIN.Client.UI.Models.Product;
using RALDALIN.Client.UI.Utils;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Web;
using RALDALIN.Client.Model;
using System.Web.Script.Serialization;

namespace RALDALIN.Client.UI.UI.Import
{
    /// <summary>
    /// Request handler in which every method works on the shop from LoginUser.getLoginShopId and,
    /// for uploads, on the first file of the current request.
    /// </summary>
    public class ajax : BaseHandler
    {
        /// <summary>
        /// Upper bound on top-level rows per upload: a sheet of 500 rows passes and one of 501
        /// throws. For orders and products only the first sheet is counted.
        /// </summary>
        private const int maximportcount = 500;
        /// <summary>
        /// Keys under which ExportHelper stores each kind's per-shop export entry; the reserve,
        /// reset, fill and getter steps for one kind must all use the same key.
        /// </summary>
        private const string _exportResultCustomerCacheKey = "export_result_excel_customer_cachekey";
        private const string _exportResultSupplierCacheKey = "export_result_excel_supplier_cachekey";
        private const string _exportResultProductCacheKey = "export_result_excel_uploaderp";
        /// <summary>
        /// Routes the request to one upload method.
        /// </summary>
        public override void handler(HttpContext context)
        {
            // The value is lowercased, so "Product" and "product" reach the same branch; a value
            // that matches no case falls to default and writes no reply.
            string mth = WebHelper.GetRequestParam("mth").ToLower();

            switch (mth)
            {
                case "order":
                    UploadOrder();
                    break;
                case "product":
                    UploadProduct();
                    break;
                case "customer":
                    UploadCustomerRelations();
                    break;
                case "supplier":
                    UploadSupplierRelations();
                    break;
                default:
                    break;
            }

        }

        public void UploadSupplierRelations()
        {
            // When the file check fails, GetData returns an empty list and CheckData has already
            // written its message.
            var record = GetData<ExcelForSupplierRelationDto>();

            int shopId = LoginUser.getLoginShopId;
            // The entry is reserved before any matching, so the closing SetExportResult overload
            // finds a PhysicsPath to write failures into.
            SetExportResult(_exportResultSupplierCacheKey);

            int successNum = 0;
            int failNum = 0;
            JavaScriptSerializer serializer = new JavaScriptSerializer();
            var db = DataBaseHelper.GetDB(shopId.ToString());

            var raldalinDal = new RaldalinDal();

            // Rows that have neither a shop supplier ID nor an ERP number are dropped, and the
            // JSON round trip turns the Excel DTOs into SupplierInfoDto objects.
            var list = (record.Where(c => !c.EcShopSupplierID.IsNullOrWhiteSpace() || !c.ErpBtypeNo.IsNullOrWhiteSpace()).GetJsonByObj()).ParseFormJson<List<SupplierInfoDto>>();

            // With nothing left to match, zero counts are written and no ERP lookup runs.
            if (list == null || !list.Any())
            {
                WebHelper.ResponseWrite(new { successNum, failNum }.GetJsonByObj());
                return;
            }


            // Rows returned by GetNoOperationSupplier are counted as successes with no further
            // work, and list rows with the same EcShopSupplierID are removed. For example, 10 rows
            // with distinct IDs and 3 returned leave 7 to match.
            var storeObj = raldalinDal.GetNoOperationSupplier(DataBaseHelper.GetDB(shopId.ToString()), list, shopId);
            successNum += storeObj.Count;
            list = list.Where(item => !storeObj.Select(y => y.EcShopSupplierID).Contains(item.EcShopSupplierID)).ToList();

            // The ERP access object is chosen per shop by SyncFactory; its
            // GetRaldalinSupplierRelations does the lookup inside the loop.
            var erpDal = SyncFactory.GetConfig(shopId.ToString());



            var errorList = new List<RaldalinSupplierRelations>();
            var raldalinConfig = GetRaldalinConfig();

            // Each row is handled on its own. A return inside the lambda only moves on to the next
            // row, and the captured successNum and failNum carry the totals out.
            list.ForEach(x =>
            {
                var addData = new RaldalinSupplierRelations { EcShopSupplierID = x.EcShopSupplierID, EcShopSupplierName = x.EcShopSupplierName, EcShopSupplierNo = x.EcShopSupplierNo,shopID = shopId };
                var query = new QueryPageParam
                {
                    shopId = shopId,
                    cfg = raldalinConfig,
                    pageIndex =1,
                    pageSize = 10,
                    dicWhere = new Dictionary<string, string>
                        {
                            {"ErpNo",x.ErpBtypeNo.IsNullOrWhiteSpace()?x.EcShopSupplierNo:x.ErpBtypeNo},
                            { "ErpNoQueryOperator",QueryOperator.Exact.ToString()}
                        }
                };

                int total = 0;
                // Searches the ERP by the given ERP number, or by the shop supplier number when
                // that is blank, and reads page 1 with up to 20 rows.
                var data = erpDal.GetRaldalinSupplierRelations(db, x.ErpBtypeNo.IsNullOrWhiteSpace() ? x.EcShopSupplierNo : x.ErpBtypeNo, "", "0", shopId, 1, 20, out total);
                if (data == null || !data.Any())
                {
                    addData.message = "不存在匹配的Erp供应商";
                    errorList.Add(addData);
                    failNum++;
                    return;
                }
                // The ERP lookup may return near matches, so only rows whose ERP number equals the
                // trimmed shop supplier number or the trimmed given ERP number are kept. A null
                // field is compared as null instead of being trimmed.
                var data2 = data.FindAll(j => j.ErpBtypeNo == x.EcShopSupplierNo?.Trim() || j.ErpBtypeNo == x.ErpBtypeNo?.Trim());
                if (data2 == null || !data2.Any())
                {
                    addData.message = "不存在匹配的Erp供应商";
                    errorList.Add(addData);
                    failNum++;
                    return;
                }
                // Two or more exact matches are ambiguous, so the row fails instead of picking
                // one.
                if (data2.Count > 1)
                {
                    addData.message = "存在匹配多个Erp供应商";
                    errorList.Add(addData);
                    failNum++;
                    return;
                }

                // With exactly one match left, its ERP number, name, ID and type are copied onto
                // the relation before it is saved.
                var dataObj = data2.FirstOrDefault();
                addData.ErpBtypeNo = dataObj.ErpBtypeNo;
                addData.ErpBtypeName = dataObj.ErpBtypeName;
                addData.ErpBtypeID = dataObj.ErpBtypeID;
                addData.ERPType = dataObj.ERPType;
                // SetSupplierRelations stores the pairing; a false result becomes a failure row
                // with a reason instead of an exception.
                if (raldalinDal.SetSupplierRelations(db, addData, "1"))
                {
                    successNum++;
                }
                else
                {
                    addData.message = "设置供应商关系失败";
                    errorList.Add(addData);
                    failNum++;

                }
            });

            // When errorList is empty, this call still writes the counts and resets the reserved
            // export entry.
            SetExportResult(shopId, successNum, failNum, _exportResultSupplierCacheKey, errorList, _buildSupplierErrorExcel);
        }

        public void UploadCustomerRelations()
        {
            var record = GetData<ExcelForCustomerRelationDto>();

            // Same flow as the supplier import, but rows are keyed by shop store and the ERP
            // lookup goes through CustomerMemberRouter.
            int shopId = LoginUser.getLoginShopId;
            SetExportResult(_exportResultCustomerCacheKey);

            int successNum = 0;
            int failNum = 0;
            JavaScriptSerializer serializer = new JavaScriptSerializer();
            var db = DataBaseHelper.GetDB(shopId.ToString());

            var raldalinDal = new RaldalinDal();

            // Rows with neither a shop store ID nor an ERP number are dropped before the JSON
            // conversion to StoreInfoDto.
            var list = (record.Where(c => !c.EcShopStoreID.IsNullOrWhiteSpace() || !c.ErpBtypeNo.IsNullOrWhiteSpace()).GetJsonByObj()).ParseFormJson<List<StoreInfoDto>>();

            if (list == null || !list.Any())
            {
                WebHelper.ResponseWrite(new { successNum, failNum }.GetJsonByObj());
                return;
            }


            // Rows returned by GetNoOperationStore count as successes and are removed by
            // EcShopStoreID before matching.
            var storeObj = raldalinDal.GetNoOperationStore(DataBaseHelper.GetDB(shopId.ToString()), list, shopId);
            successNum += storeObj.Count;
            list = list.Where(item => !storeObj.Select(y => y.EcShopStoreID).Contains(item.EcShopStoreID)).ToList();

            var erpDal = SyncFactory.GetConfig(shopId.ToString());



            var errorList = new List<RaldalinCustomerRelations>();
            var raldalinConfig = GetRaldalinConfig();

            list.ForEach(x =>
            {
                // -999 is the fallback passed to ToInt32IfNull, and any row whose converted ID
                // equals it is rejected below before the ERP lookup runs.
                var addData = new RaldalinCustomerRelations { EcShopStoreID = x.EcShopStoreID.ToInt32IfNull(-999), EcShopStoreName = x.EcShopStoreName, EcShopStoreNo = x.EcShopStoreNo, shopID = shopId };
                if (addData.EcShopStoreID == -999)
                {
                    addData.message = "商城包含有不为数字的值";
                    errorList.Add(addData);
                    failNum++;
                    return;
                }
                var query = new QueryPageParam
                {
                    shopId = shopId,
                    cfg = raldalinConfig,
                    pageIndex = 1,
                    pageSize = 10,
                    dicWhere = new Dictionary<string, string>
                        {
                            {"ErpNo",x.ErpBtypeNo.IsNullOrWhiteSpace()?x.EcShopStoreNo:x.ErpBtypeNo},
                            { "ErpNoQueryOperator",QueryOperator.Exact.ToString()}
                        }
                };
                // The lookup uses an exact ErpNo filter, built from the ERP number or from the
                // store number when the ERP number is blank, and reads page 1 with up to 10 rows.
                var data = CustomerMemberRouter.GetRaldalinCustomerRelationList(db, query).data;
                if (data == null || !data.Any())
                {
                    addData.message = "不存在匹配的Erp往来单位";
                    errorList.Add(addData);
                    failNum++;
                    return;
                }
                // The candidate's ERP number is compared with the trimmed shop store number and
                // with the trimmed given ERP number; a null field is compared as null.
                var data2 = data.FindAll(j => j.ErpBtypeNo == x.EcShopStoreNo?.Trim() || j.ErpBtypeNo == x.ErpBtypeNo?.Trim());
                if (data2 == null || !data2.Any())
                {
                    addData.message = "不存在匹配的Erp往来单位";
                    errorList.Add(addData);
                    failNum++;
                    return;
                }
                // As with suppliers, an ambiguous match fails the row instead of choosing one.
                if (data2.Count > 1)
                {
                    addData.message = "存在匹配多个Erp往来单位";
                    errorList.Add(addData);
                    failNum++;
                    return;
                }

                var dataObj = data2.FirstOrDefault();
                addData.ErpBtypeNo = dataObj.ErpBtypeNo;
                addData.ErpBtypeName = dataObj.ErpBtypeName;
                addData.ErpBtypeID = dataObj.ErpBtypeID;
                addData.ERPType = dataObj.ERPType;
                // Stores the store-to-ERP pairing; a false result is recorded as a failure row
                // with a reason.
                if (raldalinDal.SetStoreRelations(db, addData, "1"))
                {
                    successNum++;
                }
                else
                {
                    addData.message = "设置往来单位关系失败";
                    errorList.Add(addData);
                    failNum++;

                }
            });

            // Like the supplier path, this writes the counts even when every remaining row succeeded.
            SetExportResult(shopId, successNum, failNum, _exportResultCustomerCacheKey, errorList, _buildCustomerErrorExcel);
        }

        public void UploadOrder()
        {
            // Only the first posted file is read. When the check fails, CheckData has already
            // written the reply.
            var file = HttpContext.Current.Request.Files[0];
            if (!CheckData(file)) return;

            // Four sheets are parsed into a tuple: orders, order items, child orders and
            // child-order items. They are joined below by orderID and childOrderID.
            var record = ExcelHelper.Instance.GetExcelData<ExcelForOrderDto, ExcelForOrderitem, ExcelForOrderchildren, ExcelForChildorderchildren>(file.InputStream);
            // Only the order sheet counts toward the row limit; the item sheets may hold more
            // rows.
            if (record.Item1 != null && record.Item1.Count > maximportcount)
            {
                throw new Exception(string.Format("导入数据不能超过{0}，请分批导入。", maximportcount));
            }
            var list = record.Item1;


            if (list == null || list.Count == 0)
            {
                WebHelper.ResponseWrite(new { msg = "空数据" }.GetJsonByObj());
                return;
            }

            // 格式转换
            list.ForEach(o =>
            {
                // Label columns are replaced in place with codes before serialization, so
                // OrderIndexResult receives the codes and not the labels.
                o.payMent = GetPayment(o.payMent);
                o.tradeStatus = GetTradeStatus(o.tradeStatus);
                o.userType = GetUserType(o.userType);
                // Items and child orders are attached by orderID, and a row whose orderID matches
                // no order is never attached to anything.
                o.orderItems = record.Item2
                    .Where(i => i.orderID == o.orderID).ToList();
                o.orderChildrens = record.Item3
                    .Where(i => i.orderID == o.orderID).ToList();
                if (o.orderItems != null && o.orderItems.Count > 0)
                {
                    o.orderItems.ForEach(i =>
                    {
                        i.skuOwnerType = GetUserType(i.skuOwnerType);
                        i.productType = GetProductType(i.productType);
                    });
                }
                if (o.orderChildrens != null && o.orderChildrens.Count > 0)
                {
                    o.orderChildrens.ForEach(i =>
                    {
                        SetOrderChildrenItems(i, record);
                    });
                }
            });

            // Database and config both come from the logged-in shop; SyncGetOrder is built with
            // the same config that is passed to its calls.
            var db = DataBaseHelper.GetDB(LoginUser.getLoginShopId.ToString());
            var cfg = new RaldalinDal().GetRaldalinConfig(db, LoginUser.getLoginShopId.ToString());
            var getOrder = new SyncGetOrder(cfg);

            // The JSON round trip turns the nested Excel DTOs, with the codes already filled in,
            // into OrderIndexResult objects.
            var orderResult = list.GetJsonByObj().ParseFormJson<List<OrderIndexResult>>();
            if (list != null && list.Any())
            {
                // Marking runs on the converted list before splitDo is given the same list.
                getOrder.MarkRaldalinOriginalOrder(orderResult, cfg);
                getOrder.splitDo(cfg, orderResult, 0);
            }


            // successNum is the number of converted orders and failNum is fixed at 0; no per-order
            // outcome is read back from SyncGetOrder here.
            WebHelper.ResponseWrite(new { errorUrl = 0, successNum = orderResult.Count, failNum = 0 }.GetJsonByObj());
        }

        public void UploadProduct()
        {
            var file = HttpContext.Current.Request.Files[0];
            if (!CheckData(file)) return;

            // Reserved before parsing, so the entry already points at a fresh file even when the
            // row limit below throws.
            SetExportResult(_exportResultProductCacheKey);

            // Three sheets are parsed: products, SKUs and units, all joined by productID.
            var record = ExcelHelper.Instance
                .GetExcelData<ExcelForProductDto, ExcelForSkulist, ExcelForUnit>(file.InputStream);
            if (record.Item1 != null && record.Item1.Count > maximportcount)
            {
                throw new Exception(string.Format("导入数据不能超过{0}，请分批导入。", maximportcount));
            }
            var list = record.Item1;
            if (list == null || list.Count == 0)
            {
                WebHelper.ResponseWrite(new { msg = "空数据" }.GetJsonByObj());
                return;
            }
            var shopId = LoginUser.getLoginShopId;
            //格式转换
            list.ForEach(p =>
            {
                p.ownerType = GetOwnerType(p.ownerType);
                p.isonsale = GetIsOnSale(p.isonsale);
                p.inrecycled = GetInrecycled(p.inrecycled);
                // Only unit rows with a blank skuID become product units. With unit rows (P1,
                // blank) and (P1, S1), only the first attaches to P1; those units are later copied
                // onto every SKU.
                p.units = record.Item3
                    .Where(u => u.productID == p.productID && u.skuID.IsNullOrWhiteSpace())
                    .ToList();
                p.skuList = record.Item2
                    .Where(it => it.productID == p.productID)
                    .ToList();
                p.skuList?.ForEach(s =>
                {
                    s.ownerType = GetOwnerType(s.ownerType);
                });
                p.units?.ForEach(s =>
                {
                    // baseUnit becomes "1" only for the exact listed label; any other value, null
                    // included, gives "0".
                    s.baseUnit = s.baseUnit == "是" ? "1" : "0";
                });
            });
            // Each product row becomes an original-product record. Its OriginalInfo holds the
            // converted row as JSON, which PushToERP later parses back into Product.
            var ecShopProductsList = list != null
                ? list.Select(i =>
                {
                    var ecShopProduct = new RaldalinEcShopOriginalProduct
                    {
                        ShopId = shopId,
                        EcShopProductId = i.productID,
                        EcShopProductNo = i.productNo,
                        EcShopProductName = i.productName,
                        OriginalInfo = i.GetJsonByObj(),
                        EcShopSkuList = i.skuList?.Select(j => new RaldalinEcShopOriginalProductDetail
                        {
                            ShopId = shopId,
                            EcShopProductId = j.productID,
                            EcShopProductNo = i.productNo,
                            EcShopProductName = i.productName,
                            EcShopSkuId = j.skuID,
                            EcShopSkuNo = j.skuNo,
                            EcShopSkuName = j.skuName,
                            Specification = SyncTool.GetEcShopSpecification(j.specification),
                            OwnerId = j.ownerID,
                            OwnerNo = j.ownerNo,
                            OwnerName = j.ownerName
                        }).ToList()
                    };
                    return ecShopProduct;
                }).ToList()
                : null;
            if (ecShopProductsList == null || !ecShopProductsList.Any())
            {
                throw new ApiException("当前页数据为空");
            }
            var cfg = GetRaldalinConfig();
            var db = DataBaseHelper.GetDB(LoginUser.getLoginShopId.ToString());
            var productDal = SyncFactory.GetProduct(shopId.ToString());
            var addList = new List<RaldalinEcShopOriginalProduct>();
            var errorList = new List<RaldalinEcShopOriginalProductDetailViewModel>();
            // A false save result marks every product failed with the same message, and nothing is
            // pushed to the ERP.
            if (!productDal.SaveEcShopOriginalProduct(db, ecShopProductsList))
            {
                ecShopProductsList.ForEach(i =>
                {
                    var site = new RaldalinEcShopOriginalProductDetailViewModel
                    {
                        EcShopProductId = i.EcShopProductId,
                        EcShopProductNo = i.EcShopProductNo,
                        EcShopProductName = i.EcShopProductName,
                        Message = "保存商城原始数据失败"
                    };
                    errorList.Add(site);
                });
            }
            else
            {
                addList = ecShopProductsList;
            }
            if (addList.Any())
            {
                // PushToERP's result replaces errorList. It runs only after a successful save, so
                // save failures and push failures never mix.
                errorList = PushToERP(db, productDal, cfg, addList);
            }
            // failCount counts distinct products, not SKUs. With 3 products where P1 has two
            // failing SKUs, errorList has 2 rows, failCount is 1 and successCount is 2.
            var failCount = errorList.GroupBy(i => i.EcShopProductId).Count();
            var successCount = ecShopProductsList.Count - failCount;
            SetExportResult(shopId, successCount, failCount, _exportResultProductCacheKey, errorList, _buildProductErrorExcel);
        }

        /// <summary>
        /// Writes the stored customer export entry as JSON, including its state and download URL.
        /// </summary>
        public void GetSetCustomerExportResult()
        {
            ExportResult entity = ExportHelper.Instance
                .GetExportResult<ExportResult>(LoginUser.getLoginShopId,
                    _exportResultCustomerCacheKey);
            WebHelper.ResponseWrite(entity.GetJsonByObj());
        }

        /// <summary>
        /// Same as the customer getter, for the supplier key.
        /// </summary>
        public void GetSetSupplierExportResult()
        {
            ExportResult entity = ExportHelper.Instance
                .GetExportResult<ExportResult>(LoginUser.getLoginShopId,
                    _exportResultSupplierCacheKey);
            WebHelper.ResponseWrite(entity.GetJsonByObj());
        }


        /// <summary>
        /// Same as the customer getter, for the product key.
        /// </summary>
        public void GetSetProductExportResult()
        {
            ExportResult entity = ExportHelper.Instance
                .GetExportResult<ExportResult>(LoginUser.getLoginShopId,
                    _exportResultProductCacheKey);
            WebHelper.ResponseWrite(entity.GetJsonByObj());
        }

        /// <summary>
        /// Serves all three import keys. It deletes the previous file and resets the entry to
        /// NotExport with no paths, or does nothing when the shop has no entry for the key.
        /// </summary>
        public void DeleteSetCustomerExportFile(string key)
        {
            var shopId = LoginUser.getLoginShopId;
            ExportResult entity = ExportHelper.Instance
                .GetExportResult<ExportResult>(shopId,
                    key);
            if (entity == null)
            {
                return;
            }
            ExportHelper.Instance.DeleteExportFile(entity.PhysicsPath);
            entity.PhysicsPath = null;
            entity.DownLoadFileUrl = null;
            entity.State = ExportStateType.NotExport;

            ExportHelper.Instance.SetExportResult(shopId, key,
                entity);
        }

        #region 订单中的转换

        /// <summary>
        /// 回收站状态
        /// </summary>
        /// <param name="inrecycled"></param>
        /// <returns></returns>
        private string GetInrecycled(string inrecycled)
        {
            // Anything other than the two listed labels, null included, maps to "0", the same code
            // as the second label.
            switch (inrecycled)
            {
                case "是":
                    return "1";
                case "否":
                    return "0";
                default:
                    return "0";
            }
        }

        /// <summary>
        /// 是否上架
        /// </summary>
        /// <param name="isonsale"></param>
        /// <returns></returns>
        private string GetIsOnSale(string isonsale)
        {
            // The default is "1", so a blank or unknown sale state gets the same code as the first
            // label; for example, null gives "1".
            switch (isonsale)
            {
                case "上架":
                    return "1";
                case "下架":
                    return "0";
                default:
                    return "1";
            }
        }

        /// <summary>
        /// 商品类型
        /// </summary>
        /// <param name="ownerType"></param>
        /// <returns></returns>
        private string GetOwnerType(string ownerType)
        {
            // The third label and any unknown value, null included, both give "2".
            switch (ownerType)
            {
                case "供应商":
                    return "0";
                case "商家":
                    return "1";
                case "未知":
                    return "2";
                default:
                    return "2";
            }
        }

        /// <summary>
        /// A child order gets the same label conversion as an order, plus its own item rows from
        /// the fourth sheet, matched by childOrderID.
        /// </summary>
        private void SetOrderChildrenItems(ExcelForOrderchildren i, Tuple<List<ExcelForOrderDto>, List<ExcelForOrderitem>, List<ExcelForOrderchildren>, List<ExcelForChildorderchildren>> record)
        {
            i.userType = GetUserType(i.userType);
            i.tradeStatus = GetTradeStatus(i.tradeStatus);
            i.childOrderChildrens = record.Item4.Where(it => it.childOrderID == i.childOrderID).ToList();
            if (i.childOrderChildrens != null && i.childOrderChildrens.Count > 0)
            {
                i.childOrderChildrens.ForEach(j =>
                {
                    j.skuOwnerType = GetUserType(j.skuOwnerType);
                    j.productType = GetProductType(j.productType);
                });
            }
        }

        /// <summary>
        /// 货品类型
        /// </summary>
        /// <param name="productType"></param>
        /// <returns></returns>
        private string GetProductType(string productType)
        {
            // Any label except the second listed one, null included, gives "0".
            switch (productType)
            {
                case "正常商品":
                    return "0";
                case "赠品":
                    return "1";
                default:
                    return "0";
            }
        }

        /// <summary>
        /// 转换用户类型
        /// </summary>
        /// <param name="userType"></param>
        /// <returns></returns>
        private string GetUserType(string userType)
        {
            // Also used for the skuOwnerType columns of items. An unknown or null label gives "2",
            // the same code as the first label.
            switch (userType)
            {
                case "总平台":
                    return "2";
                case "店铺":
                    return "1";
                case "供应商":
                    return "0";
                case "区域运营商":
                    return "3";
                default:
                    return "2";
            }
        }

        /// <summary>
        /// 订单状态
        /// </summary>
        /// <param name="tradeStatus"></param>
        /// <returns></returns>
        private string GetTradeStatus(string tradeStatus)
        {
            // Converts the label by enum description into OrderTradeStatusEnum and then to a
            // string. The result for an unmatched label depends on ToEnumByDescription and
            // ToStringIfNull.
            return (tradeStatus.ToEnumByDescription<OrderTradeStatusEnum>()).ToStringIfNull();

        }



        /// <summary>
        /// 转换支付方式
        /// </summary>
        /// <param name="payMent"></param>
        /// <returns></returns>
        private string GetPayment(string payMent)
        {
            // Unknown or null payment labels give "1", the same code as the first label.
            switch (payMent)
            {
                case "在线支付":
                    return "1";
                case "线下支付":
                    return "2";
                case "货到付款":
                    return "3";
                default:
                    return "1";
            }
        }

        #endregion

        #region 商品中的操作

        /// <summary>
        /// 推送到ERP
        /// </summary>
        /// <param name="db"></param>
        /// <param name="productDal"></param>
        /// <param name="cfg"></param>
        /// <param name="addList"></param>
        /// <returns></returns>
        private List<RaldalinEcShopOriginalProductDetailViewModel> PushToERP(IDataBase db, IProduct productDal, RaldalinConfig cfg, List<RaldalinEcShopOriginalProduct> addList)
        {
            // Returns null only for an empty list; UploadProduct calls it only when addList has
            // rows.
            if (addList == null || !addList.Any())
            {
                return null;
            }
            List<RaldalinEcShopOriginalProductDetailViewModel> errorList = new List<RaldalinEcShopOriginalProductDetailViewModel>();
            for (int i = 0; i < addList.Count; i++)
            {
                var model = addList[i];
                // OriginalInfo is parsed back into the converted product row, so skuList and units
                // come from the sheets. Products with no SKUs are skipped, produce no error rows
                // and so count as successes.
                var product = model.OriginalInfo.ParseFormJson<Product>();
                if (product == null || product.skuList == null || !product.skuList.Any())
                {
                    continue;
                }
                var errorStateList = AddErpProductbyEcShopSku(db, productDal, cfg, model, product);
                errorList.AddRange(errorStateList);
            }
            return errorList;
        }

        /// <summary>
        /// 添加ERP商品
        /// </summary>
        /// <param name="db"></param>
        /// <param name="productDal"></param>
        /// <param name="cfg"></param>
        /// <param name="item"></param>
        /// <param name="ecShopProdeuct"></param>
        /// <returns></returns>
        private List<RaldalinEcShopOriginalProductDetailViewModel> AddErpProductbyEcShopSku(IDataBase db, IProduct productDal, RaldalinConfig cfg, RaldalinEcShopOriginalProduct item, Product ecShopProdeuct)
        {
            var skuList = ecShopProdeuct.skuList;
            var unitList = ecShopProdeuct.units;
            var erroStateList = new List<RaldalinEcShopOriginalProductDetailViewModel>();
            foreach (var sku in skuList)
            {
                try
                {
                    // Every SKU gets the product's shared unit list and packageSpec, so units are
                    // set per product, not per SKU.
                    sku.units = unitList;
                    sku.packageSpec = ecShopProdeuct.packageSpec;
                    var result = productDal.AddProduct(db, cfg, sku);
                    if (!result.IsSuccess)
                    {
                        // A failed result is turned into an exception so it takes the same catch
                        // as thrown errors; a null message falls back to the default text.
                        throw new Exception(result.message ?? "推送商城商品到ERP关系表失败");
                    }
                }
                catch (Exception ex)
                {
                    // The error row reuses the SKU's detail record when its skuID matches, which
                    // keeps the SKU number, name and specification for the failure sheet.
                    // Otherwise only the product fields are filled.
                    var site = item.EcShopSkuList?.Find(s => s.EcShopSkuId == sku.skuID);
                    var errorState = site == null
                        ? new RaldalinEcShopOriginalProductDetailViewModel
                        {
                            EcShopProductId = item.EcShopProductId,
                            EcShopProductNo = item.EcShopProductNo,
                            EcShopProductName = item.EcShopProductName
                        }
                        : site.Copy<RaldalinEcShopOriginalProductDetailViewModel>();

                    errorState.Message = ex.Message;
                    erroStateList.Add(errorState);
                }
            }
            return erroStateList;
        }

        #endregion

        #region 导出失败excel的操作
        /// <summary>
        /// Expects the entry reserved by SetExportResult(string key); ac turns the failed rows into
        /// sheet data aimed at that entry's PhysicsPath.
        /// </summary>
        private void SetExportResult<T>(int shopId, int successNum, int failNum, string key, List<T> errorList, Func<List<T>, string, ExcelData> ac)
        {
            // With no errors there is no spreadsheet; the counts are written and the entry is
            // reset to NotExport.
            if (errorList == null || errorList.Count == 0)
            {
                DeleteSetCustomerExportFile(key);
                WebHelper.ResponseWrite(new { errorUrl = 0, successNum, failNum }.GetJsonByObj());
                return;
            }
            // The entry read here is the one reserved at the start of the upload, so reserving it
            // earlier is required.
            ExportResult entity = ExportHelper.Instance
                .GetExportResult<ExportResult>(shopId, key);
            try
            {
                // AppendData writes the rows into the file at PhysicsPath. A false isSuccess is
                // rethrown so it takes the same catch as builder errors.
                var data = ac(errorList, entity.PhysicsPath);
                var dataResult = ExcelHelper.Instance.AppendData(data);
                if (!dataResult.isSuccess)
                {
                    throw new Exception(dataResult.msg);
                }
            }
            catch (Exception e)
            {
                ILog logHelper = new LogHelper();
                // On failure the entry is marked ErrorExport with the message and saved, so the
                // getters report the error; the reply below still carries the counts.
                entity.State = ExportStateType.ErrorExport;
                entity.ErrorMsg = e.Message;
                ExportHelper.Instance.SetExportResult(shopId, key,
                    entity);
                logHelper.WriteTraceLog(e);
            }
            // errorUrl is always 0 here; the download link is fetched separately through the
            // matching getter.
            WebHelper.ResponseWrite(new { errorUrl = 0, successNum, failNum }.GetJsonByObj());
        }

        /// <summary>
        /// Reserves an export entry: it removes any previous file, allocates a new file name with
        /// its physical path and relative URL, and saves the entry as Exporting under the key.
        /// </summary>
        private void SetExportResult(string key)
        {
            DeleteSetCustomerExportFile(key);
            string exportFileName = ExportHelper.Instance.GetExportFileName();
            string phiPath =
                ExportHelper.Instance.GetFilePhysicsPath(HttpContext.Current, exportFileName);
            string filePath =
                ExportHelper.Instance.GetFileRelativeUrl(HttpContext.Current, exportFileName);
            ExportResult entity = new ExportResult
            {
                DownLoadFileUrl = filePath,
                PhysicsPath = phiPath,
                State = ExportStateType.Exporting
            };
            ExportHelper.Instance.SetExportResult(LoginUser.getLoginShopId, key,
                entity);
        }

        /// <summary>
        /// 失败往来单位EXCEL
        /// </summary>
        /// <returns></returns>
        private ExcelData _buildCustomerErrorExcel(List<RaldalinCustomerRelations> list, string filePath)
        {
            // An empty list gives an ExcelData with no path or rows. The generic SetExportResult
            // handles empty lists before this builder is called.
            var data = new ExcelData() { };
            if (list == null || !list.Any()) return data;
            data.filePath = filePath;
            data.sheetName = "匹配失败往来单位信息";
            data.RowHead = new List<string>(){
                      "商城商家编号","商城商家名称","失败原因"
                    };
            // One sheet row per failed relation, in header order: store number, store name,
            // reason.
            data.RowData = list.Select(i =>
                    new List<string>{
                        i.EcShopStoreNo,i.EcShopStoreName,i.message
                    }).ToList();
            return data;
        }

        /// <summary>
        /// 失败商品EXCEL
        /// </summary>
        /// <returns></returns>
        private ExcelData _buildProductErrorExcel(List<RaldalinEcShopOriginalProductDetailViewModel> list, string filePath)
        {
            var data = new ExcelData() { };
            if (list == null || !list.Any()) return data;
            data.filePath = filePath;
            data.sheetName = "匹配失败商品信息";
            data.RowHead = new List<string>(){
                      "商城商品编号","商城商品名称","商城货品编号","商城货品名称","规格","失败原因"
                    };
            // Six columns per failed SKU. Rows built only from product fields leave the SKU
            // number, name and specification cells null.
            data.RowData = list.Select(i =>
                    new List<string>{
                        i.EcShopProductNo,i.EcShopProductName,i.EcShopSkuNo,i.EcShopSkuName,i.Specification,i.Message
                    }).ToList();
            return data;
        }
        /// <summary>
        /// 失败供应商EXCEL
        /// </summary>
        /// <returns></returns>
        private ExcelData _buildSupplierErrorExcel(List<RaldalinSupplierRelations> list, string filePath)
        {
            var data = new ExcelData() { };
            if (list == null || !list.Any()) return data;
            data.filePath = filePath;
            data.sheetName = "匹配失败往来单位信息";
            data.RowHead = new List<string>(){
                      "商城供应商编号","商城供应商名称","失败原因"
                    };
            // One sheet row per failed supplier: supplier number, supplier name, reason.
            data.RowData = list.Select(i =>
                    new List<string>{
                        i.EcShopSupplierNo,i.EcShopSupplierName,i.message
                    }).ToList();
            return data;
        }
        #endregion

        /// <summary>
        /// Reads all rows of a single-sheet upload into T.
        /// </summary>
        private List<T> GetData<T>() where T : class, new()
        {
            var file = HttpContext.Current.Request.Files[0];
            if (CheckData(file))
            {
                var record = ExcelHelper.Instance.GetExcelData<T>(file.InputStream);
                // The limit is checked on the whole parsed list: 500 rows pass and 501 throw.
                if (record.Count > maximportcount)
                {
                    throw new Exception(string.Format("导入数据不能超过{0}，请分批导入。", maximportcount));
                }
                return record;
            }
            return new List<T>();

        }

        /// <summary>
        /// 导入数据基础验证
        /// </summary>
        /// <param name="file"></param>
        /// <returns></returns>
        private bool CheckData(HttpPostedFile file)
        {
            // A missing file writes a message and returns false; callers then stop or treat the
            // upload as empty.
            if (file == null)
            {
                WebHelper.ResponseWrite(new { msg = "请选择文件" }.GetJsonByObj());
                return false;
            }

            string fileExt = Path.GetExtension(file.FileName);
            // The extension is lowercased first, so ".XLSX" passes. Any other extension, or none
            // at all, writes a message and returns false.
            if (fileExt.ToLower() != ".xls" && fileExt.ToLower() != ".xlsx")
            {
                WebHelper.ResponseWrite(new { msg = "上传的文件格式不正确" }.GetJsonByObj());
                return false;
            }
            return true;
        }
    }
}
