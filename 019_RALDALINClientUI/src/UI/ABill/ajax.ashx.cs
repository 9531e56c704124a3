/*
 * Serves the receipt-sync screens: each public method reads request parameters through WebHelper,
 * resolves the logged-in shop's database with MyDBHelper.DataBaseHelper.GetDB, and writes a JSON
 * reply. Receipt downloads go through SyncABill, either as a full run, a single lookup by number,
 * or a paged time-range fetch from RaldalinServiceAPI whose pages are stored as they arrive.
 * Several settings live as keyword rows in the shop's extension config: excluded pay-manner names
 * as a comma-joined string, the monthly time-range download counter with its month, and
 * branch-to-account relations as a JSON list. Methods that change these settings read the row,
 * edit it in memory and save it back whole with SaveExtConfig.
 */
namespace RALDALIN.Client.UI.UI.ABill
{
    using RALDALIN.Client.Business.Sync;
    using RALDALIN.Client.Business.Sync.ERP.Version;
    using RALDALIN.Client.Business.Sync.MyDBHelper;
    using RALDALIN.Client.Business.Sync.RALDALIN;
    using RALDALIN.Client.Business.Sync.WinServiceWork.SyncHelper;
    using RALDALIN.Client.Infrastructure;
    using RALDALIN.Client.Infrastructure.DataBase;
    using RALDALIN.Client.Infrastructure.Extension;
    using RALDALIN.Client.Model;
    using RALDALIN.Client.Model.APIResult;
    using RALDALIN.Client.Model.Enum;
    using RALDALIN.Client.UI.API;
    using RALDALIN.Client.UI.Utils;
    using RALDALIN.SDK;
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Web;

    public class ajax : BaseHandler
    {
        /// <summary>
        /// Created lazily by addABill from the config of its first call, then reused for later
        /// calls on the same handler instance.
        /// </summary>
        private SyncABill syncAbill;

        /// <summary>
        /// Monthly cap on time-range downloads; TimeDownLoad compares the stored counter against it
        /// on the first page of a request.
        /// </summary>
        public int MonthMaxSyncTotal = 10;

        /// <summary>
        /// The override has an empty body, so no work is done here.
        /// </summary>
        public override void handler(HttpContext context)
        {
        }

