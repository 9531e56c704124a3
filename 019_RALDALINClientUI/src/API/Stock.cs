/*
 * Stock-related API actions for the current shop: SKU stock lookup, paged warehouse and
 * goods-stock lists, paged serial-number lists and pushing outbound delivery documents. Each
 * action reads the "data" request parameter as JSON and validates it. It then gets the shop's
 * database from DataBaseHelper.GetDB and a shop-specific implementation from SyncFactory, and
 * hands both to that implementation. The goods-stock list and the delivery push also load the
 * shop's Raldalin configuration through RaldalinDal. SetOFullName rewrites owner names on a
 * fetched stock page, and failures surface as ApiException.
 */
using RALDALIN.Client.Business.Sync.ERP.Interface;
using RALDALIN.Client.Business.Sync.ERP.Version;
using RALDALIN.Client.Business.Sync.MyDBHelper;
using RALDALIN.Client.Business.Sync.RALDALIN;
using RALDALIN.Client.Infrastructure;
using RALDALIN.Client.Infrastructure.Extension;
using RALDALIN.Client.Model;
using RALDALIN.Client.Model.APIParam;
using RALDALIN.Client.Model.Enum;
using RALDALIN.Client.Model.QueryParam;
using RALDALIN.Client.Model.LANMENEX;
using RALDALIN.Client.Model.QueryResult;
using RALDALIN.Client.UI;
using System;
using System.Collections.Generic;
using System.Linq;

namespace RALDALIN.Client.UI.API
{
    public class Stock : APIBase
    {
        /// <summary>
        /// Returns stock rows for a comma-separated SKU list. Rows for requested SKUs the query did
        /// not return are padded in as zero placeholders.
        /// </summary>
        public object GetStock()
        {
            var get = WebHelper.GetRequestParam("data").ParseFormJson<ParamStock>();
            if (get == null)
                throw new ApiException(3000001, "请传入data参数信息");
            var skuNo = get.skus;
            if (string.IsNullOrWhiteSpace(skuNo))
                throw new ApiException(3000001, "请传入skus参数信息");
            // The split does not trim, so "A, B" yields "A" and " B", and empty pieces also count
            // toward the limit of 30.
            var skus = skuNo.Split(',');
            if (skus.Length > 30)
                throw new ApiException(3000001, "每次查询数量不能超过30");
            // stockNo is passed on as received, without validation.
            var stockno = get.stockNo;

            var db = DataBaseHelper.GetDB(shop.ID + "");
            var XQStock = SyncFactory.GetStock(shop.ID + "");
            List<StockGoodsQuery> data = null;
            // stockType 1 queries virtual stock, 2 physical stock, and any other value, including
            // an absent one, the general stock query.
            switch (get.stockType)
            {
                case 1:
                    data = XQStock.GetGoodsVirtualStocksBySkuNo(db, skus.ToList(), stockno);
                    break;
                case 2:
                    data = XQStock.GetGoodsPhysicalStocksBySkuNo(db, skus.ToList(), stockno);
                    break;
                default:
                    data = XQStock.GetGoodsStocksBySkuNo(db, skus.ToList(), stockno);
                    break;
            }
            // Only a null result is an error; an empty list goes on to padding, which then
            // produces one placeholder per requested SKU.
            if (data == null)
                throw new ApiException("没有查询到数据");

            // Requesting "A,B" when the query returns rows only for A appends a row for B with qty
            // "0", price "0" and skuName "--". A duplicated code such as "A,A" with no match gets
            // only one placeholder, because the second pass finds the row the first pass added.
            foreach (var item in skus)
            {
                var f = data.FindAll(x => x.skuCode == item);
                if (f == null || f.Count <= 0)
                {
                    data.Add(new StockGoodsQuery()
                    {
                        skuCode = item,
                        skuName = "--",
                        qty = "0",
                        batchQty = "0",
                        Med_ProductionDate = "",
                        Med_EffectivePeriod = "",
                        JobNumber = "",
                        price = "0",
                    });
                }
            }

            // Query rows come first, followed by placeholders in request order.
            return data;
        }

        /// <summary>
        /// 获取仓库分页列表
        /// </summary>
        /// <returns></returns>
        public object GetWarehousePageList()
        {
            // shopId is overwritten with the current shop, and warehouseCode is copied into
            // dicWhere under the key "warehouseCode".
            ErpWarehouseQueryParam get = WebHelper.GetRequestParam("data").ParseFormJson<ErpWarehouseQueryParam>();
            var _shopid = shop.ID.ToString();
            var db = DataBaseHelper.GetDB(_shopid);
            // Warehouses come from GetExtractStock, not from GetStock as the other actions here
            // use.
            var iStock = SyncFactory.GetExtractStock(_shopid);
            get.shopId = shop.ID;
            get.dicWhere.Add("warehouseCode", get.warehouseCode);
            PageResult<List<ErpWarehouseInfo>> page = iStock.GetWarehousePageList(db, get);

