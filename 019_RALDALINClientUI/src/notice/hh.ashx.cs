/*
 * Receives encrypted push notices. Load rejects a blank body. getNotice decrypts the body with
 * HHDecryptHelper.DecryptByAES, parses it as HHPushParam and maps its data into base-info or bill
 * entries according to the push mode. HHSQLiteHelper saves the notice. A positive count starts
 * SyncNoticeConsume through ThreadHelper.StartNew and writes success; otherwise a retry message is
 * written. HHApiBase turns API.ApiException into a text reply.
 */
using System.Linq;
using System.Web;
using RALDALIN.Client.Infrastructure;
using RALDALIN.Client.Infrastructure.Extension;
using RALDALIN.Client.Model;
using RALDALIN.SDK.HH;
using RALDALIN.Client.Business.Sync.WinServiceWork.SyncHelper;

namespace RALDALIN.Client.UI.notice
{
    /// <summary>
    /// 货号库对接
    /// </summary>
    public class hh : HHApiBase
    {
        public override void Load()
        {
            var reqUrl = HttpContext.Current.Request.Url.AbsoluteUri;
            var reqBody = WebHelper.GetReqBodyCtx;

            if (string.IsNullOrWhiteSpace(reqBody))
                throw new API.ApiException($"body为空");

            var notice = getNotice(reqUrl, reqBody);

            // This follows the same save-then-consume order as the cm handler, but saves through
            // HHSQLiteHelper and writes no request log.
            var saveCount = new HHSQLiteHelper().SaveNotice(notice);
            if (saveCount > 0)
            {
                // The shop id travels only in RaldalinConfig; getNotice sets no ShopId on the
                // notice.
                var shopId = WebHelper.GetRequestParam("s").ToInt32IfNull(0);
                ThreadHelper.StartNew(() =>
                {
                    var hHNoticeQuery = new HHNoticeQuery
                    {
                        NoticeId = notice.Id,
                        PushType = (int) notice.PushType,
                    };
                    var raldalinConfig = new RaldalinConfig
                    {
                        shopID = shopId,
                        sqliteFilePath = null,
                    };
                    var sync = new SyncNoticeConsume(raldalinConfig);
                    sync.doWork(raldalinConfig, hHNoticeQuery);
                });
                ResponseSuccess();
            }
            else
            {
                ResponseMsg($"保存推送信息失败，请重新推送");
            }
        }

        HH_Notice getNotice(string reqUrl, string reqBody)
        {
            if (string.IsNullOrWhiteSpace(reqBody))
            {
                return null;
            }
            // The decrypted text is what gets parsed, and it is stored as RawBody below.
            var base64Str = HHDecryptHelper.DecryptByAES(reqBody);

            var param = base64Str.ParseFormJson<HHPushParam>();
            // A parse failure still yields an Unknown notice so it can be saved; that notice keeps
            // the encrypted body as RawBody.
            if (param == null)
            {
                return new HH_Notice
                {
                    PushType = EHHPushModel.Unknown,
                    DatabaseName = "",
                    CustomerName = "",
                    DataJson = "",
                    RawUrl = reqUrl,
                    RawBody = reqBody,
                };
            }

            var notice = new HH_Notice

            {
                PushType = param.mode.ToEnum(EHHPushModel.Unknown),
                DatabaseName = param.database,
                CustomerName = param.customername,
                DataJson = param.data,
                RawUrl = reqUrl,
                RawBody = base64Str,
            };
            // Only the base and bill modes fill a list; any other mode saves the notice with both
            // lists unset.
            switch (notice.PushType)
            {
                case EHHPushModel.@base:
                    notice.BaseInfoList = getBaseInfoList(notice.DataJson);
                    break;
                case EHHPushModel.bill:
                    notice.BillList = getBillList(notice.DataJson);
                    break;
            }

            return notice;

        }

        /// <summary>
        /// Blank text, a failed parse or an empty array returns null. Otherwise the items map one
        /// to one in array order, so a two-item array gives two entries. OperatorType comes from
        /// ToEnum with add as the default.
        /// </summary>
        System.Collections.Generic.List<HH_Notice_BaseInfo> getBaseInfoList(string dataJson)
        {
            if (string.IsNullOrWhiteSpace(dataJson))
                return null;
            /*
             * "data":"[{
                 "operatortype":1,//1,新增，2修改，3删除
                "addtime":"新增时间",
                 "cmode":"P",//P 商品 ,S , 仓库，c1 供应商，c2客户，e,员工，k 费用科目
                 "typeid":"货号",
                "oldtypeid":"旧货号" //原单位编号
              },...……]"
             */
            var data = dataJson.ParseFormJson<System.Collections.Generic.List<HHPushBaseInfo>>();
            if (data == null || data.Count == 0)
            {
                return null;
            }
            return data.Select(i => new HH_Notice_BaseInfo
            {
                OperatorType = i.operatortype.ToEnum(EHHOperatorType.add),
                OperatorTime = i.addtime,
                CMode = i.cmode,
                TypeId = i.typeid,
                OldTypeId = i.oldtypeid,
            }).ToList();
        }
        /// <summary>
        /// Same null rules as getBaseInfoList; each bill item copies vchtype, vchcode, draft and
        /// oldvchcode, and OperatorType is converted the same way.
        /// </summary>
        System.Collections.Generic.List<HH_Notice_Bill> getBillList(string dataJson)
        {
            if (string.IsNullOrWhiteSpace(dataJson))
                return null;
            /*
             * "data":"[{
            "operatortype":1,//1,新增，2修改，3删除
            "addtime":"新增时间",
            "vchtype" :"单据类型", 
            "vchcode":"单据编号", 
            "draft" :1,//1：未审核，0：已审核
           "oldvchcode" :"原单据号"
          },...……]"
             */
            var data = dataJson.ParseFormJson<System.Collections.Generic.List<HHPushBillInfo>>();
            if (data == null || data.Count == 0)
            {
                return null;
            }
            return data.Select(i => new HH_Notice_Bill
            {
                OperatorType = i.operatortype.ToEnum(EHHOperatorType.add),
                OperatorTime = i.addtime,
                Vchtype = i.vchtype,
                Vchcode = i.vchcode,
                Draft = i.draft,
                OldVchcode = i.oldvchcode,
            }).ToList();
        }
    }


}
