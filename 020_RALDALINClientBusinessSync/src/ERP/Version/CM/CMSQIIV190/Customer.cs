/*
 * Creates a business-partner record through the P_Bas_InsertB stored procedure and returns the
 * store model with its ERP record ID. The parent class ID defaults and may be overridden from
 * config.ExtInfo. A nonzero return code from the procedure is turned into a thrown message, and an
 * empty new type ID also throws. The new type ID is used to look up rec in btype, which is written
 * to rtnStore.ErpId.
 */
using RALDALIN.Client.Business.Sync.ERP.Version.CM.Base;
using RALDALIN.Client.Infrastructure.DataBase;
using RALDALIN.Client.Model;
using RALDALIN.Client.Model.APIResult;
using RALDALIN.Client.Model.RALDALINClientResult;
using RALDALIN.Client.Business.Sync.Utils;
using System;
using System.Data;
using System.Linq;
using System.Text;
using RALDALIN.Client.Infrastructure.Extension;

namespace RALDALIN.Client.Business.Sync.ERP.Version.CM.CMSQIIV190
{
    public class Customer : CMSQIIV185.Customer
    {
        /// <summary>
        /// rtnStore supplies name, code and phone, and order supplies the address and the order ID
        /// used in error text. Every failure throws, so a returned model always has a non-empty
        /// ErpId.
        /// </summary>
        public override global::RALDALIN.Client.Model.APIResult.StoreModel AddBtype(IDataBase db, RaldalinConfig config, OrderIndexResult order, global::RALDALIN.Client.Model.APIResult.StoreModel rtnStore)
        {
            string procName = "P_Bas_InsertB";
            // Default parent class for the new partner; a non-empty RENMETRAWldwfl value in
            // config.ExtInfo replaces it.
            string parid = "00000";
            //如果往来单位的配置参数不为空，则以配置的参数为准。
            if (config != null && config.ExtInfo != null && config.ExtInfo.Count > 0)
            {
                // Find takes the first ExtInfo entry whose KeyWord equals the enum name. A missing
                // entry or an empty value keeps the default.
                RaldalinExtConfig parid_key = config.ExtInfo.Find(x => x.KeyWord == EnumIdentification.RENMETRAWldwfl.ToString());
                if (parid_key != null && !string.IsNullOrEmpty(parid_key.KeyValue))
                {
                    parid = parid_key.KeyValue;
                }
            }
            db.AddInParam("Parid", parid);
            db.AddInParam("dbname", "Btype");
            db.AddInParam("FullName", rtnStore.storeName);
            db.AddInParam("Name", rtnStore.storeName);
            db.AddInParam("UserCode", rtnStore.storeNo);
            db.AddInParam("Area", "");
            db.AddInParam("TelAndAddress", order.addAddr);
            db.AddInParam("PostCode", "");
            db.AddInParam("Person", "");
            db.AddInParam("TaxNumber", "");
            db.AddInParam("Account", "");
            db.AddInParam("Artotal00", 0);
            db.AddInParam("Aptotal00", 0);
            db.AddInParam("Comment", "");
            // namepy holds the pinyin string produced for the store name.
            db.AddInParam("namepy", PinyinHelper.GetPYString(rtnStore.storeName));
            db.AddInParam("isclient", 1);
            db.AddInParam("SettleId", "");
            db.AddInParam("AreatypeId", "");
            db.AddInParam("fax", "");
            db.AddInParam("preprice", 1);
            db.AddInParam("upperlimit", 0);
            db.AddInParam("aplimit", 0);
            db.AddInParam("Rdate", 0);
            db.AddInParam("deleted", 0);
            db.AddInParam("BankAcount", "");
            db.AddInParam("Email", "");
            db.AddInParam("ETypeID", "");
            db.AddInParam("isWeiWai", 0);
            db.AddInParam("AttnID", "");
            db.AddInParam("TaxRegNum", "");
            db.AddInParam("Mobile", rtnStore.Tel);
            db.AddInParam("SettleMode", 1);
            db.AddInParam("Comment1", "");
            db.AddInParam("Comment2", "");
            db.AddInParam("Comment3", "");
            db.AddInParam("Comment4", "");
            db.AddInParam("Comment5", "");
            db.AddInParam("Comment6", "");
            db.AddInParam("Comment7", "");
            db.AddInParam("Comment8", "");
            db.AddInParam("bQuality", 0);
            db.AddInParam("InputNo", "会计主管");

            // The output and return parameters must be registered before ExecScalarByProc so their
            // values can be read after it. NewTypeID allows up to 4000 characters and ErrMsg up to
            // 500.
            db.AddOutParam("NewTypeID", DbType.String, 4000);
            db.AddOutParam("ErrMsg", DbType.String, 500);
            db.AddReturnParam();
            db.ExecScalarByProc(procName);
            string newTypeID = db.GetOutParamValue<string>("NewTypeID");
            string errMsg = db.GetOutParamValue<string>("ErrMsg");
            int nRet = db.GetReturnValue<int>();

            // The return code is checked first. For example, -9 maps to the duplicate code or name
            // message. Codes with no case, such as -6 or -7, fall to the generic failure text, and
            // ErrMsg is not used on this path.
            if (nRet != 0)
            {
                string err = "";
                switch (nRet)
                {
                    case -1:
                        err = "P_BAS_IntToStr 失败";
                        break;
                    case -2:
                        err = "有相关数据存在";
                        break;
                    case -3:
                        err = "parid 不存在";
                        break;
                    case -4:
                        err = "记录已存在";
                        break;
                    case -5:
                        err = "已经开账，不能修改应收应付";
                        break;
                    case -8:
                        err = "已经过账不能再分类";
                        break;
                    case -9:
                        err = "编号或名称重复";
                        break;
                    default:
                        err = "新增往来单位失败";
                        break;
                }
                throw new Exception(err);
            }
            // A zero return with no NewTypeID throws with the order ID. The message uses ErrMsg
            // when the procedure supplied one and otherwise the generic text.
            if (string.IsNullOrEmpty(newTypeID))
            {
                throw new Exception("单号【" + order.orderID + "】" + (errMsg ?? "新增往来单位失败"));
            }
            // Single quotes are doubled so the ID fits inside the SQL string literal. For example,
            // ab'c becomes 'ab''c'.
            rtnStore.ErpId = db.GetString("select rec from btype where typeid='" + newTypeID.Replace("'", "''") + "'");
            // An empty rec means no btype row matched the new type ID, which also throws.
            if (string.IsNullOrEmpty(rtnStore.ErpId))
                throw new Exception("单号【" + order.orderID + "】" + "往来单位不存在");
            return rtnStore;

        }
    }
}