            // When page.data is null, a zeroed object with no list field is returned instead of an
            // error.
            if (page.data != null)
            {
                // page echoes the requested pageIndex, while pageSize is the value reported by the
                // query result.
                return new
                {
                    rows = page.rowCount,
                    pages = page.pageCount,
                    pageSize = page.pageSize,
                    page = get.pageIndex,
                    list = page.data
                };
            }
            else
            {
                return new
                {
                    rows = 0,
                    pages = 0,
                    pageSize = 0,
                    page = 0
                };
            }
        }

        /// <summary>
        /// 商品库存分页 
        /// </summary>
        /// <returns></returns>
        public object GetPageList()
        {
            string param = WebHelper.GetRequestParam("data");
            if (param.IsNullOrEmpty())
                throw new ApiException(3000001, "请传入[data]信息");
            ErpStockQueryParam get = param.ParseFormJson<ErpStockQueryParam>();
            // Requests above 500 rows per page are clamped to 500; smaller values, including zero
            // or negative ones, pass through unchanged.
            get.pageSize = get.pageSize > 500 ? 500 : get.pageSize;
            var _shopid = shop.ID.ToString();
            var db = DataBaseHelper.GetDB(_shopid);
            var iStock = SyncFactory.GetStock(_shopid);
            get.shopId = shop.ID;
            // All four filters go through FilterSpecialCharacters before being stored in dicWhere
            // under their own names.
            get.dicWhere.Add("ecSkus", FilterSpecialCharacters(get.ecSkus));
            get.dicWhere.Add("skus", FilterSpecialCharacters(get.skus));
            get.dicWhere.Add("ecStockNo", FilterSpecialCharacters(get.ecStockNo));
            get.dicWhere.Add("stockNo", FilterSpecialCharacters(get.stockNo));

            RaldalinDal RaldalinDal = new RaldalinDal();
            var raldalinConfig = RaldalinDal.GetRaldalinConfig(db, _shopid.ToString());
            // The shop's Raldalin configuration goes along with the query so the stock lookup can
            // use it.
            get.RaldalinConfig = raldalinConfig;
            PageResult<List<ErpStockInfo>> page = iStock.GetStockPageList(db, get);

            if (page.data != null)
            {
                // Owner names are rewritten only on the branch where rows exist.
                SetOFullName(db, _shopid, page);

                return new
                {
                    rows = page.rowCount,
                    pages = page.pageCount,
                    pageSize = page.pageSize,
                    page = get.pageIndex,
                    list = page.data
                };
            }
            else
            {
                return new
                {
                    rows = 0,
                    pages = 0,
                    pageSize = 0,
                    page = 0
                };
            }
        }
        /// <summary>
        /// Replaces each row's RaldalinOFullName with the shop-side owner name, using the owner
        /// mapping stored in the Raldalin configuration. Rows are left unchanged when the mapping or
        /// the relation type is not configured.
        /// </summary>
        private static void SetOFullName(Infrastructure.DataBase.IDataBase db, string shopId, PageResult<List<ErpStockInfo>> page)
        {
            RaldalinDal RaldalinDal = new RaldalinDal();
            var raldalinConfig = RaldalinDal.GetRaldalinConfig(db, shopId.ToString());
            //外部货主
            var raldalinOwner = raldalinConfig.ExtInfo.Find(x => x.KeyWord == EnumIdentification.RaldalinOwner.ToString());
            // Without an owner mapping in ExtInfo, the rows keep the names the stock query
            // returned.
            if (raldalinOwner == null || raldalinOwner.KeyValue.IsNullOrEmpty())
                return;
            //货主关系类型
            var raldalinOwnerRelationType = raldalinConfig.ExtInfo.Find(x => x.KeyWord == EnumIdentification.RaldalinOwnerRelationsType.ToString());
            // A missing or empty relation type likewise leaves every row unchanged.
            if (raldalinOwnerRelationType == null || raldalinOwnerRelationType.KeyValue.IsNullOrEmpty())
                return;

            var raldalinOwners = raldalinOwner.KeyValue.ParseFormJson<List<RaldalinOwnerRelations>>();

            // ToEnum is given 货主ID as its fallback value, and that type falls through to the
            // default branch below.
            var relationsType = raldalinOwnerRelationType.KeyValue.ToEnum(EnumOwnerRelationsType.货主ID);
            page.data.ForEach(p =>
            {
                switch (relationsType)
                {
                    // With 全部, every row takes the EcOwnerName of the first mapping entry,
                    // whatever its current name.
                    case EnumOwnerRelationsType.全部:
                        {
                            p.RaldalinOFullName = raldalinOwners[0].EcOwnerName;
                            break;
                        }
                    case EnumOwnerRelationsType.ERP回写货主名称:
                        {
                            // The row's current name, with null treated as "", is matched against
                            // ErpOwnerName. With mappings [{ErpOwnerName "X", EcOwnerName "Shop
                            // X"}, …], a row named "X" becomes "Shop X", and a row named "Y" takes
                            // the first entry's EcOwnerName.
                            var findOwner = raldalinOwners.Find(o => o.ErpOwnerName == (p.RaldalinOFullName ?? ""));
                            if (findOwner != null)
                            {
                                p.RaldalinOFullName = findOwner.EcOwnerName;
                                break;
                            }
                            p.RaldalinOFullName = raldalinOwners[0].EcOwnerName;
                            break;
                        }
                    // Every other relation type leaves the rows as returned.
                    default:
                        break;
                }
            });
        }

