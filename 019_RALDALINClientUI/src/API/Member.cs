/*
 * Exposes member-card operations as request handlers: adjusting and reading points, reading
 * balances singly or in batches, paged point and balance history, card registration and top-ups.
 * Each handler reads the JSON string in the "data" request parameter, checks it, and rejects bad
 * input with an ApiException before touching storage. It then opens the current shop's database
 * with DataBaseHelper.GetDB and gets that shop's member service from SyncFactory.GetMember.
 * Handlers that write data also load the shop's configuration through
 * RaldalinDal.GetRaldalinConfig and pass it to the service together with the shop ID.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using RALDALIN.Client.Business.Sync.MyDBHelper;
using RALDALIN.Client.Infrastructure;
using RALDALIN.Client.Infrastructure.DataBase;
using RALDALIN.Client.Model;
using RALDALIN.Client.Model.APIParam;
using RALDALIN.Client.Infrastructure.Extension;
using RALDALIN.Client.Business.Sync.ERP.Version;
using RALDALIN.Client.Business.Sync.ERP.Interface;
using RALDALIN.Client.Business.Sync.RALDALIN;
using RALDALIN.Client.Model.APIResult;

namespace RALDALIN.Client.UI.API
{
    /// <summary>
    /// Every handler works on the current shop, using shop.ID both to pick the database and to pick
    /// the member service, so the two always refer to the same shop.
    /// </summary>
    public class Member : APIBase
    {
        /// <summary>
        ///  会员积分调整
        /// </summary>
        /// <returns></returns>
        public object ChangeIntegral()
        {
            var strData = WebHelper.GetRequestParam("data");
            // An empty or missing "data" parameter fails here with code 3000001, before any JSON
            // parsing.
            if (string.IsNullOrEmpty(strData)) { throw new ApiException(3000001, "请传入data参数信息"); }
            var cardintegral = strData.ParseFormJson<ParamChangeIntegral>();
            if (cardintegral == null) { throw new ApiException(3000001, "参数不合法"); }
            if (string.IsNullOrWhiteSpace(cardintegral.cardNo)) { throw new ApiException(3000001, "请传入会员卡号信息"); }
            // Only zero is rejected; the sign of integral is not checked here, so the member
            // service receives both positive and negative adjustments.
            if (cardintegral.integral == 0) { throw new ApiException(3000001, "积分调整数量不能为0"); }
            var db = DataBaseHelper.GetDB(shop.ID.ToString());
            var member = SyncFactory.GetMember(shop.ID.ToString());
            var qdal = new RaldalinDal();
            // The configuration is read before the service call because ChangeIntegral needs it
            // alongside the database and shop ID.
            var c = qdal.GetRaldalinConfig(db, shop.ID.ToString());
            try
            {
                member.ChangeIntegral(db, shop.ID, c, cardintegral);
            }
            catch (Exception ex)
            {
                // Any failure in the service is rethrown as an ApiException carrying only the
                // original message, so the caller sees the service's own error text.
                throw new ApiException(ex.Message);
            }
            return "会员积分调整成功";
        }



        /// <summary>
        /// 积分查询
        /// </summary>
        /// <returns></returns>
        public object GetIntegral()
        {
            var dataStr = WebHelper.GetRequestParam("data");
            if (string.IsNullOrEmpty(dataStr))
            {
                throw new ApiException(3000001, "请传入data参数信息");
            }
            //验证数据
            var datadic = dataStr.getJsonDicStr();
            // Appending "" turns whatever value the JSON held into a string, so a number or a
            // whitespace-only string is handled by the same emptiness check.
            if (!datadic.TryGetValue("cardNo", out var temp) || temp == null || string.IsNullOrWhiteSpace(temp + ""))
            {
                throw new ApiException(3000001, "请传入会员卡号信息");
            }
            // Trimming means " 001 " and "001" look up the same card.
            string cardNo = temp.ToString().Trim();
            var db = DataBaseHelper.GetDB(shop.ID.ToString());
            var member = SyncFactory.GetMember(shop.ID.ToString());
            decimal res = member.GetIntegralByCardCode(db, cardNo);
            // F4 always yields four decimal places, for example 12.5 becomes "12.5000", so clients
            // get a fixed-format string rather than a raw decimal.
            return new { cardNo, integral = res.ToString("F4") };
        }

        /// <summary>
        /// 余额查询
        /// </summary>
        /// <returns></returns>
        public object GetBalance()
        {
            var dataStr = WebHelper.GetRequestParam("data");
            if (string.IsNullOrEmpty(dataStr))
            {
                throw new ApiException(3000001, "请传入data参数信息");
            }
            //验证数据
            var datadic = dataStr.getJsonDicStr();
            if (!datadic.TryGetValue("cardNo", out var temp) || temp == null || string.IsNullOrWhiteSpace(temp + ""))
            {
                throw new ApiException(3000001, "请传入会员卡号信息");
            }
            string cardNo = temp.ToString().Trim();
            var db = DataBaseHelper.GetDB(shop.ID.ToString());
            var member = SyncFactory.GetMember(shop.ID.ToString());
            decimal res = member.GetBalanceByCardCode(db, cardNo);
            // Uses the same response shape as GetIntegral, with balance in place of integral and
            // F4 formatting.
            return new { cardNo , balance = res.ToString("F4") };
        }



        /// <summary>
        ///  积分查询(根据会员卡号集合)
        /// </summary>
        /// <returns></returns>
        public object GetIntegralByCardNos()
        {
            var dataStr = WebHelper.GetRequestParam("data");
            if (string.IsNullOrEmpty(dataStr))
            {
                throw new ApiException(3000001, "请传入data参数信息");
            }
            //验证数据
            var datadic = dataStr.getJsonDicStr();
            if (!datadic.TryGetValue("cardNos", out var temp) || temp == null ||
                string.IsNullOrWhiteSpace(temp + ""))
            {
                throw new ApiException(3000001, "请传入会员卡号信息");
            }
            //限制请求数量
            var cardslist = datadic["cardNos"].GetJsonByObj().ParseFormJson<List<string>>();
            // An empty array can get past the earlier text check, so this check is the one that
            // rejects [] for having no card numbers.
            if (cardslist == null || !cardslist.Any())
            {
                throw new ApiException("请传入会员卡卡号");
            }
            // Up to 20 card numbers are accepted; a request with 21 fails before the database is
            // opened.
            if (cardslist.Count > 20)
            {
                throw new ApiException("会员卡号信息最大可传入20个");
            }

            var db = DataBaseHelper.GetDB(shop.ID.ToString());
            var member = SyncFactory.GetMember(shop.ID.ToString());
            // The whole list goes to the member service in one call, and whatever it returns is
            // passed straight back to the caller.
            return member.GetIntegralByCardNos(db, cardslist);
        }

        /// <summary>
        /// 余额查询(根据会员卡号集合)
        /// </summary> 
        /// <returns></returns>
        public object GetBalanceByCardNos()
        {
            var dataStr = WebHelper.GetRequestParam("data");
            if (string.IsNullOrEmpty(dataStr))
            {
                throw new ApiException(3000001, "请传入data参数信息");
            }
            //验证数据
            var datadic = dataStr.getJsonDicStr();
            if (!datadic.TryGetValue("cardNos", out var temp) || temp == null ||
                string.IsNullOrWhiteSpace(temp + ""))
            {
                throw new ApiException(3000001, "请传入会员卡号信息");
            }
            //限制请求数量
            var cardslist = datadic["cardNos"].GetJsonByObj().ParseFormJson<List<string>>();
            // Validation is the same as in GetIntegralByCardNos: at least one card number and at
            // most 20.
            if (cardslist == null || !cardslist.Any())
            {
                throw new ApiException("请传入会员卡卡号");
            }
            if (cardslist.Count > 20)
            {
                throw new ApiException("会员卡号信息最大可传入20个");
            }

            var db = DataBaseHelper.GetDB(shop.ID.ToString());
            var member = SyncFactory.GetMember(shop.ID.ToString());
            var Res = new List<Dictionary<string, string>>();
            // Unlike the points batch, balances are fetched one card at a time. The output keeps
            // the input order, and a repeated card number gives a repeated entry.
            foreach (var cardNo in cardslist)
            {
                Dictionary<string, string> dic =new Dictionary<string, string>();
                decimal balance = member.GetBalanceByCardCode(db, cardNo);
                // The key is written as "cardNO", which differs from the "cardNo" field that the
                // single-card handlers return.
                dic["cardNO"] = cardNo;
                // F4 formatting matches GetBalance, so 100 becomes "100.0000".
                dic["balance"] = balance.ToString("F4");
                Res.Add(dic);
            }
            return Res;
        }


        /// <summary>
        ///  积分记录查询（根据会员卡号）
        /// </summary>
        /// <returns></returns>
        public object GetIntegralDetailByCardNos()
        {
            var dataStr = WebHelper.GetRequestParam("data");
            if (string.IsNullOrEmpty(dataStr))
            {
                throw new ApiException(3000001, "请传入data参数信息");
            }
            //验证数据
            var pQuery = dataStr.ParseFormJson<ParamMemberPageQuery>();
            if (pQuery == null) { throw new ApiException(3000001, "传入的参数信息不合法"); }
            if (string.IsNullOrWhiteSpace(pQuery.cardNo)) { throw new ApiException(3000001, "请传入会员卡号"); }
            // Only a pageIndex of exactly zero, which is also the value when the field is left
            // out, is replaced with 1.
            if (pQuery.pageIndex == 0)
            {
                pQuery.pageIndex = 1;
            }
            // A pageSize outside 1 to 50 falls back to 15, so 0 and 60 both become 15, while 50 is
            // kept.
            if (pQuery.pageSize < 1 || pQuery.pageSize > 50)
            {
                pQuery.pageSize = 15;
            }

            var db = DataBaseHelper.GetDB(shop.ID.ToString());
            var member = SyncFactory.GetMember(shop.ID.ToString());
            try
            {
                // Errors from the history query are rewrapped with their message only, as in
                // ChangeIntegral.
                return member.GetIntegralDetailByCardNos(db, pQuery);
            }
            catch (Exception ex)
            {
                throw new ApiException(ex.Message);
            }
        }

        /// <summary>
        /// 余额记录查询（根据会员卡号）
        /// </summary>
        /// <returns></returns>
        public object GetBalanceDetailByCardNos()
        {
            var dataStr = WebHelper.GetRequestParam("data");
            if (string.IsNullOrEmpty(dataStr))
            {
                throw new ApiException(3000001, "请传入data参数信息");
            }
            //验证数据
            var pQuery = dataStr.ParseFormJson<ParamMemberPageQuery>();
            if (pQuery == null) { throw new ApiException(3000001, "传入的参数信息不合法"); }
            if (string.IsNullOrWhiteSpace(pQuery.cardNo)) { throw new ApiException(3000001, "请传入会员卡号"); }
            // The paging defaults are the same as in GetIntegralDetailByCardNos: page 1 when
            // pageIndex is zero, and 15 rows when pageSize is outside 1 to 50.
            if (pQuery.pageIndex == 0)
            {
                pQuery.pageIndex = 1;
            }
            if (pQuery.pageSize < 1 || pQuery.pageSize > 50)
            {
                pQuery.pageSize = 15;
            }

            var db = DataBaseHelper.GetDB(shop.ID.ToString());
            var member = SyncFactory.GetMember(shop.ID.ToString());
            // This call has no try/catch, so exceptions from the balance-history query reach the
            // caller as they were thrown.
            return member.GetBalanceDetailByCardNos(db, pQuery);
        }


        /// <summary>
        /// 会员注册 新增会员卡
        /// </summary> 
        /// <returns></returns>
        public object AddCard()
        {
            var res = WebHelper.GetRequestParam("data");
            if (string.IsNullOrEmpty(res)) { throw new ApiException(3000001, "请传入data参数信息"); }

            var param = res.ParseFormJson<ParamMemberAddCard>(); 
            // A body that cannot be parsed into ParamMemberAddCard gets the same message as a
            // missing body.
            if (param == null) { throw new ApiException(3000001, "请传入data参数信息"); }
            if (string.IsNullOrWhiteSpace(param.cardNo) || string.IsNullOrWhiteSpace(param.cardUserName)) { throw new ApiException(3000001, "缺少会员卡信息"); }
            if (param.userId == 0) { throw new ApiException(3000001, "绑定用户id不能为空"); }
            // Either userNo or userName is enough; the request is rejected only when both are
            // blank.
            if (string.IsNullOrWhiteSpace(param.userNo) && string.IsNullOrWhiteSpace(param.userName)) { throw new ApiException(3000001, "绑定用户编号/名称至少传一个"); }
            
            var db = DataBaseHelper.GetDB(shop.ID.ToString());
            var member = SyncFactory.GetMember(shop.ID.ToString());
            var qdal = new RaldalinDal();
            var c = qdal.GetRaldalinConfig(db, shop.ID.ToString()); 
            try
            {
                member.AddCard(db, shop.ID, c, param);
            }
            catch (Exception ex)
            {
                throw new ApiException(ex.Message);
            }
            // The response echoes cardNo and cardLevel from the request rather than reading them
            // back from storage.
            return new { cardNo = param.cardNo, level = param.cardLevel };
        }

        /// <summary>
        /// 会员储值
        /// </summary>
        /// <returns></returns>
        public object AddBalance()
        {
            var strData = WebHelper.GetRequestParam("data");
            if (string.IsNullOrEmpty(strData)) { throw new ApiException(3000001, "请传入data参数信息"); }
            // The top-up body is parsed as PayListItemResult, and its cardNo and money are
            // returned on success.
            var balanceData = strData.ParseFormJson<PayListItemResult>();
            if (balanceData == null) { throw new ApiException("充值数据有误"); }

            var db = DataBaseHelper.GetDB(shop.ID.ToString());
            var member = SyncFactory.GetMember(shop.ID.ToString());
            var qdal = new RaldalinDal();
            var c = qdal.GetRaldalinConfig(db, shop.ID.ToString());

            // AddBalance reports failure by returning false rather than throwing, and a false
            // result becomes an ApiException here.
            if (!member.AddBalance(db, shop.ID, c, balanceData))
            {
                throw new ApiException("会员储值失败");
            }
            return new { cardNo = balanceData.cardNo, money = balanceData.money };
        }
    }
}