        /// <summary>
        /// 进件列表
        /// </summary>
        public void joblist()
        {
            // Paging inputs for the job-batch query; 20 and 1 are passed to ToInt as the
            // fallbacks.
            int pageSize = WebHelper.GetRequestParam("pageSize").ToInt(20);
            int page = WebHelper.GetRequestParam("page").ToInt(1);

            int total = 0;
            int totalpage = 0;

            //限制用户下载门店收款单
            List<RaldalinABillJobbatch> listjob = new RaldalinABillJobbatchDal().GetList(MyDBHelper.DataBaseHelper.GetDB(LoginUser.getLoginShopId.ToString()), LoginUser.getLoginShopId, pageSize, page, out total, out totalpage);

            // ischeckDown becomes true when the shop config has an "isDownPayBill" entry with any
            // non-blank value. The value itself is not inspected, so "0" also counts as set.
            var shopconfig = GetRaldalinConfig();
            bool ischeckDown = false;
            if (shopconfig!=null&& shopconfig.ExtInfo!=null&&shopconfig.ExtInfo.Count>0)
            {
                ischeckDown = shopconfig.ExtInfo.Find((x) => {
                    return x.KeyWord == "isDownPayBill"&& !string.IsNullOrWhiteSpace(x.KeyValue);
                }) != null;
            }

            // Each row's title joins the batch's begin and end times, both formatted as yyyy-MM-dd
            // HH:mm:ss.
            WebHelper.ResponseWrite(new
            {
                totalpage = totalpage,
                total = total,
               pageSize=pageSize,
                rows = from q in listjob
                       select new
                       {
                           q.ID,
                           title = q.BeginTime.ToString("yyyy-MM-dd HH:mm:ss") + "  至  " + q.EndTime.ToString("yyyy-MM-dd HH:mm:ss"),
                           count = q.DataCount,
                           failcount = q.failCount,
                           successcount = q.successCount,
                           existcount = q.existCount
                       },
                ischeckDown=ischeckDown
            }.GetJsonByObj(), true);
        }
        /// <summary>
        /// 立即下载收款单
        /// </summary>
        public void downallabill()
        {
            // The config is read straight from the shop database here, not taken from
            // GetRaldalinConfig.
            var db = MyDBHelper.DataBaseHelper.GetDB(LoginUser.getLoginShopId.ToString());
            var cfg = new RaldalinDal().GetRaldalinConfig(db, LoginUser.getLoginShopId.ToString());


            // TimeCallBack runs inside the request before the reply is written. The reply is
            // result 1 whenever the call returns without throwing.
            new SyncABill(cfg).TimeCallBack(cfg);
            WebHelper.ResponseWrite(new
            {
                result = 1
            }.GetJsonByObj(), true);



        }
        /// <summary>
        /// 成功列表
        /// </summary>
        public void successlist()
        {
            int pageSize = WebHelper.GetRequestParam("pageSize").ToInt(20);
            int page = WebHelper.GetRequestParam("page").ToInt(1);

            int total = 0;
            int totalpage = 0;
            // The keyword box filters by pay number and reaches the data layer as the "payNo"
            // entry of par.
            string payNo = WebHelper.GetRequestParam("keyword");
            Dictionary<string, string> par = new Dictionary<string, string>();
            par["payNo"] = payNo;
            List<QCTABillLog> list = new QCTABillLogDal().GetSuccessList(MyDBHelper.DataBaseHelper.GetDB(LoginUser.getLoginShopId.ToString()), LoginUser.getLoginShopId, par, pageSize, page, out total, out totalpage);

            WebHelper.ResponseWrite(new
            {
                totalpage = totalpage,
                total = total,
                pageSize = pageSize,
                rows = list==null?null:from q in list
                       let payItem = q.content.ParseFormJson<PayListItemResult>()
                       let payInfo = "业务类型：" + payItem?.bizTypeName + "；支付流水号：" + payItem?.payCallbackNumber
                       select new
                       {
                           q.ID,
                           title = q.message,
                           q.payNo,
                           q.ErpPayNO,
                           payDetail = q.content,
                           infomation = string.IsNullOrEmpty(q.desc) ? payInfo : q.desc + "；" + payInfo,
                           memo = q.desc,
                           q.syncStatus,
                           syncStatusString = EnumHelper.GetMemberDescription<EnumErpOrderSyncStatus>(q.syncStatus),
                           addTime = q.createTime.ToString("yyyy-MM-dd HH:mm:ss"),
                           q.syncCount,
                           updateTime = q.updateTime.ToString("yyyy-MM-dd HH:mm:ss")
                       }
            }.GetJsonByObj(), true);
        }

        /// <summary>
        /// 失败列表
        /// </summary>
        public void faillist()
        {
            int pageSize = WebHelper.GetRequestParam("pageSize").ToInt(20);
            int page = WebHelper.GetRequestParam("page").ToInt(1);

            int total = 0;
            int totalpage = 0;
            string payNo = WebHelper.GetRequestParam("keyword");
            Dictionary<string, string> par = new Dictionary<string, string>();
            par["payNo"] = payNo;
            // Same query shape as successlist but through GetFailList. Its rows carry fewer
            // fields: no message, ErpPayNO or status text.
            List<QCTABillLog> listfail = new QCTABillLogDal().GetFailList(MyDBHelper.DataBaseHelper.GetDB(LoginUser.getLoginShopId.ToString()), LoginUser.getLoginShopId, par, pageSize, page, out total, out totalpage);

            WebHelper.ResponseWrite(new
            {
                totalpage = totalpage,
                total = total,
                pageSize = pageSize,
                rows = from q in listfail
                       select new
                       {
                           q.ID,
                           q.payNo,
                           payDetail = q.content,
                           memo = q.desc,
                           addTime = q.createTime.ToString("yyyy-MM-dd HH:mm:ss"),
                           q.syncCount,
                           updateTime = q.updateTime.ToString("yyyy-MM-dd HH:mm:ss")
                       }
            }.GetJsonByObj(), true);


        }

