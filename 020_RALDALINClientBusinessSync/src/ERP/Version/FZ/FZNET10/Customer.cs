/*
 * Extends the FZNET97 customer logic for FZNET10. AddBtype creates an ERP customer (btype) from an
 * order through the FzInsertB procedure, then reads back its Rec into rtnStore.ErpId. Three
 * lookups find an existing undeleted customer by phone, exact full name or user code. Each method
 * binds named parameters on the caller's IDataBase before running its SQL. The lookups return a
 * single BtypeInfo whose employee, branch and department ids are empty strings.
 */
using RALDALIN.Client.Business.Sync;
using RALDALIN.Client.Business.Sync.ERP.Version.FZ.FZNET97;
using RALDALIN.Client.Business.Sync.MyDBHelper;
using RALDALIN.Client.Business.Sync.Utils;
using RALDALIN.Client.Infrastructure;
using RALDALIN.Client.Infrastructure.DataBase;
using RALDALIN.Client.Infrastructure.Extension;
using RALDALIN.Client.Model;
using RALDALIN.Client.Model.APIResult;
using System;
using System.Data;

namespace RALDALIN.Client.Business.Sync.ERP.Version.FZ.FZNET10
{
	  public class Customer : FZNET97.Customer
    {
        #region 客户

        #region 方法

        #region 添加客户

        /// <summary>
        /// 添加客户
        /// </summary>
        public override StoreModel AddBtype(IDataBase db, RaldalinConfig config, OrderIndexResult order, StoreModel rtnStore)
        {

            // FzInsertB receives its arguments by position, so this list must follow the
            // procedure's parameter order, and each name here needs a matching AddInParam below.
            string sql = @"exec FzInsertB @parid,@FullName,@UserCode,@Name,@NamePy,@Address,@Tel1,@Tel2,@netAddress,
	                                        @Email,@FaxNo,@PostCode,@Person,@Bank,@Account,@BarterRate,@BarterTerm,@usertype,
	                                        @discount,@CanChang,@IniChang,@TaxNo,@Comment,@PriceChoose,@LimitBrow,@MarketDiscount,
	                                        @CheckAndAccept,@ArUp,@ApUp,@ifSubstitute,@DiscountChoose,@BuyPricetype,@SalePriceid,@discountid,
	                                        @MarketDiscountID,@TaxRate,@BranchID,@OpID,@Days,@InRate,@OutRate,@MaxDays,@RateFlag,@Custom1,@Custom2,@Custom3,
	                                        @Custom4,@Custom5,@Stop,@Personb,@Personc,@Telb,@Telc,@wuliu,@shzq,@jzzq,@monthday,@zctype,
	                                        @wxgzh,@zfbzh,@yyzzh,@bankperson,@sjr,@area,@brandcal,@buyday,@etypeid ";
            string parid = "00002";
            // The parent id comes from getInsertCusParentId(config) when that returns a non-empty
            // value; otherwise the built-in default is kept.
            string p = getInsertCusParentId(config);
            parid = string.IsNullOrEmpty(p) ? parid : p;
            db.AddInParam("parid", parid);
            db.AddInParam("FullName", order.userName);
            // The order's user name fills both FullName and Name, and NamePy holds its uppercased
            // pinyin from PinyinHelper.
            db.AddInParam("UserCode", rtnStore?.storeNo);
            db.AddInParam("Name", order.userName);
            db.AddInParam("NamePy", PinyinHelper.GetPYString(order.userName).ToUpper());
            db.AddInParam("Address", order.addAddr);
            // The store's own phone is preferred; the order's mobile is used only when
            // rtnStore.Tel is null or empty.
            db.AddInParam("Tel1", string.IsNullOrEmpty(rtnStore.Tel) ? order.addMobile : rtnStore.Tel);
            // The remaining parameters are fixed defaults for every customer created this way,
            // apart from Comment, which marks the record as a shop customer.
            db.AddInParam("Tel2", "");
            db.AddInParam("netAddress", "");
            db.AddInParam("Email", "");
            db.AddInParam("FaxNo", "");
            db.AddInParam("PostCode", "");
            db.AddInParam("Person", "");
            db.AddInParam("Bank", "");
            db.AddInParam("Account", "");
            db.AddInParam("BarterRate", 0);
            db.AddInParam("BarterTerm", 0);
            db.AddInParam("usertype", "2");
            db.AddInParam("discount", 0);
            db.AddInParam("CanChang", 1);
            db.AddInParam("IniChang", 0);
            db.AddInParam("TaxNo", "");
            db.AddInParam("Comment", "商城客户");
            db.AddInParam("PriceChoose", 0);
            db.AddInParam("LimitBrow", 0);
            db.AddInParam("MarketDiscount", 0);
            db.AddInParam("CheckAndAccept", 0);
            db.AddInParam("ArUp", 0);
            db.AddInParam("ApUp", 0);
            db.AddInParam("ifSubstitute", 0);
            db.AddInParam("DiscountChoose", 0);
            db.AddInParam("BuyPricetype", "");
            db.AddInParam("SalePriceid", "");
            db.AddInParam("discountid", "");
            db.AddInParam("MarketDiscountID", "");
            db.AddInParam("TaxRate", 0);
            db.AddInParam("BranchID", "00001");
            db.AddInParam("OpID", 0);
            db.AddInParam("Days", 0);
            db.AddInParam("InRate", 0);
            db.AddInParam("OutRate", 0);
            db.AddInParam("MaxDays", 0);
            db.AddInParam("RateFlag", 0);
            db.AddInParam("Custom1", "");
            db.AddInParam("Custom2", "");
            db.AddInParam("Custom3", "");
            db.AddInParam("Custom4", "");
            db.AddInParam("Custom5", "");
            db.AddInParam("Stop", 0);
            db.AddInParam("Personb", "");
            db.AddInParam("Personc", "");
            db.AddInParam("Telb", "");
            db.AddInParam("Telc", "");
            db.AddInParam("wuliu", "");
            db.AddInParam("shzq", 0);
            db.AddInParam("jzzq", 0);
            db.AddInParam("monthday", 1);
            db.AddInParam("zctype", 0);
            db.AddInParam("wxgzh", "");
            db.AddInParam("zfbzh", "");
            db.AddInParam("yyzzh", "");
            db.AddInParam("bankperson", "");
            db.AddInParam("sjr", "");
            db.AddInParam("area", "");
            db.AddInParam("brandcal", 0);
            db.AddInParam("buyday", 0);
            db.AddInParam("etypeid", "");
            db.ExecSQL(sql);
            #region 获取电商客户ID

            // The new customer is found again by its UserCode, which was set from
            // rtnStore.storeNo, to learn the Rec the procedure assigned.
            string getCusIDStr = @"SELECT Rec FROM BType where UserCode=@storeNo";
            db.AddInParam("storeNo", rtnStore.storeNo);
            DataRow ecCfg = db.GetDataRow(getCusIDStr);
            // If no row matches, ErpId keeps whatever value rtnStore already had.
            if (ecCfg != null)
                rtnStore.ErpId = ecCfg["Rec"].ToString();

            #endregion


            return rtnStore;

        }
        #endregion

