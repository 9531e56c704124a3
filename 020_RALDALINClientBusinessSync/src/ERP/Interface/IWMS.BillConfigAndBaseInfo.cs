/*
 * Resolves per-shop bill settings and ERP base data for warehouse callbacks, as part of the
 * abstract partial class IWMS. Bill config rows come from
 * RaldalinDal.GetRaldalinUpOrderBillConfig, and each row's Condition JSON is parsed into an
 * UpOrderSetup, which IsBackToPass, BackCreateNewOrder and GetBillLogisticsNo read.
 * GetUpOrderConfig keeps those rows in a cache for one hour, keyed by order type and shop.
 * GetErpConfig runs the warehouse, maker and counterparty lookups in order; each fills fields on
 * one shared RaldalinConfigErp and throws WMSException with code -2 when a required match is
 * missing. CheckTransferOrderToPass reads the stored status of both halves of a transfer bill
 * before a callback may pass.
 */
using System.Data;
using System.Data.SqlClient;
using System.Collections.Generic;
using System.Linq;

using RALDALIN.Client.Infrastructure.DataBase;
using RALDALIN.Client.Business.Sync.CustomEx;

using RALDALIN.Client.Model;
using RALDALIN.Client.Model.Enum;
using RALDALIN.Client.Model.APIResult;
using RALDALIN.Client.Model.APIParam;
using RALDALIN.Client.Business.Sync.ERP.Version;
using RALDALIN.Client.Infrastructure;
using RALDALIN.Client.Infrastructure.Extension;
using RALDALIN.Client.Business.Sync.RALDALIN;

namespace RALDALIN.Client.Business.Sync.ERP.Interface
{
    public abstract partial class IWMS
    {
        /// <summary>
        /// restapi跨境免税店回传数据复制基本信息
        /// </summary>
        /// <returns></returns>
        public virtual RaldalinUpOrderBase CallBackGetRaldalinUpOrder(int shopID, ParamCallBack param, EnumUpOrderType orderType, EnumUpOrderStatus orderStatus = EnumUpOrderStatus.出库确认)
        {
            // Builds a new upload record from the callback parameters: IsSync holds the integer
            // value of orderStatus (出库确认 by default), Message starts empty, and ErpOrderType is
            // the order type's integer written as a string.
            return new RaldalinUpOrderBase
            {
                ErpOrderNo = param.ERPBillNo,
                ShopId = shopID,
                IsSync = (int)orderStatus,
                Message = "",
                BillCreateTime = param.billDate.ToDateTimeIfNull(),
                ErpOrderType = ((int)orderType).ToString()
            };
        }

        /// <summary>
        /// 获取当前发货单信息
        /// </summary>
        /// <param name="erpOrderNo"></param>
        /// <param name="vchType"></param>
        /// <param name="orderType"></param>
        ///             V_TYPE =28,--供应商退货
        ///             V_TYPE =137,--供应商退货折让
        /// <returns></returns>
        public virtual RaldalinUpOrderBase GetUpOrder(IDataBase db, string erpOrderNo, int shopId, int vchType, int orderType)
        {
            // Each call makes a new RaldalinDal and hands every argument straight to it; the
            // lookup and the returned record come wholly from that data layer.
            var raldalinSql = new RaldalinDal();
            return raldalinSql.GetUploadOrder(db, erpOrderNo, shopId, vchType, orderType);
        }
        /// <summary>
        /// 获取发货单列表
        /// </summary>
        /// <param name="erpOrderNo"></param>
        /// <param name="vchType"></param>
        /// <param name="orderType"></param>
        ///             V_TYPE =28,--供应商退货
        ///             V_TYPE =137,--供应商退货折让
        /// <returns></returns>
        public virtual List<RaldalinUpOrderBase> GetUploadOrderList(IDataBase db, string erpOrderNo, int shopId, int vchType, int orderType)
        {
            // Same pass-through as GetUpOrder, but it returns every matching upload record instead
            // of a single one.
            var raldalinSql = new RaldalinDal();
            return raldalinSql.GetUploadOrderList(db, erpOrderNo, shopId, vchType, orderType);
        }