        /// <summary>
        /// 门店支付方式
        /// </summary>
        public  void getshopPayType()
        {
            // Pay manners come from the remote service using the login's app secret, access token
            // and shop id, and are written back unchanged.
            var result= new RaldalinServiceAPI(LoginUser.getInfo.appsercet, LoginUser.AccessToken, LoginUser.getLoginShopId).GetPayManner();
            this.write(result, true);
        }

        /// <summary>
        /// 支付方式关联列表
        /// </summary>
        public void payTypeRelation()
        {

            var db = MyDBHelper.DataBaseHelper.GetDB(LoginUser.getLoginShopId.ToString());
            // SyncFactory picks the atype implementation for this shop, so the list query depends
            // on the shop's setup.
            var atype = SyncFactory.GetAtype(LoginUser.getLoginShopId.ToString());

            // Srec is set on the result of Clone rather than on the object GetRaldalinConfig
            // returns.
            RaldalinConfig cfg = (RaldalinConfig)GetRaldalinConfig().Clone();
            // A8 logins take Srec from the stypeId request parameter, and V3 or V1 logins use the
            // fixed "00001". Any other version keeps the Srec already in the config.
            if (LoginUser.IsA8())
            {
                cfg.Srec = WebHelper.GetRequestParam("stypeId");
            }
            else if(LoginUser.IsV3() || LoginUser.IsV1())
            {
                cfg.Srec = "00001";
            }

            // Only page 1 with up to 200 rows is fetched, so any rows past 200 are not returned.
            var list = atype.GetList(db, cfg, 1, 200);

            this.write(list, true);

        }

        /// <summary>
        /// 设置支付方式关联关系
        /// </summary>
        public void SetAtypeRelations()
        {
            var db = MyDBHelper.DataBaseHelper.GetDB(LoginUser.getLoginShopId.ToString());
            AtypeModel model = new AtypeModel();
            // The shop id comes from the login, not from the request, so a save applies only to
            // the caller's own shop.
            model.shopId = LoginUser.getLoginShopId;
            model.EcShopAID = WebHelper.GetRequestParam("EcShopAID");
            model.EcShopAName = WebHelper.GetRequestParam("EcShopAName");
            model.EcShopANo = WebHelper.GetRequestParam("EcShopANo");
            model.aFullname = WebHelper.GetRequestParam("aFullname");
            model.aRec = WebHelper.GetRequestParam("aRec");
            model.aUserCode = WebHelper.GetRequestParam("aUserCode");

            var result = new RaldalinATypeDal().Save(db, model);

            this.write(result, true);


        }

        /// <summary>
        /// 删除关联关系
        /// </summary>
        public void deleteAtypeRelations()
        {
            var db = MyDBHelper.DataBaseHelper.GetDB(LoginUser.getLoginShopId.ToString());
            AtypeModel model = new AtypeModel();
            model.shopId = LoginUser.getLoginShopId;
            model.EcShopAID = WebHelper.GetRequestParam("EcShopAID");

            // The delete is keyed only by shop id and EcShopAID; the other model fields stay
            // unset.
            var result = new RaldalinATypeDal().delete(db, model);

            this.write(result, true);

        }

