/*
 * Creates an ERP customer for a shop order's store through the RENMETRA SDK's CustomerAdd call and
 * returns the store with the new ERP id. It optionally picks a parent Btype from a configured type
 * id and resolves the salesperson id through the inherited GetEtypeIdByEcshopClerkId. It then
 * fills a ParamCustomerAdd230 mostly with blanks. A non-positive result code becomes a
 * BusinessException carrying all returned error messages.
 */
using RALDALIN.Client.Business.Sync.CustomEx;
using RALDALIN.Client.Business.Sync.ERP.Version.CM;
using RALDALIN.Client.Infrastructure.DataBase;
using RALDALIN.Client.Model;
using RALDALIN.Client.Model.APIResult;
using RALDALIN.SDK.RENMETRA.ModelParam;
using RALDALIN.SDK.RENMETRA.ModelResult;
using System;
using System.Linq;
using System.Text;


namespace RALDALIN.Client.Business.Sync.ERP.Version.GM.T9V230
{
    public class Customer : global::RALDALIN.Client.Business.Sync.ERP.Version.GM.T9V228.Customer
    {
        public override Model.APIResult.StoreModel AddBtype(IDataBase db, RaldalinConfig cfg, Model.APIResult.OrderIndexResult order, Model.APIResult.StoreModel rtnStore)
        {
            BtypeInfo bType = null;
            // The parent Btype is looked up only when the 客户绑定业务员类别 extension has a non-empty
            // value other than "00000"; otherwise bType stays null and the parent code and name
            // sent are empty strings.
            if (cfg != null && cfg.ExtInfo != null && cfg.ExtInfo.Count > 0)
            {
                RaldalinExtConfig salerExtCofnig = cfg.ExtInfo.Find(x => x.KeyWord == Model.EnumIdentification.客户绑定业务员类别.ToString());
                if (salerExtCofnig != null && !string.IsNullOrEmpty(salerExtCofnig.KeyValue) && salerExtCofnig.KeyValue != "00000")
                {
                    var typeId = salerExtCofnig.KeyValue;
                    db.AddInParam("typeId", typeId);
                    // Rec, UserCode and FullName are aliased so the row maps onto BtypeInfo; only
                    // BUserCode and BFullName are used below.
                    bType = db.GetEntity<BtypeInfo>("select Rec as Brec,UserCode as BUserCode,FullName as BFullName from Btype where typeId=@typeId");
                }
            }

            // The salesperson id is resolved before the request and sent as etypeid, while the
            // eusercode and efullname fields stay empty.
            var etypeid = GetEtypeIdByEcshopClerkId(db, cfg, rtnStore);

            //客户接口
            var customer = new ParamCustomerAdd230()
            {
                parusercode = bType?.BUserCode ?? "",
                parfullname = bType?.BFullName ?? "",
                usercode = rtnStore.storeNo,
                fullname = order.userName,
                name = order.userName,
                namepy = Business.Sync.Utils.PinyinHelper.GetPYString(order.userName),//往来单位名称拼音
                address = order.addAddr, // 客户地址
                person = "", // 联系人姓名
                attnid = "", // 联系人标识
                mobile = rtnStore.Tel, // 手机
                tel = "", // 市话
                fax = "", // 传真
                arusercode = "", // 应收
                arfullname = "", // 应收
                eusercode = "", // 专营业务员
                efullname = "", // 专营业务员
                busercode = "", // 所属片区
                bfullname = "", // 所属片区
                arlimit = "", // 应收账款
                preprice = 1, // 零售价
                settlemode = "", // 结款方式
                rdate = 0, // 结款天数
                taxnumber = "", // 纳税人识别号
                email = "", // 邮箱
                bank = "", // 开户行
                postcode = "", // 邮编
                bankaccount = "", // 银行账号
                taxregnumber = "", // 注册电话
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
                etypeid = etypeid
            };
            var renmetra = new RENMETRAApiHelper();
            RENMETRAResutBase<RENMETRAResultResponse> result = renmetra.GetCMSQSDK(db, cfg).CustomerAdd(customer);
            // A code of zero or less is a failure; e.g. message "E" with line errors "a" and "b"
            // throws "E;a;b", and a null message starts from the default text.
            if (result.code <= 0)
            {
                StringBuilder masg = new StringBuilder(result.message ?? "新增往来单位错误");
                if (result.response != null && result.response.Count > 0)
                {
                    foreach (var linmsg in result.response)
                    {
                        // Null entries and blank errormessage values are skipped, so no empty ';'
                        // segments appear.
                        if (linmsg != null && !string.IsNullOrWhiteSpace(linmsg.errormessage))
                        {
                            masg.Append(";" + linmsg.errormessage);
                        }
                    }
                }
                throw new BusinessException(masg.ToString(), result.code);
            }

            // On success the positive result code itself is stored as the store's ErpId.
            rtnStore.ErpId = result.code.ToString();
            return rtnStore;
        }
    }
}
