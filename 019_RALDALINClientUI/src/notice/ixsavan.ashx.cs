/*
 * Handles another encrypted push endpoint. Load rejects a blank body. getNotice decrypts the body
 * with HHDecryptHelper.IxsaVanDecryptByAES and parses the result twice: once into
 * IxsaVanMessageNoticeParam for mode, database and customer name, and once into a dictionary for
 * the data element. The data is then mapped into base-info or bill entries. IxsaVanSQLiteHelper
 * saves the notice. A positive count starts SyncNoticeConsume on ThreadHelper.StartNew and answers
 * success; otherwise a retry message is written.
 */
using RALDALIN.Client.Business.Sync.WinServiceWork.SyncHelper;
using RALDALIN.Client.Infrastructure;
using RALDALIN.Client.Infrastructure.Extension;
using RALDALIN.Client.Model;
using RALDALIN.Client.UI.API;
using RALDALIN.SDK.HH;
using System.Collections.Generic;
using System.Linq;
using System.Web;

namespace RALDALIN.Client.UI.notice
{
    public class ixsavan : IHttpHandler
    {

        /// <summary>
        /// Exceptions other than ApiException propagate past this handler, including a missing data
        /// key in getNotice.
        /// </summary>
        public void ProcessRequest(HttpContext context)
        {
            try
            {
                Load();
            }
            catch (ApiException ex)
            {
                ResponseMsg(ex.Message);
            }
        }
        public bool IsReusable => false;

        public void Load()
        {
            var reqUrl = HttpContext.Current.Request.Url.AbsoluteUri;
            var reqBody = WebHelper.GetReqBodyCtx;

            if (string.IsNullOrWhiteSpace(reqBody))
                throw new ApiException($"body为空");

            var notice = getNotice(reqUrl, reqBody);

            // SaveNotice receives whatever getNotice built, Unknown notices included; the consumer
            // starts only when the count is positive.
            var saveCount = new IxsaVanSQLiteHelper().SaveNotice(notice);
            if (saveCount > 0)
            {
                // ToInt32IfNull(0) reads the shop id for the consumer config; getNotice sets no
                // ShopId on the notice.
                var shopId = WebHelper.GetRequestParam("s").ToInt32IfNull(0);
                ThreadHelper.StartNew(() =>
                {
                    // The background work receives only the notice Id and PushType cast to int,
                    // plus a config holding the shop id and a null sqliteFilePath.
                    var hHNoticeQuery = new HHNoticeQuery
                    {
                        NoticeId = notice.Id,
                        PushType = (int)notice.PushType,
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

        protected void ResponseMsg(string msg)
        {
            HttpContext.Current.Response.ContentType = "text/plain";
            HttpContext.Current.Response.Write(msg);
        }

        protected void ResponseSuccess()
        {
            HttpContext.Current.Response.ContentType = "text/plain";
            HttpContext.Current.Response.Write("success");
        }

        /// <summary>
        /// Returns null only for a blank body; every other path returns a notice object or throws.
        /// </summary>
        HH_Notice getNotice(string reqUrl, string reqBody)
        {
            /*
             *{
                "mode":1，    //1，基础资料，2业务单据
                "database":"数据库名称",
                "customername":"客户名称" ,
                "data":
                [
                    {
                        "operatortype":1,   //1,新增，2修改，3删除
                        "addtime":"新增时间",
                        "cmode":"P",   //P 商品 ,S , 仓库，c1 供应商，c2客户，e,员工，k 费用科目
                        "typeid":"货号",
                        "oldtypeid":"旧货号" //原单位编号
                    }
                ]
            }*/
            //{
            //    "mode": 2, //1，基础资料，2业务单据
            //    "database": "数据库名称",
            //    "customername": "客户名称" ,
            //    "data":
            //    [
            //        {
            //            "operatortype": 1, //1,新增，2修改，3删除
            //            "addtime": "新增时间",
            //            "vchtype": "单据类型", 
            //            "vchcode": "单据编号", 
            //            "draft": 0, //1：未审核,0：否
            //            "oldvchcode": "原单据号"
            //        }
            //    ]
            //}
            if (string.IsNullOrWhiteSpace(reqBody))
            {
                return null;
            }

            // Uses IxsaVanDecryptByAES, not the DecryptByAES used by the hh handler.
            var decryptStr = HHDecryptHelper.IxsaVanDecryptByAES(reqBody);

            var param = decryptStr.ParseFormJson<IxsaVanMessageNoticeParam>();
            // A second parse is needed because IxsaVanMessageNoticeParam has no data member. If
            // dict is null or has no data key, the indexer below throws instead of producing an
            // Unknown notice.
            var dict = decryptStr.ParseFormJson<Dictionary<object, object>>();
            // A failed parse saves an Unknown notice that keeps the encrypted body as RawBody,
            // while a parsed notice stores the decrypted text.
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

            // GetJsonByObj turns the data element back into JSON text, so the list parsers receive
            // a string to parse.
            var notice = new HH_Notice

            {
                PushType = param.mode.ToEnum(EHHPushModel.Unknown),
                DatabaseName = param.database,
                CustomerName = param.customername,
                DataJson = dict["data"].GetJsonByObj(),
                RawUrl = reqUrl,
                RawBody = decryptStr,
            };
            // Only base and bill fill a list; every other PushType, Unknown included, saves with
            // both lists unset.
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
        /// Blank text, a failed parse or an empty array returns null; otherwise it returns one
        /// HH_Notice_BaseInfo per item in array order, with OperatorType from ToEnum defaulting to
        /// add.
        /// </summary>
        private List<HH_Notice_BaseInfo> getBaseInfoList(string dataJson)
        {
            if (string.IsNullOrWhiteSpace(dataJson))
                return null;
            //            	[
            //          {
            //             "operatortype":1,   //1,新增，2修改，3删除
            //            "addtime":"新增时间",
            //             "cmode":"P",   //P 商品 ,S , 仓库，c1 供应商，c2客户，e,员工，k 费用科目
            //             "typeid":"货号",

            //             "oldtypeid":"旧货号" //原单位编号
            //          }
            //]
            var data = dataJson.ParseFormJson<List<HHPushBaseInfo>>();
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
        /// Works like getBaseInfoList for bills: null for blank, unparsable or empty data, else one
        /// HH_Notice_Bill per item with vchtype, vchcode, draft and oldvchcode copied.
        /// </summary>
        private List<HH_Notice_Bill> getBillList(string dataJson)
        {
            if (string.IsNullOrWhiteSpace(dataJson))
                return null;
            //            	[
            //          {
            //             "operatortype":1,    //1,新增，2修改，3删除
            //             "addtime":"新增时间",
            //            "vchtype" :"单据类型", 
            //            "vchcode":"单据编号", 
            //            "draft" :1,//1：未审核，0：已审核
            //           "oldvchcode" :"原单据号"
            //          }
            //]
            var data = dataJson.ParseFormJson<List<HHPushBillInfo>>();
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

    /// <summary>
    /// Holds only the top-level scalars. data is read from the dictionary parse, and mode stays a
    /// string until ToEnum converts it.
    /// </summary>
    public class IxsaVanMessageNoticeParam
    {
        public string mode { get; set; }//	1，基础资料，2业务单据
        public string database { get; set; }//	数据库名称
        public string customername { get; set; }//	客户名称
    }
}