        /// <summary>
        /// 通过编号获取收款单
        /// </summary>
        public void DownloadABillByNo()
        {
            var shopId = LoginUser.getLoginShopId;
            var db = MyDBHelper.DataBaseHelper.GetDB(shopId.ToString());
            var cfg = new RaldalinDal().GetRaldalinConfig(db, shopId.ToString());

            var payNo = WebHelper.GetRequestParam("payNo").Trim();
            var bizNo = WebHelper.GetRequestParam("bizNo").Trim();

            // At least one of payNo or bizNo must be given, otherwise an ApiException is thrown.
            if (string.IsNullOrWhiteSpace(payNo) && string.IsNullOrWhiteSpace(bizNo))
            {
                throw new ApiException("单号编号为空");
            }

            // payNo takes precedence. With payNo "P1" and bizNo "B1", bizNo is cleared and the
            // lookup uses P1 only.
            if (!string.IsNullOrWhiteSpace(payNo))
            {
                bizNo = "";
            }

            var res = new SyncABill(cfg).syncByNo(cfg, bizNo, payNo);
            // A null result or any failed item is reported as a failure; true is written only when
            // every item succeeded.
            if (res == null || res.failCount > 0)
            {
                throw new ApiException("收款单下载失败");
            }

            this.write(true, true);
        }

        /// <summary>
        /// 设置同步收款单例外的收款方式
        /// </summary>
        public void AddExcludePayBill()
        {
            // pid is a comma-separated list of pay-manner names.
            string type = WebHelper.GetRequestParam("pid");
            if (string.IsNullOrEmpty(type))
            {
                writeError(1, "请提供参数信息");
                return;
            }
            int shopId = LoginUser.getLoginShopId;
            var db = MyDBHelper.DataBaseHelper.GetDB(shopId.ToString());
            var dal = new RaldalinDal();
            RaldalinExtConfig typeConfig = dal.GetRaldalinExtConfig(db, shopId, EnumIdentification.ExcludeSyncPayBillPayMannerName.ToString());
            List<string> types = new List<string>();
            // The stored exclude list is a single comma-joined string. A missing row or an empty
            // value starts from an empty list.
            if (typeConfig != null && !string.IsNullOrEmpty(typeConfig.KeyValue))
            {
                types = typeConfig.KeyValue.Split(',').ToList();
            }
            List<string> typenames = type.Split(',').ToList();

            // Merges without duplicates and keeps the existing order. Stored "A,B" plus pid "B,C"
            // gives "A,B,C". Matching is exact and case-sensitive, with no trimming.
            foreach (var name in typenames)
            {
                if (!types.Contains(name))
                {
                    types.Add(name);
                }
            }

            if (typenames != null && typenames.Count > 0)
            {
                RaldalinExtConfig entity = new RaldalinExtConfig();
                entity.ShopId = shopId;
                // The whole merged list is written back as one comma-joined value under the same
                // keyword.
                entity.KeyValue = types.ToJoinString(',');
                entity.KeyWord = EnumIdentification.ExcludeSyncPayBillPayMannerName.ToString();
                entity.KeyDesc = "同步收款单例外的收款方式";
                dal.SaveExtConfig(db, entity);
            }

            this.write("设置成功", true);
        }

        /// <summary>
        /// 删除同步收款单例外的收款方式
        /// </summary>
        public void DeleteExcludePayBill()
        {
            string type = WebHelper.GetRequestParam("pid");
            if (string.IsNullOrEmpty(type))
            {
                writeError(1, "请提供参数信息");
                return;
            }
            int shopId = LoginUser.getLoginShopId;
            var db = MyDBHelper.DataBaseHelper.GetDB(shopId.ToString());
            var dal = new RaldalinDal();
            RaldalinExtConfig typeConfig = dal.GetRaldalinExtConfig(db, shopId, EnumIdentification.ExcludeSyncPayBillPayMannerName.ToString());
            List<string> types = new List<string>();
            if (typeConfig != null && !string.IsNullOrEmpty(typeConfig.KeyValue))
            {
                types = typeConfig.KeyValue.Split(',').ToList();
            }
            string[] typenames = type.Split(',');

            // Removes each listed name that is present; names not found are ignored. Stored
            // "A,B,C" with pid "B,X" leaves "A,C". Since the comparison is exact, " B" would not
            // remove "B".
            foreach (var name in typenames)
            {
                if (types.Contains(name))
                {
                    types.Remove(name);
                }
            }
            RaldalinExtConfig entity = new RaldalinExtConfig();
            entity.ShopId = shopId;
            entity.KeyValue = types.ToJoinString(',');
            entity.KeyWord = EnumIdentification.ExcludeSyncPayBillPayMannerName.ToString();
            entity.KeyDesc = "同步收款单例外的收款方式";

            // The row is saved even when nothing was removed.
            dal.SaveExtConfig(db, entity);

            this.write("设置成功", true);
        }




