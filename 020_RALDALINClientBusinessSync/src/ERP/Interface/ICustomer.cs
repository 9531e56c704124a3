/*
 * Links online-shop customers (stores) to ERP customer records and keeps the local tables that
 * track those links. GetErpBtypeByEcShopUserId first reads a saved link through
 * CustomerMemberRouter. If there is none and the AutoDownCtm setting is filled in, GetBtypeInfo
 * fetches the store from the shop API. It then tries to match an existing ERP customer by mobile,
 * name or code, in that order. If nothing matches, it creates one and stores a
 * RaldalinCustomerRelations row. AddErpCustomer and AddBtypeInfo run the same match-or-create flow
 * from saved raw customer data or from a relation model. The rest of the class maintains
 * RaldalinCustomerRelations deletion flags, RaldalinCustomerOrderLastTime and
 * RaldalinEcShopOriginalCustomer with batched, indexed SQL parameters. The ERP-specific virtual
 * members throw NotImplementedException here, so only a derived class that overrides them can use
 * the paths that reach them.
 */
using RALDALIN.Client.Business.Sync.CustomEx;
using RALDALIN.Client.Business.Sync.RALDALIN;
using RALDALIN.Client.Infrastructure;
using RALDALIN.Client.Infrastructure.DataBase;
using RALDALIN.Client.Infrastructure.Extension;
using RALDALIN.Client.Model;
using RALDALIN.Client.Model.APIResult;
using RALDALIN.Client.Model.Enum;
using RALDALIN.Client.Model.ErpStore;
using RALDALIN.Client.Model.QueryParam;
using RALDALIN.SDK;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Text;
using RALDALIN.Client.Business.Sync.ERP.Version;

namespace RALDALIN.Client.Business.Sync.ERP.Interface
{
    /// <summary>
    /// 客户接口
    /// </summary>
    public abstract partial class ICustomer
    {
        /// <summary>
        /// 根据商城客户账号，获取ERP客户资料，如果不存在，则尝试自动下载新客户到ERP
        /// </summary>
        /// <param name="db"></param>
        /// <param name="config"></param>
        /// <param name="order"></param>
        /// <returns></returns>
        public BtypeInfo GetErpBtypeByEcShopUserId(IDataBase db, RaldalinConfig config, OrderIndexResult order)
        {
            // The shared db object is cleared after every lookup and in both catch blocks, so
            // parameters added by one query do not leak into the next statement or into the
            // operation log insert.
            try
            {
                //1,从db读对应关系
                //3,扩展信息：是否自动下载新客户到ERP
                //A,手机号
                //B,用户名
                //C,会员编号
                //4,若设置成自动下载新客客户，会尝试自动创建

                var btypeInfo = CustomerMemberRouter.GetErpBtypeByEcShopUserId(db, config, order.userID);
                db.ClearParam();
                // A stored link wins, and no shop API call or ERP lookup is made.
                if (btypeInfo != null) return btypeInfo;
                // AutoDownCtm holds the comma-separated match rules; when it is absent or empty,
                // automatic creation is off and the caller gets null.
                var ext = config.ExtInfo.Find(x => x.KeyWord == EnumIdentification.AutoDownCtm.ToString());

                if (ext == null || string.IsNullOrEmpty(ext.KeyValue))
                {
                    return null;
                }
                // Returns the result of the match-or-create flow, which itself ends by re-reading
                // the stored link.
                var rtnBtypeInfo = GetBtypeInfo(db, config, ext, order);
                db.ClearParam();
                return rtnBtypeInfo;
            }
            catch (CustomOrderException ex)
            {
                db.ClearParam();
                writeLog("下载新客户-自定义单据异常：" + config.shopID, ex);
                writeOpLog(db, config.shopID, ex.Message);
                throw;
            }
            catch (Exception ex)
            {
                db.ClearParam();
                writeLog("下载新客户：" + config.shopID, ex);
                writeOpLog(db, config.shopID, ex.Message);
                return null;
            }
        }

        /// <summary>
        /// Returns the AutoDownCtmParentId setting, or null when ExtInfo is null, empty or lacks
        /// that key.
        /// </summary>
        protected string getInsertCusParentId(RaldalinConfig config)
        {
            if (config.ExtInfo == null || config.ExtInfo.Count == 0) return null;

            var extInfo = config.ExtInfo.Find(x => x.KeyWord == EnumIdentification.AutoDownCtmParentId.ToString());

            return extInfo?.KeyValue;
        }

        #region private
        public void writeLog(string title, Exception ex)
        {
            var log = LogHelper.GetLogger();
            log.Caption = title;
            log.WriteTraceLog(ex);
        }

        /// <summary>
        /// Writes a plain text log entry with the given caption, in contrast to the overload above
        /// that writes an exception trace.
        /// </summary>
        public void writeLog(string title, string msg)
        {
            var log = LogHelper.GetLogger();
            log.Caption = title;
            log.Content.AppendNewLine(msg);
            log.WriteLog();
        }

        /// <summary>
        /// Stores an operation-log row that records the current request path (lower-cased), client
        /// IP, body and raw URL. The row is tagged with the AutoDownCtm keyword and the Normal
        /// module, and its message is prefixed as an auto-download error.
        /// </summary>
        public void writeOpLog(IDataBase db, int shopId, string info)
        {
            RaldalinOperationLog log = new RaldalinOperationLog();
            log.webPath = WebHelper.RequestPath.ToLower();
            log.IP = WebHelper.ClientIP;
            log.reqbody = WebHelper.GetReqBodyCtx;
            log.rawUrl = WebHelper.RawUrl;
            log.shopId = shopId;
            log.keyword = EnumIdentification.AutoDownCtm.ToString();
            log.module = EnumModule.Normal.ToString();
            log.OperationInfo = "自动下载新客户出错：" + info;
            RaldalinOperationLogDal bll = new RaldalinOperationLogDal();
            bll.AddLog(db, log);

        }

        #endregion

