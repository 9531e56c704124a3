/*
 * Creates an ERP customer for an incoming order by calling p_hh_BasicInsertB with fixed defaults
 * plus the store's code, name, region and contact. It then reads back the new type id and looks up
 * its brec record id. AddBtype fills ErpId, ErpTypeId and addr on the StoreModel and ends by
 * calling AddBtypeContact. That call registers the contact and default address through
 * p_hh_BTypeAddrManage using the ErpTypeId just set, so it can only follow a successful insert.
 * Each failure is logged and then thrown as a CustomOrderException with code -1.
 */
using RALDALIN.Client.Business.Sync.CustomEx;
using RALDALIN.Client.Business.Sync.ERP.Version.HH;
using RALDALIN.Client.Business.Sync.ERP.Version.HH.V133;
using RALDALIN.Client.Business.Sync.Utils;
using RALDALIN.Client.Infrastructure;
using RALDALIN.Client.Infrastructure.DataBase;
using RALDALIN.Client.Model;
using RALDALIN.Client.Model.APIResult;
using RALDALIN.Client.Model.LANMENEX;
using System;
using System.Data;
using System.Linq;
using System.Text;


namespace RALDALIN.Client.Business.Sync.ERP.Version.HH.V162
{
    public class Customer : V133.Customer
    {
        public override StoreModel AddBtype(IDataBase db, RaldalinConfig config, OrderIndexResult order, StoreModel rtnStore)
        {
            // Parameters build up on db, so the fixed defaults, the store values and both output
            // parameters all go out in the one procedure call below.
            string sql = "p_hh_BasicInsertB";
            db.AddInParam("skqx", 0);
            db.AddInParam("skqxtype", 0);
            db.AddInParam("skqxmonthday", 31);
            db.AddInParam("changeday", 0);
            db.AddInParam("pricetype", 0);
            db.AddInParam("isstop", 0);
            db.AddInParam("ueruemode", 0);
            db.AddInParam("artotal00", 0);
            db.AddInParam("aptotal00", 0);
            db.AddInParam("yrtotal00", 0);
            db.AddInParam("yptotal00", 0);
            db.AddInParam("arup", 0);
            db.AddInParam("apup", 0);
            db.AddInParam("changerate", 100);
            // The parent id defaults to "00000" and is replaced only when getInsertCusParentId
            // returns a non-empty value.
            String parid = "00000";
            var sparid = getInsertCusParentId(config);
            parid = (sparid == null || string.IsNullOrEmpty(sparid)) ? parid : sparid;
            db.AddInParam("parid", parid);
            db.AddInParam("fullname", order.userName);
            db.AddInParam("usercode", rtnStore.storeNo);
            db.AddInParam("name", rtnStore.storeName);
            db.AddInParam("namepy", Utils.PinyinHelper.GetPYString(rtnStore.storeName));
            db.AddInParam("province", rtnStore.province ?? "");
            db.AddInParam("city", rtnStore.city ?? "");
            db.AddInParam("region", rtnStore.district ?? "");
            db.AddInParam("address", order.addAddr ?? "");
            db.AddInParam("areatypeid", "");
            db.AddInParam("comment", "");
            db.AddInParam("email", "");

            // Two 4000-character output parameters receive the new type id and any error text from
            // the procedure.
            db.AddOutParam("rlttypeid", DbType.String, 4000);
            db.AddOutParam("errorvalue", DbType.String, 4000);

            db.AddInParam("person2", "");
            db.AddInParam("definput", "");
            db.AddInParam("gatherbtypeid", "");
            db.AddInParam("bank", "");
            db.AddInParam("bankaccounts", "");
            db.AddInParam("taxno", "");
            db.AddInParam("tel", "");
            db.AddInParam("tel2", "");
            db.AddInParam("mophone", string.IsNullOrEmpty(rtnStore.Tel) ? "" : rtnStore.Tel);
            db.AddInParam("faxno", "");
            db.AddInParam("postcode", "");
            db.AddInParam("person", rtnStore.contacts ?? string.Empty);
            db.ExecScalarByProc(sql);
            var rlttypeid = db.GetOutParamValue<string>("rlttypeid");
            var errorvalue = db.GetOutParamValue<string>("errorvalue");

            // Parameters are cleared after the output values are read, so the insert's parameters
            // are not sent with the lookup query and the contact call that follow.
            db.ClearParam();

            // An empty rlttypeid means the insert failed. errorvalue becomes the message when
            // present, and a fixed default message is used otherwise.
            if (string.IsNullOrEmpty(rlttypeid))
            {
                var message = errorvalue ?? "新增客户失败";
                writeLog($"下载新客户", message);
                throw new CustomOrderException(message, -1);
            }

            // Single quotes in the id are doubled because it is put directly into the SQL text.
            rtnStore.ErpId = db.GetString("select brec from btype where btypeid='" + rlttypeid.Replace("'", "''") + "'");

            // If no brec is found for the returned type id, the whole operation is treated as
            // failed.
            if (string.IsNullOrEmpty(rtnStore.ErpId))
            {
                var message = "获取客户自增id失败，rlttypeid=" + rlttypeid;

                writeLog("下载新客户", message);
                throw new CustomOrderException(message, -1);
            }
            rtnStore.ErpTypeId = rlttypeid;
            // In effect addr always ends up equal to order.addAddr: it is replaced whenever it is
            // blank or different.
            if (string.IsNullOrWhiteSpace(rtnStore.addr) || !rtnStore.addr.Equals(order.addAddr))
            {
                rtnStore.addr = order.addAddr;
            }
            AddBtypeContact(db,rtnStore);

            return rtnStore;
        }

       

        /// <summary>
        /// Builds addrpcd from the longest unbroken start of province, city and district, joined by
        /// spaces. For example, province A, city B and an empty district give "A B". A blank
        /// province gives "" even when a city is set.
        /// </summary>
        protected void AddBtypeContact(IDataBase db,StoreModel rtnStore)
        {
            // Relies on ErpTypeId already being set by AddBtype. btypecontactid is passed empty
            // and defaddr as 1.
            db.AddInParam("btypeid", rtnStore.ErpTypeId);
            db.AddInParam("btypecontactid", "");
            db.AddInParam("btypecontactfullname", rtnStore.contacts ?? "");
            db.AddInParam("mobilephoneno", rtnStore.Tel ?? "");
            db.AddInParam("landlineno", "");
            db.AddInParam("email", "");
            string addrpcd = "";
            if (!string.IsNullOrWhiteSpace(rtnStore.province))
            {
                addrpcd = rtnStore.province;
                if (!string.IsNullOrWhiteSpace(rtnStore.city))
                {
                    addrpcd = rtnStore.province + " " + rtnStore.city;
                    if (!string.IsNullOrWhiteSpace(rtnStore.district))
                    {
                        addrpcd = rtnStore.province + " " + rtnStore.city + " " + rtnStore.district;
                    }
                }
            }
            db.AddInParam("addrpcd", addrpcd);
            db.AddInParam("detaileaddr", rtnStore.addr ?? "");
            db.AddInParam("defaddr", 1);
            db.AddInParam("ueruemode", 0);
            db.ExecScalarByProc("p_hh_BTypeAddrManage");
        }
    }
}