        /// <summary>
        /// 同步收款单例外的收款方式列表
        /// </summary>
        public void GetExcludePayPageList()
        {
            // The exclude list is read from the ExtInfo of GetRaldalinConfig, not re-read from the
            // database as in the add and delete methods.
            string type = GetRaldalinConfig().ExtInfo.Find(x => x.KeyWord == EnumIdentification.ExcludeSyncPayBillPayMannerName.ToString())?.KeyValue;
            var result = new RaldalinServiceAPI(LoginUser.getInfo.appsercet, LoginUser.AccessToken, LoginUser.getLoginShopId).GetPayManner();
            List<OrderGetPayMannerResult> selTypes = new List<OrderGetPayMannerResult>();
            if (result != null && result.Count > 0 && !string.IsNullOrEmpty(type))
            {
                // Output follows the stored name order, and stored names with no matching pay
                // manner are dropped.
                var types= type.Split(',');
                foreach(var item in types)
                {
                    var xx= result.Find(p => p.payMannerName == item);
                    if (xx != null)
                    {
                        selTypes.Add(xx);
                    }
                }
            }
            this.write(selTypes, true);
        }

        //下载收款单
        public void TimeDownLoad()
        {
            string startTime = WebHelper.GetRequestParam("startTime");
            string endTime = WebHelper.GetRequestParam("endTime");

            // DateTime.Parse throws on text it cannot parse, so a bad range fails the request
            // before any quota is counted.
            DateTime dtmStartTime = DateTime.Parse(startTime.Trim());
            DateTime dtmEndTime = DateTime.Parse(endTime.Trim());
            int pageIndex = WebHelper.GetRequestParam("pageIndex").ToInt32IfNull(1);

            RaldalinConfig raldalinCfg = GetRaldalinConfig();

            //写入日志信息
            string log_info = "当前应用名称信息：【" + LoginUser.GetLoginShop.EcshopName + "】<br/>";
            log_info += "开始下载收款单时间范围：" + dtmStartTime.ToString("yyyy-MM-dd HH:mm:ss") + "至" + dtmEndTime.ToString("yyyy-MM-dd HH:mm:ss") + "<br/>";


           

            // The quota is checked only on page 1, so paging through one range counts once.
            // GetToMonthCanSyncCount increments the stored counter even when the limit is then
            // hit. With a limit of 10 and 9 used, the call is allowed, reports 1 left and stores
            // 10. The next call sees 10 and is rejected, but still stores 11.
            if (pageIndex == 1)
            {
                int count = this.GetToMonthCanSyncCount(raldalinCfg.shopID);
                if (count >= this.MonthMaxSyncTotal)
                {
                    this.writeError(-1, "根据时间范围强制下载收款单使用次数已使用完");
                    return;
                }
                log_info += string.Format("根据时间范围强制下载收款单本月还剩：{0}次", MonthMaxSyncTotal - count);
            }

            // Null means the service returned a non-success code. Pages that succeed have already
            // been stored by getABillList.
            var res = getABillList(dtmStartTime, dtmEndTime, raldalinCfg, pageIndex);
            if (res == null)
            {
                this.writeError(-1, "收款单下载失败");
                return;
            }
            // The log text goes back to the client with the page. Each row is reduced to pay
            // number, pay status and creation time.
            var result = new
            {
                current = pageIndex,
                pageCount = res.result.pageCount,
                total = res.result.total,
                rows = res.result.pays.Select(q => new
                {
                    q.payNo,
                    q.payStatus,
                    q.createTime
                }),
                log = log_info
            };

            this.write(result, true);

        }

