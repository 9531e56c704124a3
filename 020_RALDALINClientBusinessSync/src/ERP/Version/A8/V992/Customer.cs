/*
 * Registers a mall store as an ERP customer, overriding the inherited V991 customer logic.
 * AddBtype first looks up a parent ID, an area type ID and a clerk ID. It then binds the named
 * parameters of Gp_InsertB, runs the procedure, and reads the new BType row back by UserCode so
 * the store carries its ERP Bid. The parent ID can come from GetEerpCustomerType, which matches
 * the store's type against the remote list from GetStoreTypeList. All helper lookups finish before
 * any insert parameter is bound.
 */
using RALDALIN.Client.Business.Sync.Utils;
using RALDALIN.Client.Infrastructure.DataBase;
using RALDALIN.Client.Infrastructure.Extension;
using RALDALIN.Client.Model;
using RALDALIN.Client.Model.APIResult;
using RALDALIN.SDK;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;

namespace RALDALIN.Client.Business.Sync.ERP.Version.A8.V992
{
    
    /// <summary>
    /// Reuses the inherited customer logic and overrides only the insert path and the type and area
    /// lookups.
    /// </summary>
    public class Customer : A8.V991.Customer
    {
        /// <summary>
        /// 添加企业客户
        /// </summary>
        /// <param name="db"></param>
        /// <param name="config"></param>
        /// <param name="order"></param>
        /// <param name="rtnStore"></param>
        /// <returns></returns>
        public override StoreModel AddBtype(IDataBase db, RaldalinConfig config, OrderIndexResult order, StoreModel rtnStore)
        {
            // The call names every argument, so each @name needs a matching AddInParam below, even
            // those passed as null or empty.
            string strSql = @"exec Gp_InsertB @Parid,@DbName,@UserCode,@FullName,@Name,@Area,
                         @TelAndAddress,@PostCode,@Person,@TaxNumber,@bankandacount,@Artotal00,@Aptotal00,@Comment,
                         @Client,@ARLimit,@ARLimitTime,@PaymentLTime,
                         @Tel1,@Tel2,@Tel3,@WWW,@Email,@Fax,@Bank,@BankName,@LinkMan1,@LinkSex1,@LinkBirthDay1,
                         @LinkJob1,@LinkCall1,@LinkTel1,@LinkMobile1,@LinkEMail1,@LinkPost1,@LinkAddress1,@LinkComment1,@LinkMan2,@LinkSex2,@LinkBirthDay2,
                         @LinkJob2,@LinkCall2,@LinkTel2,@LinkMobile2,@LinkEMail2,@LinkPost2,@LinkAddress2,
                         @LinkComment2,@CreateDate,@SaleZeKou,@BuyZeKou,@PyCode,@Price,@AreaTypeID,
                         @ifStype,@etypeid,@buyprice,@consignee,@consigneetel,@consigneeaddress,@valeditprice,@denominatedid,
                         @backlimitday,@backpercent,@cid,@pricetrackenable,@cqdays,@chkskmonthday,@skmonthday,
                         @chkfkmonthday,@fkmonthday, @dzdays,@dzwarningdays,@ckarlimittime,@ckpaymentltime,@fkcqdays,@fkdzdays,
                         @fkdzwarningdays,@iscarrier";             
            // Last fallback for the parent ID when neither an ERP type nor a configured parent ID
            // is found.
            string sBid = "00001";
            BtypeInfo customerType = GetEerpCustomerType(db, config, rtnStore.storeTypeId);
            string parentId = getInsertCusParentId(config);
            // Order of preference is the matched ERP type's BtypeID, then the configured parent
            // ID, then "00001"; ?? skips only nulls, so an empty string can still reach this
            // point.
            sBid = customerType?.BtypeID ?? parentId ?? sBid;
            //获取地区类型ID
            string areaTypeId =  getAreaTypeIdByRegionName(db, rtnStore.regionName);
            //获取业务员ID
            string etypeid = GetEtypeIdByEcshopClerkId(db, config, rtnStore);
            // Catches the empty or blank case that ?? lets through: with no matched type and a
            // parent ID of "", sBid is "" and Parid becomes "00001".
            db.AddInParam("Parid", !string.IsNullOrWhiteSpace(sBid) ? sBid : "00001");
            db.AddInParam("DbName", "Btype");
            // UserCode is the key used after the insert to find the new row again.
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
            // Both limit times are sent as the double 9999, together with the ckarlimittime and
            // ckpaymentltime flags set further down.
            db.AddInParam("ARLimitTime", 9999d);
            db.AddInParam("PaymentLTime", 9999d);            
            // Uses the order's mobile only when the store phone is null or empty; a phone made
            // only of spaces is still kept.
            db.AddInParam("Tel1", string.IsNullOrEmpty(rtnStore.Tel)?order.addMobile: rtnStore.Tel);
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
            // Local machine time, not UTC.
            db.AddInParam("CreateDate", DateTime.Now);
            db.AddInParam("SaleZeKou", null);
            db.AddInParam("BuyZeKou", null);
            // The short code is built from the order's user name, the same value sent as FullName.
            db.AddInParam("PyCode", PinyinHelper.GetPYString(order.userName));
            db.AddInParam("Price", "0");
            // The lookup can return null, so it is turned into an empty string before binding.
            db.AddInParam("AreaTypeID", areaTypeId ?? "");
           
            db.AddInParam("ifStype", 1);
            db.AddInParam("etypeid", etypeid);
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
            db.AddInParam("LinkEMail1", null);
            db.ExecSQL(strSql);
            // Reads back the row the procedure just inserted, found by the same store number sent
            // as UserCode.
            string storeSql = "SELECT * FROM BType where UserCode=@storeNo";
            db.AddInParam("storeNo",rtnStore?.storeNo);
            var row = db.GetDataRow(storeSql);
            if (rtnStore!=null)
            {
                // Bid of the matched row becomes the store's ERP ID, which the caller gets back in
                // the returned store.
                rtnStore.ErpId = row["Bid"].ToString();
            }
            return rtnStore;
        }


