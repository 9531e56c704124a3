/*
 * Creates an ERP btype record for a store by calling stored procedure Gp_InsertB. Most columns get
 * fixed defaults, while code, name, pinyin, address and phone come from the store and order. The
 * procedure's output record number becomes the store's ErpId.
 */
using RALDALIN.Client.Model.APIResult;
using RALDALIN.Client.Model.APIParam;
using RALDALIN.Client.Model.QueryParam;
using System;
using System.Data;
using System.Transactions;
using RALDALIN.Client.Infrastructure.DataBase;
using RALDALIN.Client.Model;
using RALDALIN.Client.Infrastructure;
using RALDALIN.Client.Infrastructure.Config;
using RALDALIN.Client.Business.Sync.Utils;

namespace RALDALIN.Client.Business.Sync.ERP.Version.QFQX.QFQXII93
{
    public class Customer : Sync.ERP.Version.QF.QFIII92.Customer
    {
        public override StoreModel AddBtype(IDataBase db, RaldalinConfig config, OrderIndexResult order, StoreModel rtnStore)
        {
            // The parent ID defaults to "00000" unless the config gives a non-empty parent for new
            // customers.
            var parid = "00000";
            var erpParentId = getInsertCusParentId(config);
            parid = string.IsNullOrEmpty(erpParentId) == true ? parid : erpParentId;
            #region  column input
            //columns
            db.AddInParam("CurrIndexRec", 0);
            // One pinyin string fills both the PYZJM and WBZJM mnemonic columns.
            var pYZJM = PinyinHelper.GetPYString(rtnStore.storeName);
            db.AddInParam("Parid", parid);//上级id
            db.AddInParam("UserCode", rtnStore.storeNo);//编号
            db.AddInParam("FullName", rtnStore.storeName);//全称
            db.AddInParam("Name", rtnStore.storeName);//简称
            db.AddInParam("Area", 0);//地区
            // Address parts are concatenated with no separator: province P, city C, district D,
            // street S and address A give "PCDSA". A null part adds nothing.
            string contentAddress = order.addProvince + order.addCity + order.addDistrict + order.addStreet + order.addAddr;
            db.AddInParam("Address", contentAddress);//地址
            db.AddInParam("PostCode", "");//邮编
            db.AddInParam("Person", "");//联系人
            db.AddInParam("TaxNumber", "");//税号
            db.AddInParam("Bank", "");//开户行
            db.AddInParam("Account", "");//帐号
            db.AddInParam("CreditCount", 0);//信用额度上限
            db.AddInParam("Artotal00", 0);//期初应有账款
            db.AddInParam("Aptotal00", 0);//期初应付账款
            db.AddInParam("Comment", "");//备注
            db.AddInParam("PYZJM", pYZJM);//拼音助记码
            db.AddInParam("PriceMode", 0);//价格方式
            db.AddInParam("FirstCheck", 0);//检查首款
            db.AddInParam("CreditDays", 0);//信用额度天数
            db.AddInParam("UnitType", 0);//类型
            db.AddInParam("Email", "");//EMail
            db.AddInParam("Fax", "");//传真
            db.AddInParam("ID_Card", "");//身份证号
            db.AddInParam("LinkPhone", string.IsNullOrEmpty(rtnStore.Tel) == true ? "" : rtnStore.Tel);//商业联系电话
            db.AddInParam("corporation", "");//法人代表
            db.AddInParam("ProjectType", 0);//项目类型 0 无，1 GSP ， 2 GMP
            db.AddInParam("scope", "");//经营范围
            db.AddInParam("WBZJM", pYZJM);//五部助记码
            db.AddInParam("sendway", "");//发运方式
            // TypeID and nrec are output parameters that the procedure fills; they are read back
            // after ExecProc.
            db.AddOutParam("TypeID", DbType.String, 25);
            db.AddOutParam("nrec", DbType.Int32, 11);
            db.AddInParam("erec", "");
            db.AddInParam("Flags", 0);
            db.AddInParam("ifStopSale", 0);
            db.AddInParam("GSPValidityPeriod", null);
            db.AddInParam("GMPGSPCode", "");
            db.AddInParam("YfQuota", 0);
            db.AddInParam("UserRec", 0);
            db.AddInParam("YsTotal00", 0);
            db.AddInParam("YFTotal00", 0);
            db.AddInParam("ckdz", "");
            db.AddInParam("WebUniCode", null);
            db.AddInParam("JSBrec", 0);
            db.AddInParam("ckdz2", "");
            db.AddInParam("ckdz3", "");
            db.ExecProc("Gp_InsertB");

            var Typeid = db.GetOutParamValue<string>("TypeID");
            int Nrec = db.GetOutParamValue<int>("nrec");
            // Parameters are cleared after the outputs are read, so later calls on the same db
            // object start with an empty parameter list.
            db.ClearParam();
            // A non-positive record number is treated as a failed insert. Null is returned and
            // rtnStore is left unchanged.
            if (Nrec <= 0)
            {
                return null;
            }
            // Only the numeric record number is stored; the returned TypeID is not used.
            rtnStore.ErpId = Nrec.ToString();
            return rtnStore;
            #endregion
        }
    }
}