        /// <summary>
        /// 获取收款单
        /// </summary>
        /// <param name="BeginTime"></param>
        /// <param name="EndTime"></param>
        /// <param name="raldalinConfig"></param>
        /// <returns></returns>
        private CoreAPIResult<PayListResult> getABillList(DateTime BeginTime, DateTime EndTime, RaldalinConfig raldalinConfig, int pageIndex)
        {
            // The query uses fixed values for timeType, pageSize and paystatus, so each call
            // fetches at most 10 receipts of page pageIndex.
            Dictionary<string, string> paras = new Dictionary<string, string>();
            paras["startTime"] = BeginTime.ToString("yyyy-MM-dd HH:mm:ss");
            paras["endTime"] = EndTime.ToString("yyyy-MM-dd HH:mm:ss");
            paras["timeType"] = "0";
            paras["pageSize"] = "10";
            paras["paystatus"] = "1";            
            paras["page"] = pageIndex.ToString();

            var result = new RaldalinServiceAPI(raldalinConfig.appSecret, raldalinConfig.AccessToken, raldalinConfig.shopID).GetPayList(paras);

            // On a non-success code nothing is stored and the caller gets null.
            if (result.code != (int)EnumSdkRequestResult.Success)
            {
                return null;
            }

            // The page's receipts are saved before the result is returned; a save failure
            // propagates out of this method.
            addABill(result.result.pays, raldalinConfig);

            return result;
        }

        /// <summary>
        /// 获取至本月可操作的数据量  ===结果是可授权操作的数据量,+1 才是这次操作后,本月已产生的数量
        /// </summary>
        /// <returns></returns>
        public int GetToMonthCanSyncCount(int shopId) {

            // The counter row keeps the month as "yyyy-MM" in KeyDesc and the count in KeyValue.
            // If the month differs from now, or no row exists, count starts at 0.
            int count = 0;
            var db = MyDBHelper.DataBaseHelper.GetDB(shopId.ToString());
            var propertyName = EnumIdentification.SyncABillTimesNumByTimeRangeMonthLimit.ToString();
            var dal = new RaldalinDal();
            var entity = dal.GetRaldalinExtConfig(db, shopId, propertyName);

            if (entity != null)
            {
                if (entity.KeyDesc == DateTime.Now.ToString("yyyy-MM"))
                {
                    count = entity.KeyValue.ToInt32IfNull(0);
                }
            }

            // Every call saves count + 1 for the current month, so calling this both checks and
            // uses up one download. A new month's first call returns 0 and stores 1.
            entity = new RaldalinExtConfig
            {
                ShopId= shopId,
                KeyWord= propertyName,
                KeyValue= (count + 1).ToString(),
                KeyDesc= DateTime.Now.ToString("yyyy-MM")
            };
            dal.SaveExtConfig(db, entity);
            return count;
        }

        public void addABill(List<PayListItemResult> list,RaldalinConfig cfg)
        {
            // Any error from insertIntoDb is passed on, so the caller does not report success for
            // a page whose receipts were not saved.
            try
            {
                if (syncAbill == null)
                {
                    syncAbill = new SyncABill(cfg);
                }

                // The page's items are handed to SyncABill.insertIntoDb together with the config.
                syncAbill.insertIntoDb(list, cfg, -1);

            }
            catch (Exception)
            {
                throw;
            }
        }


