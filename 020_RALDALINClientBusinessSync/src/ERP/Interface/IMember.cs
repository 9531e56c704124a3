/*
 * Base class for member operations run against an ERP database, where most virtual methods throw
 * NotImplementedException until a subclass overrides them. Only the logging helpers, the batch
 * points lookup and the bill number formatter have working bodies here. GetIntegralByCardNos calls
 * GetIntegralByCardCode once per card, so it returns real points only when that method is
 * overridden. Otherwise each entry reports failure with the exception message. Several list
 * queries are marked Obsolete, so their callers compile with warnings.
 */
using System;
using System.Collections.Generic;

using System.Data;
using RALDALIN.Client.Infrastructure;
using RALDALIN.Client.Infrastructure.DataBase;

using RALDALIN.Client.Model;
using RALDALIN.Client.Model.Member;
using RALDALIN.Client.Model.LANMENEX;
using RALDALIN.Client.Model.QueryParam;

using RALDALIN.Client.Model.APIParam;
using RALDALIN.Client.Model.APIResult;

using RALDALIN.Client.Business.Sync.ERP;
using RALDALIN.Client.Business.Sync.CustomEx;

namespace RALDALIN.Client.Business.Sync.ERP.Interface
{
    /// <summary>
    /// Subclasses supply the ERP-specific queries. A caller holding an IMember reference gets the
    /// throwing base body for any method its subclass leaves unoverridden.
    /// </summary>
    public abstract class IMember
    {
        /// <summary>
        /// 写入日志
        /// </summary>
        /// <param name="title">标题</param>
        /// <param name="msg">消息</param>
        protected void writeLog(string title, string msg)
        {
            ILog log = LogHelper.GetLogger();
            log.Caption = title;
            log.Content.AppendNewLine(msg);
            log.WriteLog(LogType.Error);
        }

        /// <summary>
        /// 写入日志
        /// </summary>
        /// <param name="title">标题</param>
        /// <param name="ex">异常类</param>
        protected void writeLog(string title, Exception ex)
        {
            ILog log = LogHelper.GetLogger();
            log.Caption = title;
            log.Content.AppendNewLine(ex.Message);
            log.WriteTraceLog(ex);
        }

        /// <summary>
        /// 查询会员积分
        /// </summary>
        /// <param name="cardCode">会员卡号</param>
        /// <returns>会员积分</returns>
        public virtual Decimal GetIntegralByCardCode(
          IDataBase db
            , String cardCode)
        {
            throw new NotImplementedException();
        }

        /// <summary>
        /// 变动积分
        /// </summary>
        /// <param name="shopId">店铺ID</param>
        /// <param name="model">会员积分默认传单据金额，</param>
        /// <returns>会员积分 true or false</returns>
        public virtual Boolean ChangeIntegral(
          IDataBase db
            , Int32 shopId, RaldalinConfig raldalinConfig, ParamChangeIntegral model)
        {
            throw new NotImplementedException();
        }

        /// <summary>
        /// 根据会员卡号，到本地查询该会员的信息
        /// </summary>
        /// <param name="cardNo">用于查询的会员卡号</param>
        /// <returns>查询后的会员资料</returns>
        public virtual DataRow GetErpVipCardIdByNo(IDataBase db, String cardNo)
        {
            throw new NotImplementedException();
        }

        /// <summary>
        /// 获取积分明细
        /// </summary>
        /// <param name="query">查询条件</param>
        /// <returns>积分明细</returns>
        public virtual ApiPageResult<IntegralDetailResult> GetIntegralDetailByCardNos(
            IDataBase db, ParamMemberPageQuery query)
        {
            throw new NotImplementedException();
        }
        