        /// <summary>
        /// 获取A8C客户类型
        /// </summary>
        /// <param name="db"></param>
        /// <param name="raldalinConfig"></param>
        /// <param name="storeTypeId">商城客户类型ID</param>
        /// <returns></returns>
        public virtual BtypeInfo GetEerpCustomerType(IDataBase db, RaldalinConfig raldalinConfig, string storeTypeId)
        {
            //商城客户对应ERP客户有分类设置中客户类型
            bool isUserContactType = raldalinConfig.ExtInfo?.Find(x => x.KeyWord == EnumIdentification.商城客户对应ERP的联系人类型.ToString())?.KeyValue?
                .ToBoolean(false) == true;
            // The feature is off unless the extension entry exists and parses as true;
            // ToBoolean(false) plus == true makes a missing entry or bad value count as false.
            if (!isUserContactType) { return null; }
            //传入客户类型ID为空
            if (storeTypeId.IsNullOrWhiteSpace()) { return null; }
            //获取当前客户所属客户类型名称
            string FullName = GetStoreTypeList(db, raldalinConfig)?.FirstOrDefault(t => t.storeTypeID.ToString() == storeTypeId)?.storeTypeName ?? "";
            //当前客户所属客户类型为空
            if (FullName.IsNullOrEmpty()) { return null; }
            // Searches BType by full name, so a store type called "VIP" only resolves when an ERP
            // row has FullName "VIP"; typeid is returned as BtypeID, which becomes the parent ID
            // in AddBtype.
            db.AddInParam("FullName",FullName);
            return db.GetEntity<BtypeInfo>(@" select b.typeid as btypeid,b.denominatedid as btypeid2,b.usercode as busercode,b.fullname as bfullname,b.soncount,b.parid,b.bid as Brec,b.etypeid from  btype b where  b.FullName=@FullName ");
        }

        /// <summary>
        /// 获取商城综合结算类型（客户类型）
        /// </summary>
        /// <param name="db"></param>
        /// <param name="raldalinConfig"></param>
        /// <returns></returns>
        public virtual List<StoreTypeList> GetStoreTypeList(IDataBase db, RaldalinConfig raldalinConfig)
        {
            // Starts empty so that callers get a list instead of null when the service gives no
            // usable result.
            List<StoreTypeList> results = new List<StoreTypeList>();
            // Each call fetches the store type list from the remote mall service using the shop's
            // secret, token and shop ID; nothing is cached.
            CoreAPIResult<PriceType> priceTypeResult = new RaldalinServiceAPI(raldalinConfig.appSecret, raldalinConfig.AccessToken, raldalinConfig.shopID).GetEcShopPriceType();
            // A null response, result or list all give the empty list.
            if (priceTypeResult == null || priceTypeResult.result == null || priceTypeResult.result.storeTypeList == null) { return results; }
            results = priceTypeResult.result.storeTypeList;
            return results;
        }


        /// <summary>
        /// 根据省市区县地区名称获取地区类型标识
        /// </summary>
        /// <param name="db"></param>
        /// <param name="regionName"></param>
        /// <returns></returns>
        public virtual string getAreaTypeIdByRegionName(IDataBase db, string regionName)
        {
            // Blank names skip the query and return an empty string.
            if (regionName.IsNullOrWhiteSpace()) { return string.Empty; }
            db.AddInParam("regionName", regionName);
            // Only non-deleted AreaType rows whose sonnum and soncount are both 0 match.
            var row = db.GetString($"select typeId from AreaType where FullName=@regionName and deleted=0  and sonnum=0 and soncount=0");
            return row;
        }


    }
}
