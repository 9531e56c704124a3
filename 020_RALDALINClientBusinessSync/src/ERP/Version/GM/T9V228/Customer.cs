/*
 * Creates an ERP customer for an EC store through the RENMETRA SDK's CustomerAdd, replacing the
 * T9V210 behaviour. A parent customer can come from the config's ExtInfo, and the employee id
 * comes from GetEtypeIdByEcshopClerkId. On success the new record's id is written into the
 * StoreModel that was passed in, and that same object is returned.
 */
using RALDALIN.Client.Infrastructure;
using RALDALIN.Client.Infrastructure.DataBase;
using RALDALIN.Client.Infrastructure.Extension;
using RALDALIN.Client.Model;
using RALDALIN.Client.Model.APIResult;
using RALDALIN.Client.Model.LANMENEX;
using RALDALIN.Client.Model.QueryParam;
using RALDALIN.SDK.RENMETRA.ModelParam;
using System;
using RALDALIN.Client.Business.Sync.Utils;
using RALDALIN.Client.Business.Sync.ERP.Version.CM;
using RALDALIN.Client.Business.Sync.CustomEx;

namespace RALDALIN.Client.Business.Sync.ERP.Version.GM.T9V228
{
    public class Customer : T9V210.Customer
    {
        /// <summary>
        /// 创建客户
        /// </summary>
        public override StoreModel AddBtype(IDataBase db, RaldalinConfig cfg, OrderIndexResult order, StoreModel rtnStore)
        {
            BtypeInfo tmpType = null;
            if (cfg != null && cfg.ExtInfo != null && cfg.ExtInfo.Count > 0)
            {
                // The entry is matched by the enum member's name; if it is missing or the config
                // has no ExtInfo, tmpType stays null.
                var tmp = cfg.ExtInfo.Find(x => x.KeyWord == EnumIdentification.团队.ToString());
                // An empty value or "00000" means no parent, so the parent code and name are sent
                // empty.
                if (tmp != null && !string.IsNullOrEmpty(tmp.KeyValue) && tmp.KeyValue != "00000")
                {
                    // Single quotes are doubled because the value is concatenated into the SQL
                    // text.
                    var tmpClearen = tmp.KeyValue.Replace("'", "''");
                    // If no Btype row matches, tmpType stays null and the parent fields fall back
                    // to empty strings.
                    tmpType = db.GetEntity<BtypeInfo>("select Rec as Brec,UserCode as BUserCode,FullName as BFullName from Btype where typeId='" + tmpClearen + "'");
                }
            }
            var etypeId = GetEtypeIdByEcshopClerkId(db, cfg, rtnStore);
            // The code comes from the store number; the full name and short name come from the
            // order's user name, with its pinyin as namepy. Most other fields are sent empty or
            // zero.
            var param = new ParamCustomerAdd
            {               
                parusercode = tmpType?.BUserCode ?? "",
                parfullname = tmpType?.BFullName ?? "",
                usercode = rtnStore.storeNo,
                fullname = order.userName,
                name = order.userName,
                namepy = PinyinHelper.GetPYString(order.userName),
                address = order.addAddr,
                person = "",
                attnid = "",
                mobile = rtnStore.Tel ,
                tel = "",
                fax = "",
                arusercode = "",
                arfullname = "",
                eusercode = "",
                efullname = "",
                busercode = "",
                bfullname = "",
                arlimit = 0,
                preprice = 8,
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
                etypeid = etypeId,
            };
            var handler = new RENMETRAApiHelper();

            var ret = handler.GetCMSQSDK(db, cfg).CustomerAdd(param);
            // A code of zero or below means failure; the exception message falls back to the first
            // response entry's error message when the top-level message is null.
            if (ret.code <= 0)
            {
                throw new BusinessException(ret.message ?? ret.response[0].errormessage, ret.code);
            }
            // On success the positive code is the new customer's id, stored as text in ErpId.
            rtnStore.ErpId = ret.code + "";
            return rtnStore;
        }

    }
}