        /// <summary>
        /// 获取会员积分列表
        /// </summary>
        /// <param name="cardCodeList">会员卡号</param>
        /// <returns>返回卡号,积分，以及积分更新状态</returns>
        public virtual List<Dictionary<string, String>> GetIntegralByCardNos(
            IDataBase db, List<String> cardCodeList)
        {
            List<Dictionary<string, string>> ls = new List<Dictionary<string, string>>();

            foreach (var cardCode in cardCodeList)
            {
                Dictionary<string, string> item = new Dictionary<string, string>();

                // These defaults stand if the lookup throws, so a failed card reports integral
                // 0.0000 and status 0.
                decimal integral = 0;
                int success = 0; String msg = "";

                try
                {
                    // success is set only after the lookup returns, so a throw leaves it at 0.
                    integral = this.GetIntegralByCardCode(db, cardCode);
                    success = 1;
                }
                catch (CustomMemberException cEx)
                {
                    success = 0;
                    msg = cEx.Message;
                }
                catch (Exception ex)
                {
                    success = 0;
                    msg = ex.Message;
                }
                item["cardNO"] = cardCode;
                // F4 fixes four decimal places, so 12.5 becomes "12.5000" and the default 0
                // becomes "0.0000".
                item["integral"] = integral.ToString("F4");
                // The status is the string "1" after a successful lookup and "0" otherwise.
                item["status"] = success.ToString();
                // The msg key is added only when the caught exception had a non-empty message, so
                // callers must not assume it exists on every failed entry.
                if (!String.IsNullOrEmpty(msg))
                {
                    item["msg"] = msg;
                }

                ls.Add(item);
            }
            return ls;
        }

        /// <summary>
        /// 查询会员余额
        /// </summary>
        /// <param name="cardCode">会员卡号</param>
        /// <returns>会员余额</returns>
        public virtual Decimal GetBalanceByCardCode(
          IDataBase db, String cardCode)
        {
            throw new NotImplementedException();
        }

        /// <summary>
        /// 会员新增
        /// </summary>
        /// <param name="shopId">店铺编号</param>
        /// <param name="raldalinConfig">系统店铺信息</param>
        /// <param name="data">新增会员对象</param>
        public virtual int AddCard(
          IDataBase db, int shopId, RaldalinConfig raldalinConfig, ParamMemberAddCard data)
        {
            throw new NotImplementedException();
        }

        /// <summary>
        /// 会员预存 
        /// </summary>
        /// <param name="data">预存信息</param>
        /// <returns>添加状态</returns>
        public virtual Boolean AddBalance(
          IDataBase db, int shopId,RaldalinConfig raldalinConfig
          , PayListItemResult data)
        {
            throw new NotImplementedException();
        }

        /// <summary>
        /// 获取会员存取钱明细
        /// </summary>
        /// <param name="query">查询条件</param>
        /// <returns>会员存取钱明细</returns>
        public virtual ApiPageResult<BalanceDetailResult> GetBalanceDetailByCardNos(
          IDataBase db
          , ParamMemberPageQuery query
          )
        {
            throw new NotImplementedException();
        }

        /// <summary>
        /// 获取已经上传的会员列表
        /// </summary>
        /// <param name="query"></param>
        /// <returns></returns>
        [Obsolete("后续版本会删除此方法")]
        public virtual PageResult<System.Collections.Generic.List<MemberRelation>> GetUploadedList(
            IDataBase db
            , MemberListPageQuery query)
        {
            throw new NotImplementedException();
        }

        [Obsolete("后续版本会删除此方法")]
        public virtual PageResult<System.Collections.Generic.List<MemberRelation>> GetNotUploadList(
          IDataBase db
        , MemberListPageQuery query)
        {
            throw new NotImplementedException();
        }

        /// <summary>
        /// 查询会员卡片
        /// </summary>
        /// <returns>返回匹配会员卡片列表</returns>
        [Obsolete("后续版本会删除此方法")]
        public virtual PageResult<System.Collections.Generic.List<RaldalinVipCardRelation>> GetNotSyncList(
          IDataBase db
          , BasePageRequest query)
        {
            throw new NotImplementedException();
        }