        /// <summary>
        /// Resolves or creates the ERP customer for an order's shop user, saves the link, and
        /// returns the linked ERP customer as read back from storage, or null at any failed step.
        /// </summary>
        private BtypeInfo GetBtypeInfo(IDataBase db, RaldalinConfig config, RaldalinExtConfig raldalinExtConfig, OrderIndexResult order)
        {
            //1,验证RaldalinExtConfig
            //1),若为空,直接返回null
            //2,读对应模式
            //3,认定是否已存在。
            int shopId = config.shopID;
            // Guards again on the rule string, since this method relies on it for the match order.
            if (string.IsNullOrEmpty(raldalinExtConfig.KeyValue)) return null;
            BtypeInfo btypeInfo = null;

            // Fetches the single store record for order.userID from the shop API; without it there
            // is no phone, code or name to match or create with.
            StoreModel rtnSTore = GetShopBTypeInfo(config, order);
            if (rtnSTore == null) return null;
            //若已增加前标识，则新加往来单位的时候后面不需要在拼接前缀
            var prefix = config.ExtInfo.Find(x => x.KeyWord == EnumIdentification.AutoDownCtmPrefix.ToString());
            if (prefix != null && !string.IsNullOrWhiteSpace(prefix.KeyValue))
            {
                // This changes the caller's order object, so later code that reads order.userName
                // sees the prefixed name. For example, prefix "WX" and user "Tom" give "WX-Tom",
                // and both name matching and AddBtype use "WX-Tom".
                order.userName = prefix.KeyValue + "-" + order.userName;
            }
            // Rule entries are compared exactly after splitting on commas, so "Mobile,UserName"
            // enables both, while "Mobile, UserName" enables only Mobile because of the leading
            // space.
            var ops = raldalinExtConfig.KeyValue.Split(',').ToList();
            // Mobile matching is skipped when the store has no phone, even if the rule is on.
            if (ops.Contains(AutoDownLoadCustomerEnum.Mobile.ToString()))
            {
                if (!string.IsNullOrEmpty(rtnSTore.Tel))
                {
                    btypeInfo = CustomerMemberRouter.GetErpBtypeByEcshopMobile(db, config, rtnSTore.Tel);
                }
            }
            // Each later rule runs only while no match has been found, giving the fixed order
            // mobile, then name, then code.
            if (btypeInfo == null)
            {
                if (ops.Contains(AutoDownLoadCustomerEnum.UserName.ToString()))
                {
                    btypeInfo = CustomerMemberRouter.GetErpBtypeByName(db, config, order.userName);
                }
            }
            if (btypeInfo == null)
            {
                if (ops.Contains(AutoDownLoadCustomerEnum.UserCode.ToString()))
                {
                    if (!string.IsNullOrEmpty(rtnSTore.storeNo))
                    {
                        btypeInfo = CustomerMemberRouter.GetErpBtypeByUserCode(db, config, rtnSTore.storeNo);
                    }
                }
            }
            // With no match, the ERP customer category is checked first and then the customer is
            // created. The returned StoreModel replaces rtnSTore, so its ErpId and storeNo feed
            // the link below.
            if (btypeInfo == null)
            {
                //写下商城客户跟ERP往来单位对应关系
                //在下一次独立判断，是否已有ERP客户，没有则进行新客户的自动同步
                CheckBtypeIsCategory(db, config);
                rtnSTore = CustomerMemberRouter.AddBtype(db, config, order, rtnSTore);
                if (rtnSTore == null) return null;

                // This object only supplies the values for the link row. The method's result is
                // re-read at the end, so these fields are not returned directly.
                btypeInfo = new BtypeInfo
                {
                    Brec = rtnSTore.ErpId,
                    BUserCode = rtnSTore.storeNo,
                    BFullName = order.userName,
                    Soncount = order.itemsQty.ToInt32IfNull(),
                };
            }
            //写下商城客户跟ERPID对应关系
            var dal = new RaldalinDal();

            // The link is written only when this shop/store pair has none yet, so an existing row
            // is kept as it is.
            if (dal.CheckEcShopStore(db, rtnSTore.storeID, shopId) == null)
            {
                RaldalinCustomerRelations customerRelations = new RaldalinCustomerRelations
                {
                    ErpBtypeNo = btypeInfo.BUserCode,
                    ErpBtypeName = btypeInfo.BFullName,
                    ErpBtypeID = btypeInfo.Brec.ToString(),
                    EcShopStoreID = order.userID.ToInt(),
                    EcShopStoreName = rtnSTore.storeName,
                    EcShopStoreNo = rtnSTore.storeNo,
                    YfTotal = "0",
                    YsTotal = "0",
                    shopID = shopId,
                };


                // A failed save returns null instead of a customer, so the caller sees the same
                // result as when nothing was found.
                if (!dal.SetStoreRelations(db, customerRelations, ""))
                {
                    return null;
                }
            }

            // Reading the link back means the returned data is what was actually stored.
            return CustomerMemberRouter.GetErpBtypeByEcShopUserId(db, config, order.userID);
        }


