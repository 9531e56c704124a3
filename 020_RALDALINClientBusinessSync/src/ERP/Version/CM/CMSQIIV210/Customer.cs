/*
 * Inserts a new trading unit into the ERP Btype table for an order's customer through the
 * P_Bas_InsertB procedure and stores the resulting record key in the store model. Before the
 * insert, the linked employee id is resolved from the salesman relation table. After adding the
 * input parameters, the code registers the output and return parameters, executes the procedure
 * and reads the values back, in that order. A non-zero return code, an empty new type id or a
 * failed key lookup raises an exception, so a store model that is returned always carries a
 * non-empty ErpId.
 */
namespace RALDALIN.Client.Business.Sync.ERP.Version.CM.CMSQIIV210 {
    using System;
    using System.Data;
    using System.Linq;
    using global::RALDALIN.Client.Business.Sync.ERP.Version.CM.CMSQIIV208;
    using global::RALDALIN.Client.Business.Sync.Utils;
    using global::RALDALIN.Client.Infrastructure.DataBase;
    using global::RALDALIN.Client.Infrastructure.Extension;
    using global::RALDALIN.Client.Model;
    using global::RALDALIN.Client.Model.APIResult;
    using global::RALDALIN.Client.Model.QueryParam;

    public class Customer : CMSQIIV208.Customer {
        public override StoreModel AddBtype(IDataBase db, RaldalinConfig config, OrderIndexResult order, StoreModel rtnStore) {
            // This is an empty string when salesman linking is off or the store has no salesman,
            // and in that case ETypeID is sent empty.
            string etypeId = this.GetEtypeIdByEcshopClerkId(db, config, rtnStore);

            //新增往来单位
            string spName = "P_Bas_InsertB";
            // Parid falls back to "00000" unless ExtInfo holds an entry keyed by the name of
            // EnumIdentification.门店ID_PJ_ID with a non-empty KeyValue; Find takes the first
            // matching entry.
            string tmpshopid = "00000";
            if (config != null && config.ExtInfo != null && config.ExtInfo.Count > 0) {
                RaldalinExtConfig extconfig = config.ExtInfo.Find(x => x.KeyWord == EnumIdentification.门店ID_PJ_ID.ToString());
                if (extconfig != null && !string.IsNullOrEmpty(extconfig.KeyValue)) {
                    tmpshopid = extconfig.KeyValue;
                }
            }
            db.AddInParam("Parid", tmpshopid);//当前门店类别 
            db.AddInParam("dbname", "Btype");
            // The order's userName supplies FullName and Name and, through PinyinHelper, namepy;
            // the store number becomes UserCode and the order's address becomes TelAndAddress.
            db.AddInParam("FullName", order.userName);
            db.AddInParam("Name", order.userName);
            db.AddInParam("UserCode", rtnStore.storeNo);
            db.AddInParam("Area", "");
            db.AddInParam("TelAndAddress", order.addAddr);
            db.AddInParam("PostCode", "");//邮政编码
            db.AddInParam("Person", "");//联系人
            db.AddInParam("TaxNumber", "");//纳税人识别号
            db.AddInParam("Account", "");//银行账号
            db.AddInParam("Artotal00", 0);//应收账款初期余额
            db.AddInParam("Aptotal00", 0);//应付账款初期余额
            db.AddInParam("Comment", "");//备注
            db.AddInParam("namepy", PinyinHelper.GetPYString(order.userName));//助记码
            db.AddInParam("isclient", 1);//客户
            db.AddInParam("SettleId", "");//往来结算账户
            db.AddInParam("AreatypeId", "");//往来地区类别
            db.AddInParam("fax", "");//传真
            db.AddInParam("preprice", 1);//默认商品单价档次
            db.AddInParam("upperlimit", 0);//信用额度
            db.AddInParam("aplimit", 0);//计息天数
            db.AddInParam("Rdate", 0);//付款期限
            db.AddInParam("deleted", 0);//停用否
            db.AddInParam("BankAcount", "");//银行账号
            db.AddInParam("Email", "");//Email
            db.AddInParam("ETypeID", etypeId);//业务员内码
            db.AddInParam("isWeiWai", 0);//是否委外商
            db.AddInParam("AttnID", "");//客户属性
            db.AddInParam("TaxRegNum", "");//税务登记号
            db.AddInParam("Mobile", rtnStore.Tel);//手机
            db.AddInParam("SettleMode", 1);//结算方式
            db.AddInParam("Comment1", "");
            db.AddInParam("Comment2", "");
            db.AddInParam("Comment3", "");
            db.AddInParam("Comment4", "");
            db.AddInParam("Comment5", "");
            db.AddInParam("Comment6", "");
            db.AddInParam("Comment7", "");
            db.AddInParam("Comment8", "");
            db.AddInParam("bQuality", 0);//质保系统启用
            db.AddInParam("InputNo", "会计主管");//录入人

            // The output and return parameters must be registered before execution so that the
            // values can be read back after the procedure runs.
            db.AddOutParam("NewTypeID", DbType.String, 4000);
            db.AddOutParam("ErrMsg", DbType.String, 500);
            db.AddOutParam("MsgCode", DbType.String, 500);
            db.AddReturnParam();

            // The scalar value returned here is not used; all outcomes are read from the output
            // and return parameters.
            db.ExecScalarByProc(spName);

            string newTypeID = db.GetOutParamValue<string>("NewTypeID");
            string errMsg = db.GetOutParamValue<string>("ErrMsg");
            string msgCode = db.GetOutParamValue<string>("MsgCode");
            int result = db.GetReturnValue<int>();
            // Any non-zero return code throws; codes not listed, such as -6 or -7, fall to the
            // default message, which includes the number, for example "code:-7".
            if (result != 0) {
                string tmpMsg;
                //值     错误码                     
                // 0	    无错误     			 
                //-1	    P_BAS_IntToStr  失败  
                //-2	    有相关数据存在    
                //-3	    parid 不存在      
                //-4	    记录已存在        
                //-5	    已经开账，不能修改应收应付              
                //-8	    已经过账不能再分类                      
                //-9	    编号或名称重复    
                switch (result) {
                    case -1:
                        tmpMsg = "P_BAS_IntToStr 失败";
                        break;
                    case -2:
                        tmpMsg = "有相关数据存在";
                        break;
                    case -3:
                        tmpMsg = "parid 不存在";
                        break;
                    case -4:
                        tmpMsg = "记录已存在";
                        break;
                    case -5:
                        tmpMsg = "已经开账，不能修改应收应付";
                        break;
                    case -8:
                        tmpMsg = "已经过账不能再分类";
                        break;
                    case -9:
                        tmpMsg = "编号或名称重复";
                        break;
                    default:
                        tmpMsg = string.Format("新增往来单位失败，管家婆返回code:{0}", result);
                        break;
                }
                throw new Exception(tmpMsg);
            }

            // Even when the return code is 0, an empty NewTypeID still throws, and the message
            // names the order id and appends ErrMsg and MsgCode when they are not blank.
            if (string.IsNullOrEmpty(newTypeID)) {
                string tmpStr = "单号【" + order.orderID + "】没有返回typeid，新增往来单位失败";
                if (!string.IsNullOrWhiteSpace(errMsg)) {
                    tmpStr += ";errMsg=" + errMsg;
                }
                if (!string.IsNullOrWhiteSpace(msgCode)) {
                    tmpStr += ";MsgCode=" + msgCode;
                }
                throw new Exception(tmpStr);
            }

            // Single quotes in the type id are doubled before it is placed in the SQL literal, so
            // ab'c becomes 'ab''c'; the rec column of the matching btype row becomes ErpId.
            rtnStore.ErpId = db.GetString("select rec from btype where typeid='" + newTypeID.Replace("'", "''") + "'");

            if (string.IsNullOrEmpty(rtnStore.ErpId)) {
                throw new Exception("单号【" + order.orderID + "】往来单位不存在");
            }
            return rtnStore;
        }

        /// <summary>
        /// Returns the employee typeid linked to the store's salesman for this shop, or an empty
        /// string.
        /// </summary>
        public override string GetEtypeIdByEcshopClerkId(IDataBase db, RaldalinConfig config, StoreModel rtnStore) {
            if (config.IsAutoDownLoadCustomerRelatedEmp == false) {
                return string.Empty;
            }

            if (rtnStore.salesmanId.IsNullOrWhiteSpace()) {
                return string.Empty;
            }

            // The left join with ISNULL turns a relation row with no matching employee into an
            // empty string, and ?? turns a missing relation row into an empty string, so the
            // caller never receives null; quotes in the salesman id are doubled and shopID is
            // inserted without quotes.
            return db.GetString(string.Format("select ISNULL(typeid,'') from RaldalinEmployeeSalesManRelations left join employee on erpetypeid=rec where shopid={0} and EcShopSalesManID='{1}'", config.shopID, rtnStore.salesmanId.Replace("'", "''"))) ?? string.Empty;
        }
    }
}