        /// <summary>
        /// 获取匹配会员（用于同步）
        /// </summary>
        /// <param name="shopId">当前店铺的ID</param>
        /// <param name="query">需要匹配的会员条件</param>
        /// <returns>将返回的匹配的会员对象QctVipCardRelation</returns>
        [Obsolete("后续版本会删除此方法")]
        public virtual RaldalinVipCardRelation GetNotSyncRelation(
          IDataBase db
            , int shopId
            , MemberQuery query)
        {
           throw new NotImplementedException();
        }

        /// <summary>
        /// The three customer relation lists share QueryPageParam and the PageResult wrapper, and
        /// each base body throws.
        /// </summary>
        public virtual PageResult<List<RaldalinCustomerRelations>> GetRaldalinCustomerRelationList(
          IDataBase db
            , QueryPageParam query)
        {
            throw new NotImplementedException();
        }

        public virtual PageResult<List<RaldalinCustomerRelations>> GetCustomerSyncedList(
          IDataBase db
            , QueryPageParam query)
        {
            throw new NotImplementedException();
        }

        public virtual PageResult<List<RaldalinCustomerRelations>> GetCustomerNotSyncList(
          IDataBase db
            , QueryPageParam query)
        {
            throw new NotImplementedException();
        }

        public virtual PageResult<List<BtypeInfo>> GetMemberTypeList(IDataBase db, QueryPageParam query)
        {
            throw new NotImplementedException();
        }

        public virtual BtypeInfo GetErpBtypeByEcShopUserId(IDataBase db, int shopId, String userId)
        {
            throw new NotImplementedException();
        }

        /// <summary>
        /// 取ERP中已对应ECShopUserId的对应结果集
        /// </summary>
        /// <param name="db"></param>
        /// <param name="shopId"></param>
        /// <param name="userIds"></param>
        /// <returns></returns>
        public virtual List<BtypeRelations> GetErpBtypeByEcShopUserIds(IDataBase db, int shopId, String userIds)
        {
            throw new NotImplementedException();
        }

        public virtual BtypeInfo GetErpBtypeByEcshopMobile(IDataBase db, int shopID, String mobile)
        {
            throw new NotImplementedException();
        }

        public virtual BtypeInfo GetVIPCardTypeByTypeID(IDataBase db, String btypeid)
        {
            throw new NotImplementedException();
        }

        public virtual BtypeInfo GetErpBtypeByName(IDataBase db, int shopID, String name)
        {
            throw new NotImplementedException();
        }

        public virtual BtypeInfo GetErpBtypeByUserCode(IDataBase db, int shopID, String userCode)
        {
            throw new NotImplementedException();
        }

        public virtual List<BtypeInfo> GetErpBtypeByUserCodes(IDataBase db, int shopID, String userCodes)
        {
            throw new NotImplementedException();
        }

        public virtual StoreModel AddMember(
            IDataBase db, RaldalinConfig config, OrderIndexResult order, StoreModel rtnStore)
        {
            throw new NotImplementedException();
        }

        /// <summary>
        /// 获取映射结果列表
        /// </summary>
        /// <param name="query"></param>
        /// <returns></returns>
        public virtual PageResult<List<RaldalinCustomerSalesManRelationUploadLog>> GetErpCustomerSalesManRelations(IDataBase db, QueryPageParam query)
        {
            throw new NotImplementedException();
        }

        public virtual QueryListResult<RaldalinCustomerRelations> GetErpBtypePriceCfgInfo(
            IDataBase db, QueryPageParam query)
        {
            throw new NotImplementedException();
        }

        /// <summary>
        /// Builds a bill number from the shop and serial without touching any database: shopId 3
        /// and serialNumber A01 give EC3_A01. A null serialNumber formats as an empty string,
        /// giving EC3_.
        /// </summary>
        public virtual String GetBillNoBySerialNumber(int shopId, String serialNumber)
        {
            return string.Format("EC{0}_{1}", shopId, serialNumber);
        }
    }
}