        /// <summary>
        /// 根据wms单号检查发货单是否存在
        /// </summary>
        /// <param name="wmsBillNo">WMS单号</param>
        /// <returns></returns>
        public virtual string IsExitByWMSNumber(IDataBase db, string wmsBillNo, int shopId, int orderType)
        {
            // Pass-through to RaldalinDal; the string it returns is given back unchanged.
            var raldalinSql = new RaldalinDal();
            return raldalinSql.IsExitByWMSNumber(db, wmsBillNo, shopId, orderType);
        }


        /// <summary>
        /// 获取该平台单据配置信息
        /// </summary>
        /// <param name="shopId"></param>
        /// <param name="orderCode">类型</param>
        /// <param name="orderType">出其类型</param>
        /// <returns></returns>
        public virtual RaldalinUpOrderBillConfig GetUpBillConfig(IDataBase db, int shopId, string orderCode, int orderType = -1)
        {
            // The list is read fresh from the database on each call and does not use the cache in
            // GetUpOrderConfig; a shop with no rows gives null.
            var list = GetUpBillConfigList(db, shopId);
            if (list == null || !list.Any()) return null;
            RaldalinUpOrderBillConfig config;
            // A positive orderType must match both code and type. The default -1, or 0, matches on
            // code alone and returns the first row in list order: with rows (11,1) and (11,2) and
            // orderCode "11", it returns (11,1).
            if (orderType > 0)
            {
                config = list.Find(i => i.OrderCode == orderCode && i.OrderType == orderType);
            }
            else
            {
                config = list.Find(i => i.OrderCode == orderCode);
            }

            return config;
        }

        /// <summary>
        /// 获取该平台下所有类型
        /// </summary>
        /// <param name="shopId"></param>
        /// <returns></returns>
        public virtual List<RaldalinUpOrderBillConfig> GetUpBillConfigList(IDataBase db, int shopId)
        {
            var raldalinDal = new RaldalinDal();
            // The shop is the only real filter here; order code and type filtering is left to
            // callers such as GetUpBillConfig.
            var list = raldalinDal.GetRaldalinUpOrderBillConfig(db, shopId, -1, -1);
            if (list == null || list.Count == 0)
            {
                // A missing list and an empty list both come back as null, so callers only need a
                // null check.
                return null;
            }

            foreach (var item in list)
            {
                // Parses each row's Condition JSON into CallBackSetting on the row objects
                // themselves, so callers get the parsed setup without parsing again.
                item.CallBackSetting = item.Condition.ParseFormJson<UpOrderSetup>();
            }

            return list;
        }