        /// <summary>
        /// 创建商城客户
        /// </summary>
        /// <param name="db"></param>
        /// <param name="config"></param>
        /// <param name="originalCustomer"></param>
        /// <returns></returns>
        public RaldalinCustomerRelations AddErpCustomer(IDataBase db, RaldalinConfig config, RaldalinEcShopOriginalCustomer originalCustomer)
        {
            int shopId = config.shopID;
            var cusRel = new RaldalinCustomerRelations();
            try
            {
                BtypeInfo rtnbtype = null;
                // OriginalInfo holds the store as JSON. If parsing gives null, processing stops
                // with an error message.
                var userInfo = originalCustomer.OriginalInfo.ParseFormJson<StoreModel>();
                if (userInfo == null) throw new BusinessException("获取商城原始客户数据失败");
                // The shop-side fields are set before any check, so even an error result names the
                // customer it concerns.
                cusRel.EcShopStoreID = userInfo.storeID.ToInt();
                cusRel.EcShopStoreName = userInfo.storeName;
                cusRel.EcShopStoreNo = userInfo.storeNo;
                cusRel.shopID = shopId;

                //判断是否设置了新客户规则
                
                var ext = config.ExtInfo.Find(x => x.KeyWord == EnumIdentification.AutoDownCtm.ToString());

                // Unlike the order path, a missing rule is an error here, not a silent null.
                if (ext == null || string.IsNullOrEmpty(ext.KeyValue))
                {
                    throw new BusinessException("请先设置新客户下载规则");
                }
                
                var prefix = config.ExtInfo.Find(x => x.KeyWord == EnumIdentification.AutoDownCtmPrefix.ToString());
                if (prefix != null && !string.IsNullOrWhiteSpace(prefix.KeyValue))
                {
                    // The prefix is applied to the store name before matching and creating, so
                    // "WX" and "Tom" are matched and created as "WX-Tom".
                    userInfo.storeName = prefix.KeyValue + "-" + userInfo.storeName;
                }


                //认定是否已存在客户
                var ops = ext.KeyValue.Split(',').ToList();
                if (ops.Contains(AutoDownLoadCustomerEnum.Mobile.ToString()))
                {
                    if (!string.IsNullOrEmpty(userInfo.Tel))
                    {
                        rtnbtype = CustomerMemberRouter.GetErpBtypeByEcshopMobile(db, config, userInfo.Tel);
                    }
                }
                if (rtnbtype == null)
                {
                    if (ops.Contains(AutoDownLoadCustomerEnum.UserName.ToString()))
                    {
                        rtnbtype = CustomerMemberRouter.GetErpBtypeByName(db, config, userInfo.storeName);
                    }
                }
                if (rtnbtype == null)
                {
                    if (ops.Contains(AutoDownLoadCustomerEnum.UserCode.ToString()))
                    {
                        if (!string.IsNullOrEmpty(userInfo.storeNo))
                        {
                            rtnbtype = CustomerMemberRouter.GetErpBtypeByUserCode(db, config, userInfo.storeNo);
                        }
                    }
                }
                var dal = new RaldalinDal();

                // An existing link for this store is reported as an error, instead of being kept
                // silently as on the order path.
                if (dal.CheckEcShopStore(db, userInfo.storeID, shopId) != null)
                {
                    throw new BusinessException("该客户已设置对应关系");
                }

                if (rtnbtype == null)
                {
                    CheckBtypeIsCategory(db, config);
                    // userInfo is replaced by the created store, so its ErpId, storeNo and
                    // storeName are used from here on.
                    userInfo = CustomerMemberRouter.AddBtype(db, config, userInfo);
                    // Creation counts as failed when no store comes back or its ErpId is empty.
                    if (userInfo == null || string.IsNullOrEmpty(userInfo.ErpId)) return null;

                    //写下商城客户跟ERPID对应关系
                    rtnbtype = new BtypeInfo
                    {
                        Brec = userInfo.ErpId,
                        BUserCode = userInfo.storeNo,
                        BFullName = userInfo.storeName,
                        Soncount = 0,
                    };
                }

                // The ERP fields are copied onto the same object that already holds the shop
                // fields, and that object is what gets saved and returned.
                cusRel.ErpBtypeNo = rtnbtype.BUserCode;
                cusRel.ErpBtypeName = rtnbtype.BFullName;
                cusRel.ErpBtypeID = rtnbtype.Brec.ToString();
                cusRel.YfTotal = "0";
                cusRel.YsTotal = "0";


                if (!dal.SetStoreRelations(db, cusRel, ""))
                {
                    throw new BusinessException("保存客户对应关系失败");
                }
                // A final read-back that yields no customer or a blank full name is reported as a
                // failure, even though the link row was saved.
                var rtnBtypeInfo= CustomerMemberRouter.GetErpBtypeByEcShopUserId(db, config, userInfo.storeID);
                if (rtnBtypeInfo==null||string.IsNullOrWhiteSpace(rtnBtypeInfo.BFullName))
                {
                    throw new BusinessException("客户添加到ERP失败");
                }
                return cusRel;
            }
            catch (Exception ex)
            {
                cusRel.message = ex.Message;
                return cusRel;
            }
        }

        /// <summary>
        /// 验证自动添加往来单位分类是否存在，不存在则尝试创建
        /// </summary>
        /// <param name="db"></param>
        /// <param name="config"></param>
        /// <returns></returns>
        public virtual void CheckBtypeIsCategory(IDataBase db, RaldalinConfig config)
        {

        }

        /// <summary>
        /// Looks up the store for an order by its userID.
        /// </summary>
        private StoreModel GetShopBTypeInfo(RaldalinConfig config, OrderIndexResult order)
        {
            return GetShopBTypeInfo(config, order.userID);
        }
        private StoreModel GetShopBTypeInfo(RaldalinConfig config, string userId)
        {
            // Queries the shop's store list filtered by storeId with page 1 and pageSize 1, so at
            // most the first matching store is used.
            var api = new RaldalinServiceAPI(config.appSecret, config.AccessToken, config.shopID);
            Dictionary<string, string> dic = new Dictionary<string, string>();
            dic["storeId"] = userId;
            dic["page"] = "1";
            dic["pageSize"] = "1";
            CoreAPIResult<StoreResult> rtn = api.GetStoreList(dic);
            // A negative API code means failure and gives null. Otherwise the first store, or null
            // when the list is empty, is returned.
            if (rtn.code < 0)
            {
                return null;
            }
            return rtn.result.storeList.FirstOrDefault();
        }

