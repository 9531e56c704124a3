/*
 * Registers an e-commerce store as a new ERP customer record and returns the store with its new
 * ERP id filled in. AddBtype builds a long parameter set for the stored procedure Gp_InsertB from
 * the order's buyer and address data and the store's number, phone, type and region, and runs it.
 * It then reads the inserted row back by its user code to get the Bid. Each query's parameters are
 * added to the shared db object right before the call that runs that query, so the insert's
 * parameters must all be set before ExecSQL.
 */
using RALDALIN.Client.Infrastructure.DataBase;
using RALDALIN.Client.Model;
using RALDALIN.Client.Model.APIResult;
using System;

namespace RALDALIN.Client.Business.Sync.ERP.Version.A8.V995
{
    /// <summary>
    /// Keeps the rest of the V993 customer behaviour and replaces only how a new customer is
    /// inserted for this version.
    /// </summary>
    public class Customer : V993.Customer
    {
        /// <summary>
        /// The order supplies the buyer name, address, phone and region fields, and rtnStore
        /// supplies the user code, phone, store type and region name; rtnStore is updated in place
        /// and also returned.
        /// </summary>
        public override StoreModel AddBtype(IDataBase db, RaldalinConfig config, OrderIndexResult order, StoreModel rtnStore)
        {

            string strsql = @"exec Gp_InsertB @Parid,@DbName,@UserCode,@FullName,@Name,@Area,
                         @TelAndAddress,@PostCode,@Person,@TaxNumber,@bankandacount,@Artotal00,@Aptotal00,@Comment,
                         @Client,@ARLimit,@ARLimitTime,@PaymentLTime,
                         @Tel1,@Tel2,@Tel3,@WWW,@Email,@Fax,@Bank,@BankName,@LinkMan1,@LinkSex1,@LinkBirthDay1,
                         @LinkJob1,@LinkCall1,@LinkTel1,@LinkMobile1,@LinkEMail1,@LinkPost1,@LinkAddress1,@LinkComment1,@LinkMan2,@LinkSex2,@LinkBirthDay2,
                         @LinkJob2,@LinkCall2,@LinkTel2,@LinkMobile2,@LinkEMail2,@LinkPost2,@LinkAddress2,
                         @LinkComment2,@CreateDate,@SaleZeKou,@BuyZeKou,@PyCode,@Price,@AreaTypeID,
                         @ifStype,@etypeid,@buyprice,@consignee,@consigneetel,@consigneeaddress,@valeditprice,@denominatedid,
                         @backlimitday,@backpercent,@cid,@pricetrackenable,@cqdays,@chkskmonthday,@skmonthday,
                         @chkfkmonthday,@fkmonthday, @dzdays,@dzwarningdays,@ckarlimittime,@ckpaymentltime,@fkcqdays,@fkdzdays,
                         @fkdzwarningdays,@iscarrier,
                        @sheng,
                        @shi,
                        @xian,
                        @blevel,
                        @isusebrandartype,
                        @skmonth,
                        @skday,
                        @skdzdayflag,
                        @fkmonth,
                        @fkday,
                        @fkdzdayflag,
                        @skcyjartime,
                        @fkcyjaptime
                        ";
            // Last-resort parent id for the new customer, used when neither the store-type mapping
            // nor the config supplies one.
            var erpStandardType = "00001";

            // Looks up the ERP customer type mapped to the store's type; if it is null, the parent
            // id comes from the config or the default.
            var eerpCusType = GetEerpCustomerType(db, config, rtnStore.storeTypeId);
            var erpParentCusType = getInsertCusParentId(config);

            var erpAreaType = getAreaTypeIdByRegionName(db, rtnStore.regionName);
            // The first non-null value wins: the mapped type's BtypeID, then the configured parent
            // id, then "00001". For example, no mapped type and a config value of null gives
            // "00001".
            erpStandardType =  eerpCusType?.BtypeID ?? erpParentCusType ?? erpStandardType;

            // The ERP employee linked to the store's shop clerk; it is passed below as etypeid.
            var distributorCode = GetEtypeIdByEcshopClerkId(db, config, rtnStore);
            // A second fallback covers a non-null but blank value from the chain above. For
            // example, a config parent id of "" passes the ?? chain, but it is replaced here by
            // "00001".
            db.AddInParam("Parid", !string.IsNullOrWhiteSpace(erpStandardType)? erpStandardType : "00001");
            db.AddInParam("DbName", "Btype");
            // The store number becomes the customer's UserCode, and the read-back query after the
            // insert finds the row by this same value.
            db.AddInParam("UserCode", rtnStore?.storeNo);
            db.AddInParam("FullName", order.userName);
            db.AddInParam("Name", "");
            db.AddInParam("Area", "");
            db.AddInParam("TelAndAddress", order.addAddr);
            db.AddInParam("PostCode", "");
            db.AddInParam("Person", "");
            db.AddInParam("TaxNumber", "");
            db.AddInParam("bankandacount", "");
            db.AddInParam("Artotal00", 0);
            db.AddInParam("Aptotal00", 0);
            db.AddInParam("Comment", "商城客户");
            db.AddInParam("Client", 1);
            db.AddInParam("ARLimit", null);
            // Fixed values are sent for both time limits rather than anything derived from the
            // store.
            db.AddInParam("ARLimitTime", 9999d);
            db.AddInParam("PaymentLTime", 9999d);
            // Uses the store's phone when it has one; otherwise it uses the mobile number given on
            // the order.
            db.AddInParam("Tel1", string.IsNullOrEmpty(rtnStore.Tel) ? order.addMobile : rtnStore.Tel);
            db.AddInParam("Tel2", "");
            db.AddInParam("Tel3", "");
            db.AddInParam("WWW", "");
            db.AddInParam("Email", "");
            db.AddInParam("Fax", "");
            db.AddInParam("Bank", "");
            db.AddInParam("BankName", "");
            db.AddInParam("LinkMan1", null);
            db.AddInParam("LinkSex1", 1);
            db.AddInParam("LinkBirthDay1", "1980-01-01 00:00:00");
            db.AddInParam("LinkJob1", null);
            db.AddInParam("LinkCall1", null);
            db.AddInParam("LinkTel1", null);
            db.AddInParam("LinkMobile1", null);
            db.AddInParam("LinkEMail1", null);
            db.AddInParam("LinkPost1", null);
            db.AddInParam("LinkAddress1", null);
            db.AddInParam("LinkComment1", null);
            db.AddInParam("LinkMan2", null);
            db.AddInParam("LinkSex2", 1);
            db.AddInParam("LinkBirthDay2", "1980-01-01 00:00:00");
            db.AddInParam("LinkJob2", null);
            db.AddInParam("LinkCall2", null);
            db.AddInParam("LinkTel2", null);
            db.AddInParam("LinkMobile2", null);
            db.AddInParam("LinkEMail2", null);
            db.AddInParam("LinkPost2", null);
            db.AddInParam("LinkAddress2", null);
            db.AddInParam("LinkComment2", null);
            db.AddInParam("CreateDate", System.DateTime.Now);
            db.AddInParam("SaleZeKou", null);
            db.AddInParam("BuyZeKou", null);
            // The pinyin code is derived from the same buyer name that is stored as FullName.
            db.AddInParam("PyCode", Utils.PinyinHelper.GetPYString(order.userName));
            db.AddInParam("Price", "0");
            // An empty string is sent when no area type matches the region name, so the parameter
            // is never null.
            db.AddInParam("AreaTypeID", erpAreaType ?? "");
            db.AddInParam("ifStype", 1);
            db.AddInParam("etypeid", distributorCode);
            db.AddInParam("buyprice", "0");
            db.AddInParam("consignee", null);
            db.AddInParam("consigneetel", null);
            db.AddInParam("consigneeaddress", null);
            db.AddInParam("valeditprice", 0);
            db.AddInParam("denominatedid", "");
            db.AddInParam("backlimitday", 0);
            db.AddInParam("backpercent", 0);
            db.AddInParam("cid", null);
            db.AddInParam("pricetrackenable", 1);
            db.AddInParam("cqdays", null);
            db.AddInParam("chkskmonthday", 0);
            db.AddInParam("skmonthday", null);
            db.AddInParam("chkfkmonthday", 0);
            db.AddInParam("fkmonthday", null);
            db.AddInParam("dzdays", null);
            db.AddInParam("dzwarningdays", null);
            db.AddInParam("ckarlimittime", 1);
            db.AddInParam("ckpaymentltime", 1);
            db.AddInParam("fkcqdays", null);
            db.AddInParam("fkdzdays", null);
            db.AddInParam("fkdzwarningdays", null);
            db.AddInParam("iscarrier", 0);
            // Province, city and district come from the order's delivery address, not from the
            // store.
            db.AddInParam("sheng", order.addProvince);
            db.AddInParam("shi", order.addCity);
            db.AddInParam("xian", order.addDistrict);
            db.AddInParam("blevel", "");
            db.AddInParam("isusebrandartype", 0);
            db.AddInParam("skmonth", null);
            db.AddInParam("skday", null);
            db.AddInParam("skdzdayflag", "0");
            db.AddInParam("fkmonth", null);
            db.AddInParam("fkday", null);
            db.AddInParam("fkdzdayflag", "0");
            db.AddInParam("skcyjartime","0");
            db.AddInParam("fkcyjaptime", "0");
            db.ExecSQL(strsql);

            // Gp_InsertB does not hand back the new id here, so the row is re-read by the UserCode
            // that was just inserted.
            string getCustomerSql = "SELECT * FROM BType where UserCode=@storeNo";
            db.AddInParam("storeNo", rtnStore?.storeNo);
            var getCustomerRow = db.GetDataRow(getCustomerSql);
            if (rtnStore != null)
            {
                // Bid from the fetched row becomes the store's ErpId and is returned to the caller
                // for later linking.
                rtnStore.ErpId = getCustomerRow["Bid"].ToString();
            }
            return rtnStore;

        }
    }
}