        /// <summary>
        /// 业务、支付方式与支付方式关联列表
        /// </summary>
        public void stypeAtypeRelation()
        {

            // Lists branch-type to account relations through the shop's atype implementation,
            // first page of 200 rows, using an unmodified clone of the config.
            var db = MyDBHelper.DataBaseHelper.GetDB(LoginUser.getLoginShopId.ToString());
            var atype = SyncFactory.GetAtype(LoginUser.getLoginShopId.ToString());

            RaldalinConfig cfg = (RaldalinConfig)GetRaldalinConfig().Clone();

            var list = atype.GetStypeAtypeList(db, cfg, 1, 200);

            this.write(list, true);

        }

        /// <summary>
        /// 设置业务、支付方式与支付方式关联关系
        /// </summary>
        public void setStypeAtypeRelations()
        {
            int shopId = LoginUser.getLoginShopId;
            var db = MyDBHelper.DataBaseHelper.GetDB(shopId.ToString());
            StypeAtypeModel model = new StypeAtypeModel();
            model.shopId = shopId;
            model.sTypeId = WebHelper.GetRequestParam("sTypeId");
            model.sRec = WebHelper.GetRequestParam("sRec");
            model.sFullname = WebHelper.GetRequestParam("sFullname");
            model.sUsercode = WebHelper.GetRequestParam("sUsercode");
            model.aFullname = WebHelper.GetRequestParam("aFullname");
            model.aRec = WebHelper.GetRequestParam("aRec");
            model.aTypeId = WebHelper.GetRequestParam("aTypeId");
            model.aUsercode = WebHelper.GetRequestParam("aUsercode");
            var RaldalinDal = new RaldalinDal();
            // All relations for a shop live in one extension-config row as a JSON list. A new row
            // is built in memory when none exists yet.
            var config = RaldalinDal.GetRaldalinExtConfig(db, shopId, EnumIdentification.StypeAtypeRelation.ToString());
            if (config == null)
            {
               config= new RaldalinExtConfig {
                    KeyWord =EnumIdentification.StypeAtypeRelation.ToString(),
                    KeyDesc= "分支机构默认收款账户列表",
                    ShopId= shopId,
                  };
            }
            List<StypeAtypeModel> relationList = config.KeyValue?.ParseFormJson<List<StypeAtypeModel>>() ?? new List<StypeAtypeModel>() ;

            // Upsert by sTypeId: the first entry with the same id is removed and the new model is
            // appended at the end. Saving id "S1" when list [S1,S2] exists gives [S2,S1].
            var stype = relationList.FirstOrDefault(s => s.sTypeId == model.sTypeId);
            if (stype != null)
            {
                relationList.Remove(stype);
            }

            relationList.Add(model);
            config.KeyValue = relationList.GetJsonByObj();

            bool ret =  RaldalinDal.SaveExtConfig(db, config);
            this.write(ret, true);


        }

        /// <summary>
        /// 删除业务、支付方式与支付方式关联关系
        /// </summary>
        public void deleteStypeAtypeRelations()
        {
            int shopId = LoginUser.getLoginShopId;
            var db = MyDBHelper.DataBaseHelper.GetDB(shopId.ToString());
            string sTypeId = WebHelper.GetRequestParam("sTypeId");
            
            var RaldalinDal = new RaldalinDal();
            var config = RaldalinDal.GetRaldalinExtConfig(db, shopId, EnumIdentification.StypeAtypeRelation.ToString());
            // When the row is missing, empty or does not parse, the method returns without writing
            // any response.
            if (config == null || config.KeyValue.IsNullOrWhiteSpace())
            {
                return;
            }
            List<StypeAtypeModel> relationList = config.KeyValue?.ParseFormJson<List<StypeAtypeModel>>();
            if (relationList == null)
            {
                return;
            }
            // Only the first entry with the id is removed, and the row is saved even if no entry
            // matched.
            var stype = relationList.FirstOrDefault(s => s.sTypeId == sTypeId);
            if (stype != null)
            {
                relationList.Remove(stype);
            }
            
            config.KeyValue = relationList.GetJsonByObj();

            bool ret = RaldalinDal.SaveExtConfig(db, config);
            this.write(ret, true);


        }

    }
}