        /// <summary>
        /// 分页获取Ptype序列号列表
        /// </summary>
        /// <returns></returns>
        public object GetPtypeSerialNosList()
        {
            string param = WebHelper.GetRequestParam("data");
            if (param.IsNullOrEmpty())
                throw new ApiException(3000001, "请传入[data]信息");
            var get = param.ParseFormJson<ErpPtypeSerialNoParam>();
            // At least one of the two stock numbers must be given.
            if (get.ecStockNo.IsNullOrEmpty() && get.stockNo.IsNullOrEmpty())
                throw new ApiException(3000001, "请传入[ecStockNo]或[stockNo]参数");
            // At least one SKU list must be non-empty.
            if (get.skus.Count == 0 && get.ecSkus.Count == 0)
                throw new ApiException(3000001, "请传入[skus]或[ecSkus]参数");
            // Each SKU list is limited to 200 entries, and an oversized list is rejected rather
            // than trimmed.
            if (get.skus.Count > 200)
                throw new ApiException(3000001, " [skus]数量不能超过200");
            if (get.ecSkus.Count > 200)
                throw new ApiException(3000001, " [ecSkus]数量不能超过200");
            // Unlike the SKU lists, pageSize above 200 is silently clamped to 200.
            get.pageSize = get.pageSize > 200 ? 200 : get.pageSize;
            var _shopid = shop.ID.ToString();
            var db = DataBaseHelper.GetDB(_shopid);
            var iStock = SyncFactory.GetStock(_shopid);
            get.shopId = shop.ID;
            var page = iStock.GetPtypeSerialNosList(db, get);
            // This action has no null-data branch, so list is returned as whatever page.data
            // holds.
            return new
            {
                rows = page.rowCount,
                pages = page.pageCount,
                pageSize = page.pageSize,
                page = get.pageIndex,
                list = page.data
            };
        }

        /// <summary>
        /// 出库单推送
        /// </summary>
        /// <returns></returns>
        public object AddStockDelivery()
        {
            string param = WebHelper.GetRequestParam("data");
            if (param.IsNullOrEmpty())
                throw new ApiException(3000001, "请传入[data]信息");
            var get = param.ParseFormJson<StockDelivery>();
            // The required fields are checked in order, and the first failing check's message is
            // the one thrown.
            if (get == null)
                throw new ApiException("单据格式不正确");
            if (String.IsNullOrWhiteSpace(get.billNo))
                throw new ApiException("单据编号不能为空");
            if (String.IsNullOrWhiteSpace(get.storageId))
                throw new ApiException("仓库id不能为空");
            if (String.IsNullOrWhiteSpace(get.empId))
                throw new ApiException("经手人id不能为空");
            if (String.IsNullOrWhiteSpace(get.userId))
                throw new ApiException("客户id不能为空");
            if (get.billDetail == null || get.billDetail.Count == 0)
                throw new ApiException("明细不能为空");
            var _shopid = shop.ID.ToString();
            var db = DataBaseHelper.GetDB(_shopid);
            var iStock = SyncFactory.GetStock(_shopid);

            RaldalinDal RaldalinDal = new RaldalinDal();
            var raldalinConfig = RaldalinDal.GetRaldalinConfig(db, _shopid.ToString());

            // AddStockDelivery reports failure through its return value: any non-blank message is
            // rethrown as ApiException, and a blank one means success.
            var msg = iStock.AddStockDelivery(db, raldalinConfig, get);
            if (!String.IsNullOrWhiteSpace(msg))
                throw new ApiException(msg);
            // Success is signalled by the fixed string "成功" rather than by any data from the
            // pushed document.
            return "成功";
        }

    }
}
