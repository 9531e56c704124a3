/*
 * Base class for pulling ERP orders per shop. It holds defaults that each ERP version may
 * override, such as flags, the page cap and category sharing, plus shared steps that build
 * encrypted request payloads and run per-shop stored procedures. Procedure names are prefixed with
 * the database space name that FactoryQCTDB resolves from the shop id, and the ERP database name
 * is passed only when that space reports a created database. The deletion list that
 * GetDeleteOrderInfo returns is the input type of both the push-parameter builder and the delete
 * method. CheckBillChange logs its failures through writelog instead of throwing.
 */
using RALDALIN.Client.Business.Sync.RALDALIN;
using RALDALIN.Client.Infrastructure;
using RALDALIN.Client.Infrastructure.DataBase;
using RALDALIN.Client.Infrastructure.Extends;
using RALDALIN.Client.Infrastructure.Extension;
using RALDALIN.Client.Model;
using RALDALIN.Client.Model.APIResult;
using RALDALIN.Client.Model.Enum;
using RALDALIN.Client.Model.ErpProductShare;
using RALDALIN.Client.Model.QueryParam;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;

namespace RALDALIN.Client.Business.Sync.ERP.Interface
{
    public abstract class IExtractOrder
    {
        #region 订单拉取可以修改的做抽象属性

        /// <summary>
        /// 拉取完订单后是否执行db.exec('')定时任务
        /// 默认不执行
        /// 可根据版本具体需要修改
        /// </summary>
        public virtual bool isDescExecDeleteTask
        {
            get { return false; }
        }

        /// <summary>
        /// 是否记录分享日志
        /// 默认是
        /// </summary>
        public virtual bool isRecordBillShareLog => true;

        #endregion

        /// <summary>
        /// 是否包含该品类
        /// </summary>
        public virtual bool IsSupportByPtypeCategory()
        {
            return false;
        }
        /// <summary>
        /// 是否支持根据品牌分享
        /// </summary>
        public virtual bool IsSupportByPtypeBrand()
        {
            return false;
        }

        /// <summary>
        /// “通过品类命中分享”规则的判断
        /// </summary>
        public virtual EnumProductShareStatus ValidateCategory(ShareFilterParams filterParams)
        {
            // Rules that do not filter by category are refused at once, and shareRemark is left
            // untouched.
            if (!filterParams.rule.IsCheckFilterByProductCategory) return EnumProductShareStatus.Refuse;

            // With no SKU rules nothing can match, so the remark is cleared before refusing.
            if ((filterParams.rule.SKUShareRuleList == null || !filterParams.rule.SKUShareRuleList.Any()))
            {
                filterParams.shareRemark = "";
                return EnumProductShareStatus.Refuse;
            }
            //品类分享
            if (filterParams.rule.SKUShareRuleList.Any(x => x.IsIncludeReverse == 2 && x.ProductId.Trim() == filterParams.erpProductCategoryId.Trim()))
            {
                filterParams.shareRemark = "通过品类命中分享";
                return EnumProductShareStatus.Success;
            }
            return EnumProductShareStatus.Refuse;
        }

        /// <summary>
        /// 获取最大索引
        /// </summary>
        /// <returns></returns>
        public virtual int GetMaxPageIndex()
        {
            // The default is a cap of 40 pages per pull; versions can override it.
            return 40;
        }
        /// <summary>
        /// 获取销售入库单列表
        /// </summary>
        /// <param name="db"></param>
        /// <param name="pageParam"></param>
        /// <returns></returns>
        public virtual PageResult<List<RaldalinExtractOrder>> GetSalesWarehousingReceiptList(IDataBase db, ExtractQueryPageParam pageParam)
        {
            // Versions that do not override this throw, so callers must use it only for ERPs that
            // support it.
            throw new NotImplementedException("该Erp不支持该功能");
        }

        /// <summary>
        /// 子类可拼接其他的参数
        /// </summary>
        /// <param name="cfg"></param>
        /// <param name="order"></param>
        /// <returns></returns>
        public virtual Dictionary<string, string> GetAddOrderParam(RaldalinConfig cfg, RaldalinExtractOrder order)
        {
            // A null result here means there is nothing to send, and callers must handle it;
            // GetPushDelOrderParam instead returns an empty dictionary.
            if (order == null || string.IsNullOrEmpty(order.ErpOrderNo))
            {
                return null;
            }

            // OriginalInfo is AES-encrypted with the config's appSecret and appKey, and IsEncrypt
            // "1" marks the payload as encrypted.
            return new Dictionary<string, string> {
                {"IsEncrypt", "1" },
                {"ExtractOrder",  EncryptHelper.EncryptAES(order.OriginalInfo , cfg.appSecret ,cfg.appKey) } };
        }

