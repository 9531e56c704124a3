/*
 * Creates a trading-partner record in the ERP btype table for an online-store customer and
 * resolves the ERP employee to attach to it. AddBtype picks a parent node from config and looks up
 * the employee through GetEtypeIdByEcshopClerkId. It then fills the insert procedure's parameters
 * from the order and store model and turns the returned type id into the btype rec value stored on
 * the store model. Both methods work on the same IDataBase, and the employee lookup runs before
 * any procedure parameters are queued. A null return means no record id could be obtained.
 */
using System;
using System.Linq;
using System.Text;
using RALDALIN.Client.Infrastructure.DataBase;
using RALDALIN.Client.Model;
using RALDALIN.Client.Model.APIResult;
using RALDALIN.Client.Model.QueryParam;
using System.Data;
using RALDALIN.Client.Business.Sync.Utils;
using RALDALIN.Client.Infrastructure.Extension;
using RALDALIN.Client.Business.Sync.ERP.Version.CM.CMSQIIV210;
using RALDALIN.Client.Business.Sync.ERP.Version.GM.T9V208;

namespace RALDALIN.Client.Business.Sync.ERP.Version.GM.T9V210
{
    /// <summary>
    /// //客户档案接口【 ZT_Customer/SQ_Customer/RALDALIN_Customer】
    //ERP版本：【V15.8/V21.0（1022/1124）/V23.0】
    /// </summary>
    public class Customer : T9V208.Customer
    {
        public override StoreModel AddBtype(IDataBase db, RaldalinConfig config, OrderIndexResult order, StoreModel rtnStore)
        {
            string sql = "P_Bas_InsertB";
            // Default parent node, kept when config has no PARAM_BTYPE_DEID entry or that entry's
            // value is empty.
            var parentId = "00000"; //往来类型父节点

            if (config != null && config.ExtInfo != null && config.ExtInfo.Count > 0)
            {
                // The first ExtInfo item whose KeyWord matches replaces the default parent.
                var item = config.ExtInfo.Find(x => x.KeyWord == EnumIdentification.PARAM_BTYPE_DEID.ToString());
                if (item != null && !string.IsNullOrEmpty(item.KeyValue))
                {
                    parentId = item.KeyValue;
                }
            }

            // Resolved before parameters are queued on db; an empty string goes to ETypeID when no
            // employee mapping applies.
            var etypeId = GetEtypeIdByEcshopClerkId(db, config, rtnStore);

            db.AddInParam("Parid", parentId); //父结点编号
            db.AddInParam("dbname", "Btype"); //往来对象类型
            db.AddInParam("FullName", order.userName); //往来对象全名
            db.AddInParam("Name", order.userName); //往来对象简称
            db.AddInParam("UserCode", rtnStore.storeNo); //往来对象代码
            db.AddInParam("Area", ""); //往来对象地区
            db.AddInParam("TelAndAddress", order.addAddr); //往来对象电话和地址
            db.AddInParam("PostCode", ""); //往来对象邮编
            db.AddInParam("Person", ""); //往来对象联系人
            db.AddInParam("TaxNumber", ""); //纳税人识别号
            db.AddInParam("Account", ""); //开户行
            db.AddInParam("Artotal00", 0); //期初欠款
            db.AddInParam("Aptotal00", 0); //期初预收
            db.AddInParam("Comment", ""); //备注
            db.AddInParam("namepy", PinyinHelper.GetPYString(order.userName)); //名称拼音简写
            db.AddInParam("isclient", 1); //往来对象编辑状态
            db.AddInParam("SettleId", ""); //结算方式类别编号
            db.AddInParam("AreatypeId", ""); //经营区域类别编号
            db.AddInParam("fax", ""); //传真
            db.AddInParam("preprice", 1); //价格类型
            db.AddInParam("upperlimit", 0); //销售信用额度
            db.AddInParam("aplimit", 0); //应付账款余额上限
            db.AddInParam("Rdate", 0); //结算日
            db.AddInParam("deleted", 0); //是否停用
            db.AddInParam("BankAcount", ""); //银行账户
            db.AddInParam("Email", ""); //电子邮件
            db.AddInParam("ETypeID", etypeId); //默认职员编号            
            db.AddInParam("isWeiWai", 0);
            db.AddInParam("AttnID", "");
            db.AddInParam("TaxRegNum", ""); //税号
            db.AddInParam("Mobile", rtnStore.Tel); //手机号码
            db.AddInParam("SettleMode", 1); //结算方式 1现金 2支票 3银行转帐 4其他
            db.AddInParam("Comment1", ""); //自定义1
            db.AddInParam("Comment2", ""); //自定义2
            db.AddInParam("Comment3", ""); //自定义3
            db.AddInParam("Comment4", ""); //自定义4
            db.AddInParam("Comment5", ""); //自定义5
            db.AddInParam("Comment6", ""); //自定义6
            db.AddInParam("Comment7", ""); //自定义7
            db.AddInParam("Comment8", ""); //自定义8
            db.AddInParam("bQuality", 0); //是否企业
            db.AddInParam("InputNo", "会计主管");

            // The procedure returns the new partner's type id through NewTypeID.
            db.AddOutParam("NewTypeID", DbType.String, 4000); //输出往来对象编号

            db.AddOutParam("ErrMsg", DbType.String, 500); //错误消息
            db.AddOutParam("MsgCode", DbType.String, 500); //错误编号

            db.ExecScalarByProc(sql); //执行proc
            // The output value is read before ClearParam, so the following query on db runs
            // without the procedure's parameters.
            var SpTypeId = db.GetOutParamValue<string>("NewTypeID");
            db.ClearParam();
            // No type id means nothing was created, and the caller gets null.
            if (string.IsNullOrEmpty(SpTypeId))
            {
                return null;
            }
            // Maps the new type id to its rec value in btype; single quotes are doubled because
            // the id is concatenated into the SQL text.
            rtnStore.ErpId = db.GetString("select rec from btype where typeid='" + SpTypeId.Replace("'", "''") + "'");

            if (string.IsNullOrEmpty(rtnStore.ErpId))
            {
                return null;
            }
            // Returns the same store model that was passed in, now carrying ErpId.
            return rtnStore;
        }

        /// <summary>
        /// Returns an empty string unless the config enables downloading customers together with
        /// their related employee.
        /// </summary>
        public virtual string GetEtypeIdByEcshopClerkId(IDataBase db, RaldalinConfig config, StoreModel rtnStore)
        {
            if (!config.IsAutoDownLoadCustomerRelatedEmp)
            {
                return string.Empty;
            }
            // Joins the shop's salesman relations to employee to turn the store salesman id into
            // an employee typeid. No match, a null typeid or a null result all give an empty
            // string. Appending "" turns a null salesmanId into an empty string before quotes are
            // doubled.
            string typeId = db.GetString(string.Format(@"select ISNULL(typeid,'') from RaldalinEmployeeSalesManRelations left join employee on erpetypeid=rec where shopid={0} and EcShopSalesManID='{1}'", config.shopID, (rtnStore.salesmanId + "").Replace("'", "''"))) ?? string.Empty;

            return typeId;
        }

    }
}