        /// <summary>
        /// 调用商城动态创建ERP客户
        /// </summary>
        /// <param name="db"></param>
        /// <param name="config"></param>
        /// <param name="model"></param>
        /// <returns></returns>
        public BtypeInfo AddBtypeInfo(IDataBase db, RaldalinConfig config, RaldalinCustomerRelations model)
        {
            int shopId = model.shopID;
            int storeId = model.EcShopStoreID;
            string code = model.EcShopStoreNo;
            string name = model.EcShopStoreName;
            var mobile = model.ErpBtypeTel;
            var prefix = config.ExtInfo.Find(x => x.KeyWord == EnumIdentification.AutoDownCtmPrefix.ToString());
            if (prefix != null && !string.IsNullOrWhiteSpace(prefix.KeyValue))
            {
                // Only the name used for matching and as the ERP name gets the prefix.
                // EcShopStoreName in the saved relation below keeps the unprefixed model value.
                name = prefix.KeyValue + "-" + name;
            }
            BtypeInfo btypeInfo = null;
            if (!string.IsNullOrWhiteSpace(mobile))
            {
                btypeInfo = GetErpBtypeByEcshopMobile(db, shopId, mobile);
            }
            if (btypeInfo == null && !string.IsNullOrWhiteSpace(name))
            {
                btypeInfo = GetErpBtypeByName(db, shopId, name);
            }
            if (btypeInfo == null && !string.IsNullOrWhiteSpace(code))
            {
                btypeInfo = GetErpBtypeByUserCode(db, shopId, code);
            }

            if (btypeInfo == null)
            {
                // Creation goes through AddBtype(relation), which needs an override of the
                // four-argument AddBtype.
                StoreModel rtnSTore = AddBtype(db, config, model);
                if (rtnSTore == null) return null;

                //写下商城客户跟ERPID对应关系
                btypeInfo = new BtypeInfo
                {
                    Brec = rtnSTore.ErpId,
                    BUserCode = code,
                    BFullName = name,
                };


            }

            // No check for an existing link is made here before saving, unlike GetBtypeInfo and
            // AddErpCustomer.
            var dal = new RaldalinDal();
            RaldalinCustomerRelations customerRelations = new RaldalinCustomerRelations
            {
                ErpBtypeNo = btypeInfo.BUserCode,
                ErpBtypeName = btypeInfo.BFullName,
                ErpBtypeID = btypeInfo.Brec.ToString(),
                EcShopStoreID = storeId,
                EcShopStoreName = model.EcShopStoreName,
                EcShopStoreNo = code,
                YfTotal = "0",
                YsTotal = "0",
                shopID = shopId,
            };


            if (!dal.SetStoreRelations(db, customerRelations, ""))
            {
                return null;
            }

            // The result is re-read by shop ID and store ID through the shopID-based virtual
            // lookup.
            return GetErpBtypeByEcShopUserId(db, config.shopID, storeId.ToString());
        }

        /// <summary>
        /// Adapts a relation into the order and store shapes that the four-argument AddBtype takes.
        /// It carries only the name, phone and store number across.
        /// </summary>
        public virtual StoreModel AddBtype(IDataBase db, RaldalinConfig config, RaldalinCustomerRelations relation)
        {
            var order = new OrderIndexResult
            {
                userName = relation.EcShopStoreName,
                addMobile = relation.ErpBtypeTel
            };
            var rtnStore = new StoreModel
            {
                storeNo = relation.EcShopStoreNo,
                Tel = relation.ErpBtypeTel
            };
            return AddBtype(db, config, order, rtnStore);
        }

        /// <summary>
        /// Returns each linked shop store ID for the shop once, using DISTINCT.
        /// </summary>
        public virtual List<int> GetAllEcShopStoreId(IDataBase db, int shopId)
        {
            string sql = string.Format(@"select distinct EcShopStoreID from RaldalinCustomerRelations where shopId={0};", shopId);
            var dt = db.GetDataTable(sql);
            return dt.ToIntList();
        }

        /// <summary>
        /// Clears the shop-side deletion flag on every link of the shop.
        /// </summary>
        public virtual bool ResetAllIsEcDeleteRaldalinCustomerRelation(IDataBase db, int shopId)
        {
            string sql = string.Format(@"update RaldalinCustomerRelations set IsEcDelete=0 where ShopId={0} and IsEcDelete=1;", shopId);
            return db.ExecSQL(sql);
        }

        /// <summary>
        /// Makes the given store IDs the only links flagged as deleted for the shop. Null, empty,
        /// or all-zero input returns false with no change. Note that the caller's list is edited in
        /// place by RemoveAll.
        /// </summary>
        public virtual bool LogicDeleteRaldalinCustomerRelationByEcShopStoreId(IDataBase db, int shopId, List<int> storeIdList)
        {

            if (storeIdList == null || !storeIdList.Any()) return false;
            bool rtn = false;
            storeIdList.RemoveAll(i => i == 0);
            // Zeros and duplicates are removed first, so for example [5,0,5,7] becomes [5,7].
            storeIdList = storeIdList.Distinct().ToList(); ;
            if (!storeIdList.Any()) return false;
            // All flags of the shop are reset before marking, so IDs flagged by an earlier call
            // but absent now end up unflagged.
            var sql = string.Format(@"update RaldalinCustomerRelations set IsEcDelete=0 where ShopId={0} and IsEcDelete=1;", shopId);
            db.ExecSQL(sql);
            // Fewer than 100 IDs go into one UPDATE with a single IN list.
            if (storeIdList.Count < 100)
            {
                sql = string.Format(@"update RaldalinCustomerRelations set IsEcDelete=1 where ShopId={0} and EcShopStoreID in ({1});", shopId, storeIdList.ToJoinString(','));
                rtn = db.ExecSQL(sql);
            }
            else
            {
                // Larger sets are cut into pieces of 100 IDs, and each piece becomes its own
                // UPDATE, all sent as one batch. For example, 250 IDs give pages 1–3 with 100, 100
                // and 50 IDs, and page 4 is empty, which ends the loop. Only the final batch's
                // result is returned.
                StringBuilder sb = new StringBuilder(1000);
                int page = 1;
                int pageSize = 100;
                while (true)
                {
                    var list = storeIdList.Skip((page - 1) * pageSize).Take(pageSize).ToList();
                    if (list == null || !list.Any()) break;
                    sb.Append(string.Format(@"update RaldalinCustomerRelations set IsEcDelete=1 where ShopId={0} and EcShopStoreID in ({1});", shopId, list.ToJoinString(',')));

                    page++;
                }
                rtn = db.ExecSQL(sb.ToString());
            }
            return rtn;
        }

