/*
 * Creates an ERP counterparty for an order's buyer by calling the SDK's CustomerAdd. First it
 * optionally looks up a parent type named in the shop's extended config in Btype, and it resolves
 * the employee ID for the store's clerk. It then fills a ParamCustomerAdd230 from the store and
 * order. A non-positive result code raises BusinessException; otherwise the code is stored as the
 * store's ErpId.
 */
using RALDALIN.Client.Business.Sync.ERP.Version.CM.CMSQIIV228;
using RALDALIN.Client.Infrastructure.DataBase;
using RALDALIN.Client.Model;
using RALDALIN.Client.Model.APIResult;
using RALDALIN.Client.Model.QueryParam;
using RALDALIN.SDK.RENMETRA.ModelParam;
using RALDALIN.SDK.RENMETRA.ModelResult;
using System;
using System.Runtime.Remoting.Lifetime;
using System.Text;
using System.Linq;
using RALDALIN.Client.Business.Sync.Utils;
using RALDALIN.Client.Business.Sync.CustomEx;

namespace RALDALIN.Client.Business.Sync.ERP.Version.CM.CMSQIIV230
{
    /// <summary>
    /// 客户服务
    /// </summary>
    public class Customer : global::RALDALIN.Client.Business.Sync.ERP.Version.CM.CMSQIIV228.Customer
    {
        /// <summary>
        /// 新增往来单位
        /// </summary>
        public override StoreModel AddBtype(IDataBase db, RaldalinConfig cfg, OrderIndexResult order, StoreModel rtnStore)
        {
            BtypeInfo parentBtype = null;
            if (cfg != null && cfg.ExtInfo != null && cfg.ExtInfo.Count > 0)
            {
                RaldalinExtConfig extConfig = cfg.ExtInfo.Find(x => x.KeyWord == EnumIdentification.CustomerParentType.ToString());
                // The parent type is used only when the CustomerParentType entry exists and its
                // value is neither empty nor "00000". Otherwise parentBtype stays null and the
                // parent code and name below become "".
                if (extConfig != null && !string.IsNullOrEmpty(extConfig.KeyValue) && extConfig.KeyValue != "00000")
                {
                    string parentTypeId = extConfig.KeyValue;
                    db.AddInParam("typeId", parentTypeId);
                    // The column aliases map Btype's Rec, UserCode and FullName onto BtypeInfo's
                    // Brec, BUserCode and BFullName properties.
                    parentBtype = db.GetEntity<BtypeInfo>("select Rec as Brec,UserCode as BUserCode,FullName as BFullName from Btype where typeId=@typeId");
                }
            }

            string etypeId = GetEtypeIdByEcshopClerkId(db, cfg, rtnStore);
            // The store number becomes the user code, and the buyer's name fills fullname and
            // name, with its pinyin in namepy. The address comes from the order and the mobile
            // from the store; most other fields are blank.
            ParamCustomerAdd param = new ParamCustomerAdd230()
            {
                parusercode = parentBtype?.BUserCode ?? "",
                parfullname = parentBtype?.BFullName ?? "",
                usercode = rtnStore.storeNo,
                fullname = order.userName,
                name = order.userName,
                namepy = PinyinHelper.GetPYString(order.userName),
                address = order.addAddr,
                person = "",
                attnid = "",
                mobile = rtnStore.Tel,
                tel = "",
                fax = "",
                arusercode = "",
                arfullname = "",
                eusercode = "",
                efullname = "",
                busercode = "",
                bfullname = "",
                arlimit = "",
                preprice = 1,
                settlemode = "",
                rdate = 0,
                taxnumber = "",
                email = "",
                bank = "",
                postcode = "",
                bankaccount = "",
                taxregnumber = "",
                comment = "",
                comment1 = "",
                comment2 = "",
                comment3 = "",
                comment4 = "",
                comment5 = "",
                comment6 = "",
                comment7 = "",
                comment8 = "",
                inputno = "会计主管",
                deleted = 0,
                etypeid = etypeId
            };

            RENMETRAApiHelper apiHelper = new RENMETRAApiHelper();
            RENMETRAResutBase<RENMETRAResultResponse> result = apiHelper.GetCMSQSDK(db, cfg).CustomerAdd(param);
            // A code of zero or below is a failure. The message starts with result.message, or a
            // default text when that is null, and each non-blank errormessage is appended after
            // ";". Example: "fail" with errors "a" and "b" becomes "fail;a;b".
            if (result.code <= 0)
            {
                StringBuilder message = new StringBuilder(result.message ?? "新增往来单位错误");
                if (result.response != null && result.response.Count > 0)
                {
                    foreach (RENMETRAResultResponse item in result.response)
                    {
                        if (item != null && !string.IsNullOrWhiteSpace(item.errormessage))
                        {
                            message.Append(";" + item.errormessage);
                        }
                    }
                }
                throw new BusinessException(message.ToString(), result.code);
            }
            // On success the positive code is the new record's ID, and it is stored as text. The
            // same rtnStore instance passed in is modified and returned.
            rtnStore.ErpId = result.code.ToString();
            return rtnStore;
        }
    }
}