        #region 查询数据库
        #region 根据手机号查询ERP客户信息
        /// <summary>
        /// 根据手机号查询ERP客户信息
        /// </summary>
        public override BtypeInfo GetErpBtypeByEcshopMobile(IDataBase db, int shopId, string mobile)
        {
            // Only undeleted leaf customers count; either phone column may match, and TOP 1 with no
            // ORDER BY picks any one match.
            string sql = @"SELECT TOP 1 b.typeid as btypeid,b.usercode as busercode,b.fullname as bfullname,b.soncount,b.parid,b.Rec as Brec,'' as etypeid,
                      '' as STypeID,'' as DtypeID 
                      FROM btype b
                      WHERE b.Deleted=0 and b.sonnum=0 and (b.Tel1=@Mobile OR b.Tel2=@Mobile) ";
            db.AddInParam("Mobile", mobile);
            return db.GetEntity<BtypeInfo>(sql);
        }
        #endregion
        #region 通过ERP客户名称查询ERP客户表

        public override BtypeInfo GetErpBtypeByName(IDataBase db, int shopId, string name)
        {
            // Unlike the phone lookup there is no sonnum filter, so any undeleted row with exactly
            // this full name qualifies. TOP 1 without ORDER BY picks one of several matches.
            string sql = @"SELECT TOP 1 b.typeid as btypeid,b.usercode as busercode,b.fullname as bfullname,b.soncount,b.parid,b.Rec as Brec,'' as etypeid,
                      '' as STypeID,'' as DtypeID 
                      FROM btype b
                    WHERE b.Deleted=0 and b.FullName = @FullName ;";
            db.AddInParam("FullName", name);
            return db.GetEntity<BtypeInfo>(sql);
        }
        #endregion

        #region 通过ERP客户编号查询ERP客户表
        public override BtypeInfo GetErpBtypeByUserCode(IDataBase db, int shopId, string userCode)
        {
            // Matches userCode exactly among undeleted rows. The empty id columns keep the result
            // shape identical to the other lookups.
            string sql = @"SELECT TOP 1 b.typeid as btypeid,b.usercode as busercode,b.fullname as bfullname,b.soncount,b.parid,b.Rec as Brec,'' as etypeid,
                      '' as STypeID,'' as DtypeID 
                      FROM btype b
                     WHERE b.Deleted=0 and b.userCode=@userCode ";
            db.AddInParam("userCode", userCode);
            return db.GetEntity<BtypeInfo>(sql);
        }

        #endregion
        #endregion
        #endregion

        #endregion
    }
}