        /// <summary>
        /// 单据是否回传通过
        /// </summary>
        /// <param name="isDraft">ErpStatus.IsDraft 中 DraftState.草稿箱 未提审=2  其余清空已提审=1||OtherUserLock=3 </param>
        /// <param name="shopId"></param>
        /// <param name="vchType"></param>
        /// <param name="orderType"></param>
        /// <returns></returns>
        public virtual bool IsBackToPass(IDataBase db, string isDraft, int shopId, int vchType, int orderType)
        {
            // A draft value of "2" (not yet submitted, per the parameter notes) passes at once
            // without reading config; "1", "3" and anything else go on to the setup check.
            if (isDraft == "2")
            {
                return true;
            }

            var config = GetUpOrderConfig(db, shopId, vchType.ToString(), orderType);
            // The callback fails when there is no setup, when BackIsDraft is unset, or when it
            // equals 1; any other value passes. Example: isDraft "1" with BackIsDraft 0 gives
            // true.
            if (config == null || config.BackIsDraft.IsNull()
                || config.BackIsDraft == 1)
            {
                return false;
            }

            return true;
        }
        /// <summary>
        /// 单据是否回传通过
        /// </summary>
        /// <param name="isDraft">ErpStatus.IsDraft 中 DraftState.草稿箱 未提审=2  其余清空已提审=1||OtherUserLock=3 </param>
        /// <param name="shopId"></param>
        /// <param name="vchType"></param>
        /// <param name="orderType"></param>
        /// <returns></returns>
        public virtual bool IsBackToPass(IDataBase db, string isDraft, int shopId, string vchType, int orderType)
        {
            // String overload with the same rule; the int overload turns vchType into text (28
            // becomes "28"), so both reach the same config lookup.
            if (isDraft == "2")
            {
                return true;
            }

            var config = GetUpOrderConfig(db, shopId, vchType, orderType);
            if (config == null || config.BackIsDraft.IsNull()
                || config.BackIsDraft == 1)
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// 是否创建新订单
        /// </summary>
        /// <param name="shopId"></param>
        /// <param name="vchType"></param>
        /// <param name="orderType"></param>
        /// <returns></returns>
        public virtual bool BackCreateNewOrder(IDataBase db, int shopId, int vchType, int orderType)
        {
            var config = GetUpOrderConfig(db, shopId, vchType.ToString(), orderType);
            // A null config or a null BackBillType is folded into "", so the result is true only
            // when the setup names a non-empty BackBillType.
            if (((config == null || config.BackBillType.IsNull()) ? "" : config.BackBillType).IsNullOrEmpty())
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// 根据类型获取配置信息
        /// </summary>
        /// <param name="shopId"></param>
        /// <param name="orderType"></param>
        /// <returns></returns>
        public virtual UpOrderSetup GetUpOrderConfig(IDataBase db, int shopId, string vchType, int orderType)
        {
            var raldalinDal = new RaldalinDal();

            // The key holds order type and shop but not vchType, so one cached list serves every
            // bill code of that pair: order type 2 and shop 15 give "UpOrderConfig_2_15".
            var key = "UpOrderConfig_" + orderType.ToString() + "_" + shopId.ToString();
            var cacheData = CacheHelper.GetCache<List<RaldalinUpOrderBillConfig>>(key);
            // An empty cached list counts as a miss; an empty database result is never stored, so
            // each call queries again until rows exist.
            if (cacheData == null || cacheData.Count == 0)
            {
                cacheData = raldalinDal.GetRaldalinUpOrderBillConfig(db, shopId, orderType, -1);

                if (cacheData == null || cacheData.Count == 0)
                {
                    return null;
                }

                // Rows stay cached for 3600 seconds, so edits to the config rows are seen only
                // after the entry expires.
                CacheHelper.SetCacheBySeconds(key, cacheData, 3600);
            }

            // vchType is compared to OrderCode as an exact string, and the row's OrderType must
            // also equal orderType.
            var postData = cacheData?.Find(p => p.OrderCode == vchType && p.OrderType == orderType);

            // A row with a blank Condition counts as no config. The cached rows hold the raw JSON,
            // and it is parsed again on every call.
            if (postData == null || postData.Condition.IsNullOrWhiteSpace())
            {
                return null;
            }

            return postData.Condition.ParseFormJson<UpOrderSetup>();
        }

        /// <summary>
        /// 获取ERP配置
        /// </summary>
        /// <param name="param"></param>
        /// <param name="cfg"></param>
        /// <returns></returns>
        public virtual RaldalinConfigErp GetErpConfig(IDataBase db, ParamConfig param, RaldalinConfig cfg)
        {
            // The three lookups fill this one object in order; if any lookup throws, the object is
            // never returned.
            var raldalinConfigErp = new RaldalinConfigErp();

            //指定仓库，必须从自定义参数中根据键值取枚举对应的数据（出库单设置 出入库模式 指定仓库、调入调出仓库都选，则需要自定义ERPBillKtypeID参数传调入调出仓库）
            GetKtypeInfo(db, param, cfg, raldalinConfigErp);

            //制单人信息ETypeID
            GetEtypeInfo(db, param, cfg, raldalinConfigErp);

            // 供应商 客户信息
            GetBtypeInfo(db, param, cfg, raldalinConfigErp);

            return raldalinConfigErp;
        }

        /// <summary>
        /// 获取仓库信息
        /// </summary>
        /// <param name="param"></param>
        /// <param name="cfg"></param>
        /// <returns></returns>
        public virtual void GetKtypeInfo(IDataBase db, ParamConfig param, RaldalinConfig cfg, RaldalinConfigErp raldalinConfigErp)
        {
            // Each lookup step returns early when its input number is empty, and leaves the
            // matching fields on raldalinConfigErp unset.
            if (param.storageNo.IsNullOrEmpty()) return;

            // The warehouse source setting comes from the shop's ExtInfo, with 指定仓库 passed to
            // ToEnum as the fallback.
            var source = cfg.ExtInfo.FirstOrDefault(p => p.KeyWord == EnumIdentification.返回仓库编号来源.ToString());
            List<KtypeInfo> lstKtype;
            // When the source is 自定义参数 and the caller sent erpBillKtypeId, that id is used
            // directly and the storage number mapping is skipped.
            if (source != null && source.KeyValue.ToEnum(EnumBackWarehouseSource.指定仓库) == EnumBackWarehouseSource.自定义参数 && !param.erpBillKtypeId.IsNullOrEmpty())
            {
                raldalinConfigErp.KTypeId = param.erpBillKtypeId;
                IConfig iConfig = SyncFactory.GetConfig(cfg.shopID.ToString());
                raldalinConfigErp.KtypeInfo = iConfig.GetKtypeInfoByKTypeID(db, raldalinConfigErp.KTypeId);
                return;
            }
            else
            {
                // Maps the platform storage number to one or more ERP warehouses; no match at all
                // throws.
                lstKtype = GetKtypeInfoByNo(db, param.shopId, new List<string>() { param.storageNo }, cfg);
                if (lstKtype == null || lstKtype.Count == 0)
                {
                    throw new WMSException(-2, "在ERP中未获取到仓库编号为[" + param.storageNo + "]的信息。");
                }
                else
                {
                    // With more than one mapped warehouse, an explicit erpBillKtypeId picks the
                    // warehouse. With a single match, that id is ignored.
                    if (lstKtype != null && lstKtype.Count > 1 && !param.erpBillKtypeId.IsNullOrEmpty())
                    {
                        raldalinConfigErp.KTypeId = param.erpBillKtypeId;
                        IConfig iConfig = SyncFactory.GetConfig(cfg.shopID.ToString());
                        raldalinConfigErp.KtypeInfo = iConfig.GetKtypeInfoByKTypeID(db, raldalinConfigErp.KTypeId);
                        return;
                    }
                }
            }


            KtypeInfo ktypeInfo = null;
            // With no owner name the first match is taken; otherwise StypeName must equal
            // OwnerName exactly. With rows named A and B and OwnerName B, the second row is taken,
            // and no match throws the same not-found error.
            if (param.OwnerName.IsNullOrEmpty())
            {
                ktypeInfo = lstKtype.FirstOrDefault();
            }
            else
            {
                ktypeInfo = lstKtype.FirstOrDefault(p => p.StypeName == param.OwnerName);
            }

            if (ktypeInfo == null)
            {
                throw new WMSException(-2, "在ERP中未获取到仓库编号为[" + param.storageNo + "]的信息。");
            }

            raldalinConfigErp.KTypeId = ktypeInfo.KtypeID;
            raldalinConfigErp.KtypeInfo = ktypeInfo;
        }

        /// <summary>
        /// 根据平台编码获取仓库信息类
        /// </summary>
        /// <param name="cfg"></param>
        /// <param name="storageNo">平台仓储编码</param>
        /// <returns></returns>
        public virtual List<KtypeInfo> GetKtypeInfoByNo(IDataBase db, int shopId, List<string> storageNo, RaldalinConfig cfg)
        {
            // Warehouse relation rows are tried first. Only when there are none does it fall back
            // to a lookup by ERP user code, and the result is never null.
            var lstKtype = new List<KtypeInfo>();
            var iConfig = SyncFactory.GetConfig(shopId.ToString());
            var listStorageRelations = iConfig.GetStorageRelationsByEcStoragNo(db, shopId, storageNo);
            if (listStorageRelations != null && listStorageRelations.Count > 0)
            {
                foreach (var item in listStorageRelations)
                {
                    KtypeInfo infoKtype = new KtypeInfo();
                    infoKtype.KtypeID = item.ERPType;
                    infoKtype.KUserCode = item.ErpStorageNo;
                    infoKtype.KFullName = item.ErpStorageName;
                    // The numeric ERP storage id is kept as text in Krec.
                    infoKtype.Krec = item.ErpStorageID.ToString();
                    infoKtype.CargoId = item.CargoID;
                    infoKtype.StypeID = item.StypeId;
                    // Null owner fields become "", so the StypeName comparison in GetKtypeInfo
                    // never meets null.
                    infoKtype.SId = item.SId ?? "";
                    infoKtype.StypeNo = item.StypeNo ?? "";
                    infoKtype.StypeName = item.StypeName ?? "";
                    lstKtype.Add(infoKtype);
                }
            }
            else
            {
                // This fallback result replaces the list entirely.
                lstKtype = iConfig.GetKtypeInfoByUserCode(db, storageNo);
            }

            if (lstKtype == null)
            {
                lstKtype = new List<KtypeInfo>();
            }

            return lstKtype;
        }

        /// <summary>
        /// 获取制单人信息
        /// </summary>
        /// <param name="param"></param>
        /// <param name="cfg"></param>
        /// <returns></returns>
        public virtual void GetEtypeInfo(IDataBase db, ParamConfig param, RaldalinConfig cfg, RaldalinConfigErp raldalinConfigErp)
        {
            if (param.empNo.IsNullOrEmpty()) return;

            // GetEtypeInfoByNo applies the configured defaults and returns an empty EtypeInfo
            // instead of null, so the check here rests on EtypeID.
            var etypeInfo = GetEtypeInfoByNo(db, param.empNo, cfg);
            if (etypeInfo == null || etypeInfo.EtypeID.IsNullOrEmpty())
            {
                // An empNo of "无" gets the message asking for a maker or a default maker; any
                // other number gets a message quoting that number.
                if (param.empNo == "无" || param.empNo.IsNullOrEmpty())
                {
                    throw new WMSException(-2, "请传入制单人信息或者设置默认制单人。");
                }
                else
                {
                    throw new WMSException(-2, "在ERP中未获取到制单人编号为[" + param.empNo + "]的信息或者设置默认制单人。");
                }
            }

            // DtypeID is never null here, because GetEtypeInfoByNo turns a missing value into "".
            raldalinConfigErp.ETypeId = etypeInfo.EtypeID;
            raldalinConfigErp.DTypeId = etypeInfo.DtypeID;
            raldalinConfigErp.EtypeInfo = etypeInfo;
        }

        /// <summary>
        /// 根据平台编码获取制单人数量类
        /// </summary>
        /// <param name="cfg"></param>
        /// <param name="empNo"></param>
        /// <returns></returns>
        public virtual EtypeInfo GetEtypeInfoByNo(IDataBase db, string empNo, RaldalinConfig cfg)
        {
            EtypeInfo etypeInfo = null;
            IConfig iConfig = SyncFactory.GetConfig(cfg.shopID.ToString());
            if (!empNo.IsNullOrEmpty())
            {
                // The shop's own employee mapping is tried first, then the ERP user code.
                etypeInfo = iConfig.GetErpEtypeByEcShopEmployeeNo(db, cfg.shopID, empNo);
                if (etypeInfo == null)
                {
                    etypeInfo = iConfig.GetEmployeeInfoByEUserCode(db, empNo);
                }
            }

            // Fallback chain: first 默认制单人编号, a JSON EtypeInfo that is looked up again by EUserCode
            // when it has one; then 默认值, looked up by Erec; otherwise an empty EtypeInfo.
            if (etypeInfo == null || etypeInfo.EtypeID.IsNullOrEmpty())
            {
                var param = cfg.ExtInfo.FirstOrDefault(p => p.KeyWord == EnumIdentification.默认制单人编号.ToString());
                if (param == null || param.KeyValue.IsNullOrEmpty())
                {
                    param = cfg.ExtInfo.FirstOrDefault(p => p.KeyWord == EnumIdentification.默认值.ToString());
                    if (param == null || param.KeyValue.IsNullOrEmpty())
                    {
                        return new EtypeInfo();
                    }
                    else
                    {
                        etypeInfo = iConfig.GetEmployeeInfoByErec(db, param.KeyValue);
                    }
                }
                else
                {
                    // When the JSON has no EUserCode, the parsed object is used as it is.
                    etypeInfo = param.KeyValue.ParseFormJson<EtypeInfo>();
                    if (!etypeInfo.EUserCode.IsNullOrEmpty())
                    {
                        etypeInfo = iConfig.GetEmployeeInfoByEUserCode(db, etypeInfo.EUserCode);
                    }
                }
            }

            // A null from any lookup becomes an empty EtypeInfo, and a missing DtypeID becomes "".
            etypeInfo = (etypeInfo == null ? new EtypeInfo() : etypeInfo);
            etypeInfo.DtypeID = ((etypeInfo.DtypeID.IsNullOrEmpty()) ? "" : etypeInfo.DtypeID);
            return etypeInfo;
        }

        /// <summary>
        /// 获取往来单位信息
        /// </summary>
        /// <param name="param"></param>
        /// <param name="cfg"></param>
        /// <returns></returns>
        public virtual void GetBtypeInfo(IDataBase db, ParamConfig param, RaldalinConfig cfg, RaldalinConfigErp raldalinConfigErp)
        {
            if (param.userNo.IsNullOrEmpty()) return;

            IConfig iConfig = SyncFactory.GetConfig(cfg.shopID.ToString());
            // The shop's customer relation mapping is tried first. When it holds an ErpBtypeID,
            // its fields are copied into a new BtypeInfo.
            var customer = iConfig.GetRaldalinCustomerRelations(db, cfg.shopID, param.userNo);
            BtypeInfo rBtype = null;
            if (customer == null || customer.ErpBtypeID.IsNullOrEmpty())
            {
                // With no relation, or a relation without an ERP id, it looks up the unit by the
                // shop's user number.
                rBtype = iConfig.GetErpBtypeByEcShopUserNo(db, cfg.shopID, param.userNo);
            }
            else
            {
                rBtype = new BtypeInfo();
                rBtype.Brec = customer.ERPType;
                rBtype.BtypeID = customer.ErpBtypeID;
                rBtype.BUserCode = customer.ErpBtypeNo;
                rBtype.BFullName = customer.ErpBtypeName;
                rBtype.BtypeID2 = customer.ErpBtypeId2;
                rBtype.SendWay = customer.ErpSendWay;
                rBtype.CID = customer.CID;
                rBtype.Erec = customer.Erec.ToInt32IfNull();
            }

            if (rBtype == null || rBtype.BtypeID.IsNullOrEmpty())
            {
                // Shops of type 抖音电商 get no further fallback. Other shop types try one more lookup
                // by user id, using an OrderIndexResult that carries the user code, name and id.
                if (cfg.ecshopType == (int)EnumShopType.抖音电商)
                {
                    throw new WMSException(-2, "在ERP中未获取到往来单位编号为[" + param.userNo + "]的信息。");
                }
                else
                {
                    OrderIndexResult index = new OrderIndexResult();
                    index.userCode = param.userNo;
                    index.userName = param.userName;
                    index.userID = param.userID;
                    rBtype = iConfig.GetErpBtypeByEcShopUserId(db, cfg, cfg.shopID, index);
                }
            }

            // Only null is rejected here, so a unit from the last fallback is accepted even with
            // an empty BtypeID.
            if (rBtype == null)
            {
                throw new WMSException(-2, "在ERP中未获取到往来单位编号为[" + param.userNo + "]的信息。");
            }

            raldalinConfigErp.BTypeId = rBtype.BtypeID;
            raldalinConfigErp.BtypeInfo = rBtype;
            // BtypeInfo2 defaults to the same unit and is replaced by its own lookup only when
            // BtypeID2 is set and differs. BtypeID "A" with BtypeID2 "B" looks up "B".
            raldalinConfigErp.BtypeInfo2 = rBtype;

            if (!rBtype.BtypeID2.IsNullOrEmpty() && rBtype.BtypeID2 != rBtype.BtypeID)
            {
                raldalinConfigErp.BtypeInfo2 = iConfig.GetBtypeInfoByBTypeID(db, rBtype.BtypeID2);
            }
        }

        /// <summary>
        /// 根据出库类型获取对应物流回传的单号
        /// </summary>
        /// <param name="orderType"></param>
        /// <returns></returns>
        public virtual string GetBillLogisticsNo(IDataBase db, int shopId, int orderType, string vchtype)
        {
            var raldalinSql = new RaldalinDal();

            // Reads the config from the database on each call, without the cache. The result is
            // empty when there is no matching row or the setup has no LogisticsNo.
            var data = raldalinSql.GetRaldalinUpOrderBillConfig(db, shopId, orderType, -1);
            var config = data?.FirstOrDefault(p => p.OrderType == orderType && p.OrderCode == vchtype.ToString());
            if (config != null)
            {
                var setting = config.Condition.ParseFormJson<UpOrderSetup>();
                if (setting != null && !setting.LogisticsNo.IsNullOrEmpty())
                {
                    return setting.LogisticsNo;
                }
            }

            return string.Empty;
        }

        /// <summary>
        /// 判断商品是否赠品
        /// </summary>
        /// <param name="goodsStatus"></param>
        public static bool GoodsIsGift(string goodsStatus)
        {
            // Gift check: the status text must contain "ZS" in any letter case.
            return GetGoodsStatus(goodsStatus, "ZS");
        }

        /// <summary>
        /// 判断商品是否残品
        /// </summary>
        /// <param name="goodsStatus"></param>
        public static bool GoodsIsCP(string goodsStatus)
        {
            // Defective-goods check: the status text must contain "CP" in any letter case.
            return GetGoodsStatus(goodsStatus, "CP");
        }

        /// <summary>
        /// 判断商品是否包含指定状态 (CP残品 ZS赠品)
        /// </summary>
        /// <param name="goodsStatus"></param>
        /// <param name="status">状态：例如CP残品 ZS赠品</param>
        public static bool GetGoodsStatus(string goodsStatus, string status)
        {
            // A blank status or a blank marker gives false.
            if (goodsStatus.IsNullOrWhiteSpace() || status.IsNullOrWhiteSpace())
            {
                return false;
            }

            // Case-insensitive substring test, so one status can carry several markers: "cp,zs"
            // counts as both defective and gift.
            return goodsStatus.ToLower().Contains(status.ToLower());
        }
        public virtual void SetOrderAnNto(IDataBase db, OrderIndexResult index, object obj, RaldalinConfig config, string orderCode)
        {
            var shopChannel = (EnumShopType)config.ecshopType;
        }

        public virtual bool CheckTransferOrderToPass(IDataBase db, int shopId, string ERPBillNo, string vchType, int orderType)
        {
            #region 回传验证 调拨出库单为必须先确认出库 调拨入库单为必须先确认出入库

            RaldalinDal raldalinSql = new RaldalinDal();

            // With no config rows for the shop, the result is false before any status is read.
            var listOrderConfig = raldalinSql.GetRaldalinUpOrderBillConfig(db, shopId, -1, -1);
            if (listOrderConfig == null || listOrderConfig.Count == 0)
            {
                return false;
            }

            // Clears parameters on the shared db object before the status query.
            db.ClearParam();

            // The result is read as two tables. The first cell of Tables[0] is taken as the
            // outbound status and the first cell of Tables[1] as the inbound status, and -1 stands
            // for a missing row.
            var transferDataSet = new RaldalinUpOutOrderDal().GetUpOrderDataSet(db, shopId, ERPBillNo, 21, 0);
            int transferOutOrder = -1;
            if (transferDataSet.Tables[0] != null && transferDataSet.Tables[0].Rows.Count > 0)
            {
                transferOutOrder = transferDataSet.Tables[0].Rows[0][0].ToInt32IfNull();
            }

            int transferInOrder = -1;
            if (transferDataSet.Tables[1] != null && transferDataSet.Tables[1].Rows.Count > 0)
            {
                transferInOrder = transferDataSet.Tables[1].Rows[0][0].ToInt32IfNull();
            }

            // For orderType 2, which the messages treat as the outbound callback, the outbound
            // status must exist and must not be 1 or 2.
            if (orderType == 2)
            {
                if (transferOutOrder == -1)
                {
                    throw new WMSException(-2, "调拨单：" + ERPBillNo + ",出库上载失败，不允回调出库。");
                }

                if (transferOutOrder == 1 || transferOutOrder == 2)
                {
                    throw new WMSException(-2, "调拨单：" + ERPBillNo + ",已确认出库回调，不允回调出库。");
                }
            }

            // For orderType 1, which the messages treat as the inbound callback, the outbound
            // status must be 1 or 2 and the inbound status must exist. The pair inbound 1 with
            // outbound 2 is refused.
            if (orderType == 1)
            {
                if (transferDataSet == null || transferDataSet.Tables.Count == 0)
                {
                    throw new WMSException(-2, "调拨单：" + ERPBillNo + ",还未确认出库回调，不允回调入库。");
                }

                if (transferOutOrder == -1)
                {
                    throw new WMSException(-2, "调拨单：" + ERPBillNo + ",出库上载失败，不允回调入库。");
                }

                if (transferOutOrder != 1 && transferOutOrder != 2)
                {
                    throw new WMSException(-2, "调拨单：" + ERPBillNo + ",还未确认出库回调，不允回调入库。");
                }

                if (transferInOrder == -1)
                {
                    throw new WMSException(-2, "调拨单：" + ERPBillNo + ",入库上载失败，不允回调入库。");
                }

                if (transferInOrder == 1 && transferOutOrder == 2)
                {
                    throw new WMSException(-2, "调拨单：" + ERPBillNo + ",已确认入库回调，不允回调入库。");
                }
            }

            // Only config rows for this bill code count, and the outbound and inbound entries are
            // told apart by order type.
            var transferConfigList = listOrderConfig.Where(p => p.OrderCode == vchType).ToList();
            var orderOutConfig = transferConfigList.Where(p => p.OrderCode == vchType && p.OrderType == (int)EnumUpOrderType.调拨出库).FirstOrDefault();
            bool isOutSuccessEnd = false;
            if (orderOutConfig != null)
            {
                // Example: outbound 1 with inbound 0 sets the outbound flag. Outbound 0 with
                // inbound 3 leaves it unset.
                if (transferOutOrder > 0 && transferInOrder > -1)
                {
                    isOutSuccessEnd = true;
                }
                else if (transferOutOrder == 0 && transferInOrder > 0 && transferInOrder != 3)
                {
                    isOutSuccessEnd = true;
                }
            }

            var orderInConfig = transferConfigList.Where(p => p.OrderCode == vchType && p.OrderType == (int)EnumUpOrderType.调拨入库).FirstOrDefault();
            bool isInSuccessEnd = false;
            if (orderInConfig != null)
            {
                // Mirror of the outbound rule: inbound 2 with outbound 0 sets the flag, and
                // inbound 0 with outbound 3 does not.
                if (transferInOrder > 0 && transferOutOrder > -1)
                {
                    isInSuccessEnd = true;
                }
                else if (transferInOrder == 0 && transferOutOrder > 0 && transferOutOrder != 3)
                {
                    isInSuccessEnd = true;
                }
            }

            // With both halves configured, both flags are needed. With one, that half's flag
            // decides. Any other count gives false.
            if (transferConfigList.Count == 2)
            {
                return isOutSuccessEnd && isInSuccessEnd;
            }
            else if (transferConfigList.Count == 1)
            {
                if (orderOutConfig != null)
                {
                    return isOutSuccessEnd;
                }
                else if (orderInConfig != null)
                {
                    return isInSuccessEnd;
                }
            }

            return false;

            #endregion
        }
    }
}