        /// <summary>
        /// 删除掉了，需要推送的
        /// </summary>
        /// <param name="cfg"></param>
        /// <returns></returns>
        public virtual Dictionary<string, string> GetPushDelOrderParam(RaldalinConfig cfg, List<RaldalinExtractDeleteOrderInfo> deleInfos)
        {
            // An empty list yields an empty dictionary instead of an encrypted empty JSON array.
            if (!deleInfos.Any())
            {
                return new Dictionary<string, string>();
            }
            return new Dictionary<string, string>
            {
                { "IsEncrypt", "1" },
                { "orders", EncryptHelper.EncryptAES(deleInfos.GetJsonByObj(),cfg.appSecret, cfg.appKey)}
            };
        }

        /// <summary>
        /// 获取要执行删除的订单信息
        /// </summary>
        /// <param name="db"></param>
        /// <param name="pageParam"></param>
        /// <returns></returns>
        public virtual List<RaldalinExtractDeleteOrderInfo> GetDeleteOrderInfo(IDataBase db, QueryPageParam pageParam)
        {
            // A missing key leaves beginTime or endTime null, and that null is passed on as the
            // parameter value.
            string beginTime; pageParam.dicWhere.TryGetValue("beginTime", out beginTime);
            string endTime; pageParam.dicWhere.TryGetValue("endTime", out endTime);
            // 执行存储过程
            db.AddInParam("shopId", pageParam.shopId); db.AddInParam("beginTime", beginTime); db.AddInParam("endTime", endTime);
            // Parameters must be on db before the procedure runs, and the procedure name is built
            // from the shop's database space prefix.
            var dbspaceNameList = FactoryQCTDB.GetDBSpaceName(pageParam.shopId.ToString());
            var raldalinDbSpaceName = dbspaceNameList.QCTDBFullName;
            // The ERP database name is added only when the space reports a created database, so
            // the procedure receives a different parameter set per shop.
            if (dbspaceNameList.IsCreateRALDALINDataBase)
            {
                db.AddInParam("dbName", dbspaceNameList.ERPDBName);
            }

            return db.GetDataTableByProc(raldalinDbSpaceName + "RALDALIN_Extract_GetDeleteErpOrders").ToList<RaldalinExtractDeleteOrderInfo>(false);
        }

        /// <summary>
        /// 执行完删除动作
        /// </summary>
        /// <param name="db"></param>
        /// <param name="shopId"></param>
        /// <param name="deleInfos"></param>
        /// <returns></returns>
        public virtual bool DeleteRaldalinExtractOrderInfo(IDataBase db, int shopId, List<RaldalinExtractDeleteOrderInfo> deleInfos)
        {
            return new RaldalinExtractOrderDal().DeleteRaldalinExtractOrderInfo(db, shopId, deleInfos);
        }

        /// <summary>
        /// 是否支持雪花检测订单变化
        /// 目标是可以主动查到单据被开单员删除或者修改状态
        /// </summary>
        public virtual bool isSupportCheckBillChange => false;

        /// <summary>
        /// 执行这个方法，进行订单未知变化检查
        /// </summary>
        /// <param name="db"></param>
        /// <param name="shopId"></param>
        public virtual void CheckBillChange(IDataBase db, int shopId)
        {
            // Two guards run before any database work: first the version flag, then the per-shop
            // IsDisableCheckBillChange setting, so one shop can turn the check off through its
            // settings.
            if (!isSupportCheckBillChange)
                return;
            if (WebConfigHelper.GetShopAppSettings(shopId.ToString(), "IsDisableCheckBillChange").ToBoolean())
                return;
            try
            {
                var dbspaceNameList = FactoryQCTDB.GetDBSpaceName(shopId.ToString());
                var raldalinDbSpaceName = dbspaceNameList.QCTDBFullName;
                // shopId and dbName are added only in this branch; otherwise the procedure runs
                // with no parameters.
                if (dbspaceNameList.IsCreateRALDALINDataBase)
                {
                    db.AddInParam("shopId", shopId);
                    db.AddInParam("dbName", dbspaceNameList.ERPDBName);
                }

                db.ExecProc(raldalinDbSpaceName + "RALDALIN_Extract_CheckBillChange");
            }
            catch (Exception ex)
            {
                // An error is logged as two entries, a fixed caption line followed by the
                // exception message, and is not rethrown, so the pull carries on.
                writelog("检测订单变化错误");
                writelog(ex.Message);
            }
        }

        public void writelog(string msg)
        {
            // Each call gets its own logger, sets the ExtractOrder caption and writes the message
            // as an ExceptionMessage entry.
            var log = LogHelper.GetLogger();
            log.Caption = "ExtractOrder";
            log.Content.AppendNewLine(msg);
            log.WriteLog(LogType.ExceptionMessage);
        }
    }
}