        /// <summary>
        /// Pages order-last-time rows joined to their customer links, so rows without a link are
        /// left out. A null query or a shopId of 0 or less returns an empty result that keeps only
        /// the page size.
        /// </summary>
        public virtual PageResult<List<RaldalinCustomerOrderLastTime>> GetRaldalinCustomerOrderLastTime(IDataBase db, QueryPageParam query)
        {
            PageResult<List<RaldalinCustomerOrderLastTime>> rtn = new PageResult<List<RaldalinCustomerOrderLastTime>> { pageSize = query == null ? 0 : query.pageSize };
            if (query == null || query.shopId <= 0) return rtn;
            db.AddInParam("ShopId", query.shopId);
            string sql = @"select 
                                q.Id,
                                q.ShopId,
                                q.EcShopStoreID,
                                qr.EcShopStoreNo,
                                qr.EcShopStoreName,
                                q.OrderLastTime,
                                q.CreateDate,
                                q.UpdateTime,
                                q.[State],
                                q.[Message]
                            from RaldalinCustomerOrderLastTime q 
                            inner join RaldalinCustomerRelations qr on qr.ShopId=q.ShopId and qr.EcShopStoreID=q.EcShopStoreID
                            where q.ShopId=@ShopId";
            if (!string.IsNullOrWhiteSpace(query.keyword))
            {
                // The keyword matches the shop customer number exactly, or appears anywhere in the
                // name through a %keyword% pattern.
                sql += @" and (qr.EcShopStoreNo=@EcShopStoreNo or qr.EcShopStoreName like @EcShopStoreName)";
                db.AddInParam("EcShopStoreNo", query.keyword ?? "");
                db.AddInParam("EcShopStoreName", "%" + query.keyword + "%");
            }

            // The store ID filter is applied only when dicWhere holds an EcShopStoreID that
            // converts to a number greater than 0.
            if (query.dicWhere != null && query.dicWhere.TryGetValue("EcShopStoreID", out var ecShopStoreID) && ecShopStoreID.ToInt32IfNullOrEmpty() > 0)
            {
                sql += @" and q.EcShopStoreID=@EcShopStoreID";
                db.AddInParam("EcShopStoreID", ecShopStoreID.ToInt32IfNullOrEmpty());
            }

            // The State filter is applied whenever its text is not blank, so a State of "0" still
            // filters for 0.
            if (query.dicWhere != null && query.dicWhere.TryGetValue("State", out var state) && !string.IsNullOrWhiteSpace(state))
            {
                sql += @" and q.[State]=@State";
                db.AddInParam("State", state.ToInt32IfNullOrEmpty());
            }
            // The built query is wrapped as derived table y and handed, with y.Id, to db's paging.
            // The page index, row count and page count then come from GetResultToTable.
            db.AddSelect("(" + sql + ") y", "y.Id");
            db.PageSize = query.pageSize;

            DataTable dt = db.GetResultToTable(query.pageIndex, out int rowCount, out int pageCount);
            rtn.data = dt.ToEntitiyList<RaldalinCustomerOrderLastTime>();
            rtn.rowCount = rowCount;
            rtn.pageCount = pageCount;
            return rtn;
        }

        /// <summary>
        /// Returns null in the base class.
        /// </summary>
        public virtual PageResult<List<RaldalinCustomerOrderLastTime>> GetUnSyncCustomerOrderLastTime(IDataBase db, QueryPageParam query)
        {
            return null;
        }

        /// <summary>
        /// Upserts order-last-time rows. Each item is looked up by ShopId and EcShopStoreID. Found
        /// items take the stored Id and are updated, and the rest are inserted. All lookups use the
        /// first item's ShopId. It returns true for any non-empty list, whatever the SQL results.
        /// </summary>
        public virtual bool SaveRaldalinCustomerOrderLastTime(IDataBase db, List<RaldalinCustomerOrderLastTime> list)
        {
            if (list == null || !list.Any())
            {
                return false;
            }
            int shopId = list[0].ShopId;
            List<RaldalinCustomerOrderLastTime> add = new List<RaldalinCustomerOrderLastTime>();
            List<RaldalinCustomerOrderLastTime> update = new List<RaldalinCustomerOrderLastTime>();
            list.ForEach(i =>
            {

                int id = _getRaldalinCustomerOrderLastTimeId(db, shopId, i.EcShopStoreID);
                if (id > 0)
                {
                    i.Id = id;
                    update.Add(i);
                }
                else
                {
                    add.Add(i);
                }
            });
            _addRaldalinCustomerOrderLastTime(db, add);
            _updateRaldalinCustomerOrderLastTime(db, update);
            return true;
        }

        /// <summary>
        /// Deletes the shop's order-last-time rows, optionally narrowed by an "id" greater than 0
        /// and by any non-null "state" in extParam. With neither present, every row of the shop is
        /// deleted.
        /// </summary>
        public virtual bool DeleteRaldalinCustomerOrderLastTime(IDataBase db, QueryBaseParam query)
        {
            if (query == null || query.shopId <= 0) return false;

            string sql = string.Format(@"delete from RaldalinCustomerOrderLastTime where shopId={0}", query.shopId);

            if (query.extParam != null && query.extParam.TryGetValue("id", out var oId) && oId.ToInt32IfNull() > 0)
            {
                sql += string.Format(@" and Id={0}", oId.ToInt32IfNull());
            }

            if (query.extParam != null && query.extParam.TryGetValue("state", out var oState) && oState != null)
            {
                sql += string.Format(@" and State={0}", oState.ToInt32IfNull());
            }

            return db.ExecSQL(sql);
        }

