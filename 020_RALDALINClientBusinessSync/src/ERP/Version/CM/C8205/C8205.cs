/*
 * Declares fourteen classes deriving from the same-named C9205 classes, and only Customer adds
 * code. Its AddBtype override creates a trading-partner record for an order's store by calling the
 * stored procedure P_Bas_InsertB. It then looks up the new row's rec in btype and stores it in the
 * StoreModel's ErpId. The parent id comes from configuration when one is set. Each failure throws
 * an Exception rather than returning null: a nonzero procedure return code, an empty new type id,
 * or no matching rec.
 */
using System;
using System.Linq;
using System.Text;
using RALDALIN.Client.Business.Sync.ERP.Version.CM;
using System.Data;
using RALDALIN.Client.Infrastructure.DataBase;
using RALDALIN.Client.Model;
using RALDALIN.Client.Model.APIResult;
using RALDALIN.Client.Infrastructure.Extension;
using RALDALIN.Client.Business.Sync.Utils;

namespace RALDALIN.Client.Business.Sync.ERP.Version.CM.C8205
{
    public class ABill : ERP.Version.CM.C9205.ABill
    {
    }

    public class AType : ERP.Version.CM.C9205.AType
    {
    }

    public class Buy : ERP.Version.CM.C9205.Buy
    {
    }

    public class Config : ERP.Version.CM.C9205.Config
    {
    }

    public class Customer : ERP.Version.CM.C9205.Customer
    {
        /// <summary>
        /// 新增客户
        /// </summary>
        public override StoreModel AddBtype(IDataBase db, RaldalinConfig config, OrderIndexResult order, StoreModel rtnStore)
        {
            string proName = "P_Bas_InsertB";
            // The parent id defaults to "00000" and is replaced only by a non-empty
            // CM_DEFAULT_PARID entry in config.ExtInfo. For example, an entry with KeyValue
            // "00012" makes Parid "00012". A null config, an empty ExtInfo, a missing entry or an
            // empty KeyValue all keep "00000".
            string dbParid = "00000";
            if (config != null && config.ExtInfo != null && config.ExtInfo.Count > 0)
            {
                // Find returns the first entry whose KeyWord matches, so if the list holds
                // duplicates the earliest one wins.
                RaldalinExtConfig dbCar = config.ExtInfo.Find(x => x.KeyWord == EnumIdentification.CM_DEFAULT_PARID.ToString());
                if (dbCar != null && !string.IsNullOrEmpty(dbCar.KeyValue))
                {
                    dbParid = dbCar.KeyValue;
                }
            }
            // The store name fills FullName and Name, and through PinyinHelper it also fills
            // namepy. The store number becomes UserCode, the order's addAddr becomes
            // TelAndAddress, and the store's Tel becomes Mobile. Every other field is sent as an
            // empty string or a fixed number.
            db.AddInParam("Parid", dbParid);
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
            // NewTypeID and ErrMsg are output parameters sized 4000 and 500. AddReturnParam
            // registers the procedure's return code so it can be read after execution.
            db.AddOutParam("NewTypeID", DbType.String, 4000);
            db.AddOutParam("ErrMsg", DbType.String, 500);
            db.AddReturnParam();
            db.ExecScalarByProc(proName);
            string newTypeID = db.GetOutParamValue<string>("NewTypeID");
            string errMsg = db.GetOutParamValue<string>("ErrMsg");
            // The return code is checked before NewTypeID. A nonzero code therefore throws its
            // mapped message and never reaches the btype lookup.
            int resultCode = db.GetReturnValue<int>();
            if (resultCode != 0)
            {
                string errResult = "";
                // Each listed negative code maps to a fixed message. Any other nonzero value,
                // positive or negative, falls to the default message.
                switch (resultCode)
                {
                    case -1:
                        errResult = "P_BAS_IntToStr 失败";
                        break;
                    case -2:
                        errResult = "有相关数据存在";
                        break;
                    case -3:
                        errResult = "parid 不存在";
                        break;
                    case -4:
                        errResult = "记录已存在";
                        break;
                    case -5:
                        errResult = "已经开账，不能修改应收应付";
                        break;
                    case -8:
                        errResult = "已经过账不能再分类";
                        break;
                    case -9:
                        errResult = "编号或名称重复";
                        break;
                    default:
                        errResult = "新增往来单位失败";
                        break;
                }
                throw new Exception(errResult);
            }
            if (string.IsNullOrEmpty(newTypeID))
            {
                // A zero return code with an empty NewTypeID still fails. The message names the
                // order id and appends ErrMsg, using the default text only when ErrMsg is null; an
                // empty ErrMsg leaves just the order-id prefix.
                throw new Exception("单号【" + order.orderID + "】" + (errMsg ?? "新增往来单位失败"));
            }
            // The new type id is turned into the btype row's rec, which becomes ErpId. An empty
            // lookup result throws with the order id.
            rtnStore.ErpId = db.GetString("select rec from btype where typeid='" + newTypeID + "'");
            if (string.IsNullOrEmpty(rtnStore.ErpId))
            {
                throw new Exception("单号【" + order.orderID + "】往来单位不存在");
            }
            return rtnStore;
        }
    }

    public class Customer2 : ERP.Version.CM.C9205.Customer2
    {
    }

    public class Order : ERP.Version.CM.C9205.Order
    {
    }

    public class OrderM2 : ERP.Version.CM.C9205.OrderM2
    {
    }

    public class Price : ERP.Version.CM.C9205.Price
    {
    }

    public class Price3 : ERP.Version.CM.C9205.Price3
    {
    }

    public class Product : ERP.Version.CM.C9205.Product
    {
    }

    public class Product2 : ERP.Version.CM.C9205.Product2
    {
    }

    public class Stock : ERP.Version.CM.C9205.Stock
    {
    }

    public class WLZ : ERP.Version.CM.C9205.WLZ
    {
    }
}
