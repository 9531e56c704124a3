/*
 * Adds an order's customer to the ERP as a business-partner row by executing the Gp_InsertB stored
 * procedure, then reads that row back and stores its Bid on the returned StoreModel as ErpId. The
 * installed Gp_InsertB may or may not declare @score_xs and @isdetail. The method therefore probes
 * sys.parameters for each and appends the matching argument text and parameter values only when
 * found. Parent, area type and clerk ids come from the GetEerpCustomerType, getInsertCusParentId,
 * getAreaTypeIdByRegionName and GetEtypeIdByEcshopClerkId lookups. Most other arguments are fixed
 * empty, zero or null defaults.
 */
using RALDALIN.Client.Business.Sync.Utils;
using RALDALIN.Client.Infrastructure.DataBase;
using RALDALIN.Client.Model;
using RALDALIN.Client.Model.APIResult;
using System;
using System.Data;

namespace RALDALIN.Client.Business.Sync.ERP.Version.V3.V3995
{
    /// <summary>
    /// Only AddBtype is overridden; all other members come from A8.V995.Customer.
    /// </summary>
    public class Customer: A8.V995.Customer
    {
        /// <summary>
        /// 将订单中的参保人员信息新增到业务往来中去
        /// </summary>
        public override StoreModel AddBtype(IDataBase db, RaldalinConfig config, OrderIndexResult order, StoreModel rtnStore) {
            // This query returns a row only when a stored procedure named Gp_InsertB declares
            // @score_xs. The resulting chkAdv flag gates both the eleven extra named arguments and
            // their eleven AddInParam calls, so those two lists must change together.
            string chkStr = @"SELECT 1 FROM sys.parameters p 
                            JOIN sys.objects o ON p.object_id = o.object_id
                            WHERE o.type = 'P' AND o.name = 'Gp_InsertB'
                            AND p.name = '@score_xs'; ";

            var chkAdv = db.GetBoolean(chkStr);
            // The same probe for @isdetail is independent of the first. The call can therefore
            // take any of four argument shapes: base only, base plus the score group, base plus
            // isdetail, or all three.
            string isdetailChk = @"SELECT 1 FROM sys.parameters p 
                            JOIN sys.objects o ON p.object_id = o.object_id
                            WHERE o.type = 'P' AND o.name = 'Gp_InsertB'
                            AND p.name = '@isdetail'; ";
            var ischkIsDetail = db.GetBoolean(isdetailChk);
            // This lookup and those at the head of the parameter block receive db and run before
            // any AddInParam call. None of them therefore executes while Gp_InsertB's parameters
            // are being gathered, and any new db lookup belongs above the first AddInParam as
            // well.
            string EtypeID = GetEtypeIdByEcshopClerkId(db, config, rtnStore);
            // Every named argument here is bound to a parameter of the same name added below. The
            // base list ends without a trailing comma because each optional group appended to it
            // starts with one.
            string sql = @"exec Gp_InsertB 
                        @Parid=@Parid,
                        @DbName=@DbName,
                        @UserCode=@UserCode,
                        @FullName=@FullName,
                        @Name=@Name,
                        @Area=@Area,
                        @TelAndAddress=@TelAndAddress,
                        @PostCode=@PostCode,
                        @Person=@Person,
                        @TaxNumber=@TaxNumber,
                        @bankandacount=@bankandacount,
                        @Artotal00=@Artotal00,
                        @Aptotal00=@Aptotal00,
                        @Comment=@Comment,
                        @Client=@Client,
                        @ARLimit=@ARLimit,
                        @ARLimitTime=@ARLimitTime,
                        @PaymentLTime=@PaymentLTime,
                        @Tel1=@Tel1,
                        @Tel2=@Tel2,
                        @Tel3=@Tel3,
                        @WWW=@WWW,
                        @Email=@Email,
                        @Fax=@Fax,
                        @Bank=@Bank,
                        @BankName=@BankName,
                        @LinkMan1=@LinkMan1,
                        @LinkSex1=@LinkSex1,
                        @LinkBirthDay1=@LinkBirthDay1,
                        @LinkJob1=@LinkJob1,
                        @LinkCall1=@LinkCall1,
                        @LinkTel1=@LinkTel1,
                        @LinkMobile1=@LinkMobile1,
                        @LinkEMail1=@LinkEMail1,
                        @LinkPost1=@LinkPost1,
                        @LinkAddress1=@LinkAddress1,
                        @LinkComment1=@LinkComment1,
                        @LinkMan2=@LinkMan2,
                        @LinkSex2=@LinkSex2,
                        @LinkBirthDay2=@LinkBirthDay2,
                        @LinkJob2=@LinkJob2,
                        @LinkCall2=@LinkCall2,
                        @LinkTel2=@LinkTel2,
                        @LinkMobile2=@LinkMobile2,
                        @LinkEMail2=@LinkEMail2,
                        @LinkPost2=@LinkPost2,
                        @LinkAddress2=@LinkAddress2,
                        @LinkComment2=@LinkComment2,
                        @CreateDate=@CreateDate,
                        @SaleZeKou=@SaleZeKou,
                        @BuyZeKou=@BuyZeKou,
                        @PyCode=@PyCode,
                        @Price=@Price,
                        @AreaTypeID=@AreaTypeID,
                        @ifStype=@ifStype,
                        @etypeid=@etypeid,
                        @buyprice=@buyprice,
                        @consignee=@consignee,
                        @consigneetel=@consigneetel,
                        @consigneeaddress=@consigneeaddress,
                        @valeditprice=@valeditprice,
                        @denominatedid=@denominatedid,
                        @backlimitday=@backlimitday,
                        @backpercent=@backpercent,
                        @cid=@cid,
                        @pricetrackenable=@pricetrackenable,
                        @cqdays=@cqdays,
                        @chkskmonthday=@chkskmonthday,
                        @skmonthday=@skmonthday,
                        @chkfkmonthday=@chkfkmonthday,
                        @fkmonthday=@fkmonthday,
                        @dzdays=@dzdays,
                        @dzwarningdays=@dzwarningdays,
                        @ckarlimittime=@ckarlimittime,
                        @ckpaymentltime=@ckpaymentltime,
                        @fkcqdays=@fkcqdays,
                        @fkdzdays=@fkdzdays,
                        @fkdzwarningdays=@fkdzwarningdays,
                        @iscarrier=@iscarrier,
                        @sheng=@sheng,
                        @shi=@shi,
                        @xian=@xian,
                        @blevel=@blevel,
                        @isusebrandartype=@isusebrandartype,
                        @skmonth=@skmonth,
                        @skday=@skday,
                        @skdzdayflag=@skdzdayflag,
                        @fkmonth=@fkmonth,
                        @fkday=@fkday,
                        @fkdzdayflag=@fkdzdayflag,
                        @skcyjartime=@skcyjartime,
                        @fkcyjaptime=@fkcyjaptime
                        ";

            // The eleven arguments starting with @score_xs are sent only to procedures that passed
            // the first probe.
            if (chkAdv) {
                sql += @",
                        @score_xs=@score_xs,
                        @ifscore=@ifscore,
                        @score_day=@score_day,
                        @ifmonthday3=@ifmonthday3,
                        @monthday3_1=@monthday3_1,
                        @monthday3_2=@monthday3_2,
                        @monthday3_3=@monthday3_3,
                        @dz_skday=@dz_skday,
                        @skczjartime=@skczjartime,
                        @skweek=@skweek,
                        @skczday=@skczday";
            }
            // @isdetail is appended last, after the score group when both are present.
            if (ischkIsDetail) {
                sql += @",
                        @isdetail=@isdetail";
            }

            // The parent id is resolved by priority: the customer type's BtypeID, then the
            // configured parent, then 00001. With no matching customer type and a configured
            // parent of 00003, Parid is 00003; a null at both levels leaves 00001. The ?? chain
            // skips only nulls, so an empty BtypeID is still chosen and is then replaced with
            // 00001 when the parameter is added.
            string Parid = "00001";
            // rtnStore is dereferenced here, in the region lookup and for Tel1, so a null store
            // throws before Gp_InsertB runs.
            var eerpCustomerType = GetEerpCustomerType(db, config, rtnStore.storeTypeId);
            string customerParent = getInsertCusParentId(config);
            string areaTypeIdByName = getAreaTypeIdByRegionName(db, rtnStore.regionName);
            Parid = eerpCustomerType?.BtypeID ?? customerParent ?? Parid;
            db.AddInParam("Parid", !string.IsNullOrWhiteSpace(Parid) ? Parid : "00001");
            db.AddInParam("DbName", "Btype");
            // The store number is sent as UserCode and is also the key the readback query uses to
            // find the inserted row.
            db.AddInParam("UserCode", rtnStore?.storeNo);
            // FullName is the order's userName, and PyCode further down is derived from the same
            // text with PinyinHelper.GetPYString.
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
            db.AddInParam("ARLimitTime", 9999);
            db.AddInParam("PaymentLTime", 9999);
            // Tel1 uses the store's Tel and falls back to the order's addMobile only when Tel is
            // null or empty.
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
            // CreateDate comes from the local clock of the process running the sync, not from the
            // database server.
            db.AddInParam("CreateDate", DateTime.Now);
            db.AddInParam("SaleZeKou", null);
            db.AddInParam("BuyZeKou", null);
            db.AddInParam("PyCode", PinyinHelper.GetPYString(order.userName));
            db.AddInParam("Price", "0");
            // A null area type id from the region-name lookup is sent as an empty string rather
            // than null.
            db.AddInParam("AreaTypeID", areaTypeIdByName ?? "");
            db.AddInParam("ifStype", 1);
            // The clerk id fetched before the argument list was built is passed here unchanged.
            db.AddInParam("etypeid", EtypeID);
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
            db.AddInParam("sheng", "");
            db.AddInParam("shi", "");
            db.AddInParam("xian", "");
            db.AddInParam("blevel", "");
            db.AddInParam("isusebrandartype", 0);
            db.AddInParam("skmonth", null);
            db.AddInParam("skday", null);
            db.AddInParam("skdzdayflag", "0");
            db.AddInParam("fkmonth", null);
            db.AddInParam("fkday", null);
            db.AddInParam("fkdzdayflag", "0");
            db.AddInParam("skcyjartime", "0");
            db.AddInParam("fkcyjaptime", "0");
            // These values mirror the argument text appended under the same chkAdv check. A named
            // argument without its matching AddInParam leaves an undeclared variable in the batch.
            // @score_xs is the only one in this group given a non-null value.
            if (chkAdv) {
                db.AddInParam("score_xs", 1);
                db.AddInParam("ifscore", null);
                db.AddInParam("score_day", null);
                db.AddInParam("ifmonthday3", null);
                db.AddInParam("monthday3_1", null);
                db.AddInParam("monthday3_2", null);
                db.AddInParam("monthday3_3", null);
                db.AddInParam("dz_skday", null);
                db.AddInParam("skczjartime", null);
                db.AddInParam("skweek", null);
                db.AddInParam("skczday", null);
            }
            if (ischkIsDetail) {
                // @isdetail is sent as the text True.
                db.AddInParam("isdetail", "True");
            }
            // Runs the assembled exec batch with the parameters added above.
            db.ExecSQL(sql);

            // Looks the new partner up again by UserCode, since nothing is read from the ExecSQL
            // call. The Bid column of that row becomes the store's ErpId.
            string sqlGetStore = $"SELECT * FROM BType where UserCode=@storeNo";
            db.AddInParam("storeNo", rtnStore?.storeNo);
            var db_store = db.GetDataRow(sqlGetStore);
            if(rtnStore != null) {
                rtnStore.ErpId = db_store["Bid"].ToString();
            }
            // Returns the same StoreModel instance that was passed in, now carrying ErpId.
            return rtnStore;
        }
    }
}