        /// <summary>
        /// Returns the row Id for a shop and store pair, as read by GetInt32. Callers treat a value
        /// above 0 as "exists".
        /// </summary>
        private int _getRaldalinCustomerOrderLastTimeId(IDataBase db, int shopid, int ecShopStoreId)
        {
            string sql = string.Format(@"select Id from RaldalinCustomerOrderLastTime where ShopId={0} and EcShopStoreID={1}", shopid, ecShopStoreId);
            return db.GetInt32(sql);
        }

        /// <summary>
        /// Inserts all rows in one multi-row INSERT, with every row taking the first item's ShopId.
        /// </summary>
        private bool _addRaldalinCustomerOrderLastTime(IDataBase db, List<RaldalinCustomerOrderLastTime> list)
        {
            if (list == null || !list.Any())
            {
                return false;
            }
            int shopId = list[0].ShopId;
            db.AddInParam("ShopId", shopId);

            StringBuilder sb = new StringBuilder();
            sb.Append(@"insert into RaldalinCustomerOrderLastTime(
                                ShopId,
                                EcShopStoreID,
                                EcShopStoreNo,
                                EcShopStoreName,
                                OrderLastTime,
                                CreateDate,
                                UpdateTime,
                                [State],
                                [Message]
                            ) values ");
            List<string> sbList = new List<string>();
            for (int i = 0; i < list.Count; i++)
            {
                var item = list[i];
                // Each row's parameters carry the row index as a suffix, so two items produce
                // @EcShopStoreID_0 and @EcShopStoreID_1 without name clashes. Create and update
                // times come from the server clock.
                sbList.Add(string.Format(@"(@ShopId,
                                @EcShopStoreID_{0},
                                @EcShopStoreNo_{1},
                                @EcShopStoreName_{2},
                                @OrderLastTime_{3},
                                getdate(),
                                getdate(),
                                @State_{4},
                                @Message_{5}
                                )", i, i, i, i, i, i));
                db.AddInParam($"EcShopStoreID_{i}", item.EcShopStoreID);
                db.AddInParam($"EcShopStoreNo_{i}", item.EcShopStoreNo);
                db.AddInParam($"EcShopStoreName_{i}", item.EcShopStoreName);
                db.AddInParam($"OrderLastTime_{i}", item.OrderLastTime);
                db.AddInParam($"State_{i}", item.State);
                db.AddInParam($"Message_{i}", item.Message);

            }

            sb.Append(string.Join(",", sbList));

            return db.ExecSQL(sb.ToString());
        }

        /// <summary>
        /// Builds one UPDATE per item, keyed by its Id, and runs them as a single batch.
        /// </summary>
        private bool _updateRaldalinCustomerOrderLastTime(IDataBase db, List<RaldalinCustomerOrderLastTime> list)
        {
            if (list == null || !list.Any())
            {
                return false;
            }
            int shopId = list[0].ShopId;
            db.AddInParam("ShopId", shopId);

            StringBuilder sb = new StringBuilder();
            for (int i = 0; i < list.Count; i++)
            {
                var item = list[i];
                // ShopId is rewritten to the first item's shop for every row. UpdateTime comes
                // from the server clock, and CreateDate is left as it is.
                sb.Append(string.Format(@"update RaldalinCustomerOrderLastTime set
                                ShopId=@ShopId,
                                EcShopStoreID=@EcShopStoreID_{0},
                                EcShopStoreNo=@EcShopStoreNo_{1},
                                EcShopStoreName=@EcShopStoreName_{2},
                                OrderLastTime=@OrderLastTime_{3},
                                UpdateTime=getdate(),
                                [State]=@State_{4},
                                [Message]=@Message_{5}
                            where Id=@Id_{6};", i, i, i, i, i, i, i));
                db.AddInParam($"Id_{i}", item.Id);
                db.AddInParam($"EcShopStoreID_{i}", item.EcShopStoreID);
                db.AddInParam($"EcShopStoreNo_{i}", item.EcShopStoreNo);
                db.AddInParam($"EcShopStoreName_{i}", item.EcShopStoreName);
                db.AddInParam($"OrderLastTime_{i}", item.OrderLastTime);
                db.AddInParam($"State_{i}", item.State);
                db.AddInParam($"Message_{i}", item.Message);
            }

            return db.ExecSQL(sb.ToString());
        }

        /// <summary>
        /// Pages raw shop customers for one shop. A null query or a shopId of 0 or less throws
        /// ArgumentNullException, even when only shopId is the cause.
        /// </summary>
        public virtual PageResult<List<RaldalinEcShopOriginalCustomer>> GetEcShopOriginalCustomerList(IDataBase db, QueryPageParam query)
        {
            if (query == null || query.shopId <= 0)
            {
                throw new ArgumentNullException(nameof(query));
            }
            string sql = null;
            StringBuilder sb = new StringBuilder();
            #region 附加查询条件
            if (!string.IsNullOrWhiteSpace(query.keyword))
            {
                // The keyword matches the customer number exactly, or appears anywhere in the
                // customer name.
                sb.Append(@" and (EcShopCustomerNo = @Keyword or EcShopCustomerName like @Keyword_like) ");
                db.AddInParam("Keyword", query.keyword);
                db.AddInParam("Keyword_like", @"%" + query.keyword + "%");
            }
            if (query.dicWhere != null && query.dicWhere.TryGetValue("EcShopCustomerIds", out var ecshopCustomerIds) && !string.IsNullOrWhiteSpace(ecshopCustomerIds))
            {
                // The comma-separated ID list is split, blank entries are dropped and duplicates
                // removed, and each ID gets its own parameter. For example, "a,,b,a" becomes "in
                // (@EcShopCustomerId_0,@EcShopCustomerId_1)".
                List<string> ids = ecshopCustomerIds.Split(',').ToList();
                ids.RemoveAll(i => string.IsNullOrWhiteSpace(i));
                ids = ids.Distinct().ToList();
                if (ids.Any())
                {
                    sb.Append(" and p.EcshopCustomerId in (" + string.Join(",", ids.Select((id, n) => "@EcShopCustomerId_" + n)) + ")");
                    for (int n = 0; n < ids.Count; n++)
                    {
                        db.AddInParam($"EcShopCustomerId_{n}", ids[n]);
                    }
                }
            }
            #endregion
            // The collected conditions are appended after the shop filter. Each one starts with
            // "and", so they follow the ShopId clause directly.
            sql = string.Format(@"select * from RaldalinEcShopOriginalCustomer p where ShopId={0} {1}", query.shopId, sb);
            db.AddSelect("(" + sql + ") y", "y.Id");
            db.PageSize = query.pageSize;
            var dt = db.GetResultToTable(query.pageIndex, out int rowCount, out int pageCount);
            // Row and page counts are also written back onto the query object, as well as into the
            // returned result.
            query.rowCount = rowCount;
            query.pageCount = pageCount;

            return new PageResult<List<RaldalinEcShopOriginalCustomer>> { pageSize = query.pageSize, rowCount = rowCount, pageCount = pageCount, data = dt.ToEntitiyList<RaldalinEcShopOriginalCustomer>() };
        }

        /// <summary>
        /// Saves raw shop customers. Items with a blank EcShopCustomerId are skipped, and new ones
        /// are inserted. Existing ones are updated only when the MD5 of OriginalInfo has changed,
        /// so unchanged records cause no write. It returns true for any non-empty list.
        /// </summary>
        public virtual bool SaveEcShopOriginalCustomer(IDataBase db, List<RaldalinEcShopOriginalCustomer> list)
        {
            if (list == null || !list.Any())
            {
                return false;
            }
            List<RaldalinEcShopOriginalCustomer> insert = new List<RaldalinEcShopOriginalCustomer>();
            List<RaldalinEcShopOriginalCustomer> update = new List<RaldalinEcShopOriginalCustomer>();
            foreach (var item in list)
            {
                if (!string.IsNullOrWhiteSpace(item.EcShopCustomerId))
                {
                    var entity = GetEcShopOriginalCustomer(db, item.ShopId, item.EcShopCustomerId);
                    if (entity == null)
                    {
                        insert.Add(item);
                    }
                    else if (EncryptHelper.MD5By32(entity.OriginalInfo) != EncryptHelper.MD5By32(item.OriginalInfo))
                    {
                        // The stored Id is copied onto the incoming item because the update
                        // statements are keyed by Id.
                        item.Id = entity.Id;
                        update.Add(item);
                    }
                }
            }
            InsertEcShopOriginalCustomer(db, insert);
            UpdateEcShopOriginalCustomer(db, update);
            return true;
        }

        /// <summary>
        /// Reads one raw customer by shop and shop customer ID with named parameters, as returned
        /// by GetEntity.
        /// </summary>
        public virtual RaldalinEcShopOriginalCustomer GetEcShopOriginalCustomer(IDataBase db, int shopId, string ecShopCustomerId)
        {
            string sql = "select * from RaldalinEcShopOriginalCustomer where ShopId=@ShopId and EcShopCustomerId=@EcShopCustomerId;";
            db.AddInParam("ShopId", shopId);
            db.AddInParam("EcShopCustomerId", ecShopCustomerId);
            return db.GetEntity<RaldalinEcShopOriginalCustomer>(sql);
        }

        public virtual bool InsertEcShopOriginalCustomer(IDataBase db, List<RaldalinEcShopOriginalCustomer> list)
        {
            if (list == null || !list.Any()) return false;
            // Lists under 100 are inserted in one batch. Longer lists are sent in pages of 100,
            // using the page count and start offsets from pageHelper.
            if (list.Count < 100)
            {
                _InsertEcShopOriginalCustomer(db, list);
            }
            else
            {
                int page = 1;
                int pageSize = 100;
                int numPages = pageHelper.getPageCount(list.Count, pageSize);
                do
                {
                    var v = list.Skip(pageHelper.getStart(page, pageSize)).Take(pageSize)?.ToList();
                    _InsertEcShopOriginalCustomer(db, v);
                    page++;
                } while (page <= numPages);
            }
            return true;
        }

        /// <summary>
        /// Builds one INSERT per row, sent as a single batch, with every row using the first item's
        /// ShopId and index-suffixed parameters.
        /// </summary>
        protected virtual bool _InsertEcShopOriginalCustomer(IDataBase db, List<RaldalinEcShopOriginalCustomer> list)
        {
            StringBuilder sb = new StringBuilder(1000);
            db.AddInParam("ShopId", list.FirstOrDefault().ShopId);
            for (int i = 0; i < list.Count; i++)
            {
                sb.Append(string.Format(@"insert into RaldalinEcShopOriginalCustomer (
                                ShopId,
                                EcShopCustomerId,
                                EcShopCustomerNo,
                                EcShopCustomerName,
                                OriginalInfo
                            ) values (
                                @ShopId,
                                @EcShopCustomerId_{0},
                                @EcShopCustomerNo_{1},
                                @EcShopCustomerName_{2},
                                @OriginalInfo_{3}
                            );", i, i, i, i));
                db.AddInParam($"EcShopCustomerId_{i}", list[i].EcShopCustomerId);
                db.AddInParam($"EcShopCustomerNo_{i}", list[i].EcShopCustomerNo);
                db.AddInParam($"EcShopCustomerName_{i}", list[i].EcShopCustomerName);
                db.AddInParam($"OriginalInfo_{i}", list[i].OriginalInfo);
            }
            return db.ExecSQL(sb.ToString());
        }

        /// <summary>
        /// Same batching as the insert: one batch below 100 items, otherwise pages of 100.
        /// </summary>
        public virtual bool UpdateEcShopOriginalCustomer(IDataBase db, List<RaldalinEcShopOriginalCustomer> list)
        {
            if (list == null || !list.Any())
            {
                return false;
            }
            if (list.Count < 100)
            {
                _UpdateEcShopOriginalCustomer(db, list);
            }
            else
            {
                var page = 1;
                var pageSize = 100;
                var numPages = pageHelper.getPageCount(list.Count, pageSize);
                do
                {
                    var v = list.Skip(pageHelper.getStart(page, pageSize)).Take(pageSize)?.ToList();
                    _UpdateEcShopOriginalCustomer(db, v);
                    page++;
                } while (page <= numPages);
            }
            return true;
        }

        /// <summary>
        /// Rows whose Id is 0 or less are skipped, so only records that already carry a stored Id
        /// are updated. UpdateTime is taken from the server clock.
        /// </summary>
        protected virtual bool _UpdateEcShopOriginalCustomer(IDataBase db, List<RaldalinEcShopOriginalCustomer> list)
        {
            StringBuilder sb = new StringBuilder(1000);
            for (int i = 0; i < list.Count; i++)
            {
                if (list[i].Id > 0)
                {
                    sb.Append(string.Format(@"update RaldalinEcShopOriginalCustomer set
                                EcShopCustomerNo=@EcShopCustomerNo_{0},
                                EcShopCustomerName=@EcShopCustomerName_{1},
                                OriginalInfo=@OriginalInfo_{2},
                                UpdateTime=GETDATE()
                             where Id=@Id_{3};", i, i, i, i));
                    db.AddInParam($"Id_{i}", list[i].Id);
                    db.AddInParam($"EcShopCustomerNo_{i}", list[i].EcShopCustomerNo);
                    db.AddInParam($"EcShopCustomerName_{i}", list[i].EcShopCustomerName);
                    db.AddInParam($"OriginalInfo_{i}", list[i].OriginalInfo);
                }
            }

            return db.ExecSQL(sb.ToString());
        }

        /// <summary>
        /// 根据商城客户ID获取ERP员工Id
        /// </summary>
        /// <param name="db"></param>
        /// <param name="config"></param>
        /// <param name="rtnStore"></param>
        /// <returns></returns>
        public virtual string GetEtypeIdByEcshopClerkId(IDataBase db, RaldalinConfig config, StoreModel rtnStore)
        {
            return string.Empty;
        }

        /// <summary>
        /// 在ERP中新增客户；版本不支持时抛出
        /// </summary>
        public virtual StoreModel AddBtype(IDataBase db, RaldalinConfig config, OrderIndexResult order, StoreModel rtnStore)
        {
            throw new NotImplementedException();
        }
        /// <summary>
        /// 按商城客户ID取ERP客户；没有对应时返回null
        /// </summary>
        public virtual BtypeInfo GetErpBtypeByEcShopUserId(IDataBase db, int shopID, string userId)
        {
            throw new NotImplementedException();
        }
        /// <summary>
        /// 取ERP中已对应商城客户ID(逗号分隔)的对应结果集
        /// </summary>
        public virtual List<BtypeRelations> GetErpBtypeByEcShopUserIds(IDataBase db, int shopID, string userIds)
        {
            throw new NotImplementedException();
        }
        /// <summary>
        /// 按商城客户编号取ERP客户；没有对应时返回null
        /// </summary>
        public virtual BtypeInfo GetErpBtypeByEcShopUserCode(IDataBase db, int shopID, string userCode)
        {
            throw new NotImplementedException();
        }
        /// <summary>
        /// 按商城客户编号(逗号分隔)取ERP客户
        /// </summary>
        public virtual List<BtypeInfo> GetErpBtypeByEcShopUserCodes(IDataBase db, int shopID, string userCodes)
        {
            throw new NotImplementedException();
        }
        /// <summary>
        /// 按手机号取ERP客户；没有时返回null
        /// </summary>
        public virtual BtypeInfo GetErpBtypeByEcshopMobile(IDataBase db, int shopID, string mobile)
        {
            throw new NotImplementedException();
        }
        /// <summary>
        /// 按名称取ERP客户；没有时返回null
        /// </summary>
        public virtual BtypeInfo GetErpBtypeByName(IDataBase db, int shopID, string name)
        {
            throw new NotImplementedException();
        }
        /// <summary>
        /// 按ERP客户编号取ERP客户；没有时返回null
        /// </summary>
        public virtual BtypeInfo GetErpBtypeByUserCode(IDataBase db, int shopID, string userCode)
        {
            throw new NotImplementedException();
        }
        /// <summary>
        /// 客户价格配置分页列表
        /// </summary>
        public virtual QueryListResult<RaldalinCustomerRelations> GetErpBtypePriceCfgInfo(IDataBase db, RaldalinConfig cfg, int pageIndex, int pageSize, string keywrod)
        {
            throw new NotImplementedException();
        }
        /// <summary>
        /// 按ERP客户ID取客户经营范围记录；没有时返回null
        /// </summary>
        public virtual RaldalinCustomerScopeLog GetCustomerScopeInfoByErpId(IDataBase db, int shopId, string erpId)
        {
            throw new NotImplementedException();
        }
        /// <summary>
        /// ERP经营范围分页列表
        /// </summary>
        public virtual QueryListResult<ErpScopeDto> GetScopeList(IDataBase db, QueryPageParam query)
        {
            throw new NotImplementedException();
        }
        /// <summary>
        /// 已同步的客户经营范围分页列表
        /// </summary>
        public virtual QueryListResult<RaldalinCustomerScopeLog> GetSyncedCustomerScopeList(IDataBase db, QueryPageParam query)
        {
            throw new NotImplementedException();
        }
        /// <summary>
        /// 未同步的客户经营范围分页列表
        /// </summary>
        public virtual QueryListResult<RaldalinCustomerScopeLog> GetUnSyncCustomerScopeList(IDataBase db, QueryPageParam query)
        {
            throw new NotImplementedException();
        }
    }
}
