/*
 * Creates customers in the CMSQII accounting database through the RENMETRA SDK and looks up
 * existing customer (btype) rows for shop users. AddBtype builds a ParamCustomerAdd from the order
 * and the StoreModel, may place the customer under a parent class taken from the configuration,
 * and stores the returned numeric code as the store's ErpId. The lookups reach btype either
 * through RaldalinCustomerRelations, which links a shop plus store id or store number to a btype
 * Rec, or directly by mobile, full name or user code. Each lookup also returns the linked
 * employee's name and department through correlated subqueries.
 */
using RALDALIN.Client.Business.Sync.CustomEx;
using RALDALIN.Client.Business.Sync.ERP.Version.CM.CMSQIIV210;
using RALDALIN.Client.Business.Sync.Utils;
using RALDALIN.Client.Infrastructure.DataBase;
using RALDALIN.Client.Infrastructure.Extension;
using RALDALIN.Client.Model;
using RALDALIN.Client.Model.APIResult;
using RALDALIN.SDK.RENMETRA;
using RALDALIN.SDK.RENMETRA.ModelParam;
using RALDALIN.SDK.RENMETRA.ModelResult;
using System;
using System.Collections.Generic;
using System.Linq;

namespace RALDALIN.Client.Business.Sync.ERP.Version.CM.CMSQIIV228
{
    /// <summary>
    /// CMSQII账套(返回mall)
    /// </summary>
    public class Customer : CMSQIIV210.Customer
    {
        /// <summary>
        /// Returns the same rtnStore with ErpId filled in. It throws BusinessException when the SDK
        /// result code is zero or negative, so ErpId is never set on failure.
        /// </summary>
        public override StoreModel AddBtype(IDataBase db, RaldalinConfig cfg, OrderIndexResult order, StoreModel rtnStore)
        {
            #region 业务员
            BtypeInfo backTypeInfo = null;
            // The parent stays null, and the new customer gets an empty parent code and name,
            // unless cfg has an AccountingApplyDeptNo ExtInfo entry whose value is non-empty and
            // not "00000".
            if (cfg != null && cfg.ExtInfo != null && cfg.ExtInfo.Count > 0)
            {
                var transCfg = cfg.ExtInfo.Find(x => x.KeyWord == EnumIdentification.AccountingApplyDeptNo.ToString());
                if (transCfg != null)
                {
                    var value = transCfg.KeyValue;
                    if (!string.IsNullOrEmpty(value) && value != "00000")
                    {
                        db.AddInParam("typeId", value);
                        // The configured value is matched against Btype.typeId. Rec, UserCode and
                        // FullName are aliased to BtypeInfo property names.
                        backTypeInfo = db.GetEntity<BtypeInfo>(@"select Rec as Brec,UserCode as BUserCode,FullName as BFullName from Btype where typeId=@typeId");
                    }
                }
            }
            // The employee id for the new customer is resolved from the store and sent as etypeid.
            var etypId = GetEtypeIdByEcshopClerkId(db, cfg, rtnStore);
            #endregion
            // The address first turns each "&amp;" back into "&" and then escapes every "&", so
            // raw and already-escaped ampersands both end as one "&amp;". For example, "A&amp;B"
            // and "A&B" both become "A&amp;B", and a null address stays null. The store number
            // becomes the customer code, and the order's user name fills the full name and short
            // name and is passed through PinyinHelper.GetPYString for namepy.
            ParamCustomerAdd paramCustomerAdd = new ParamCustomerAdd()
            {
                parusercode = backTypeInfo?.BUserCode ?? "",
                parfullname = backTypeInfo?.BFullName ?? "",
                usercode = rtnStore.storeNo,
                fullname = order.userName,
                name = order.userName,
                namepy = PinyinHelper.GetPYString(order.userName),
                address = order.addAddr?.Replace("&amp;", "&").Replace("&", "&amp;"),
                person = "",
                attnid = "",
                mobile = rtnStore.Tel,
                tel = "",
                fax = "",
                arusercode = "",
                arfullname = "",
                eusercode = "",
                efullname = "",
                busercode = "",
                bfullname = "",
                arlimit = 0,
                //结算方式 --系统没有 
                preprice = 8,
                settlemode = "",
                rdate = 0,
                taxnumber = "",
                email = "",
                bank = "",
                postcode = "",
                bankaccount = "",
                taxregnumber = "",
                comment = "",
                comment1 = "",
                comment2 = "",
                comment3 = "",
                comment4 = "",
                comment5 = "",
                comment6 = "",
                comment7 = "",
                comment8 = "",
                inputno = "会计主管",
                deleted = 0,
                etypeid = etypId
            };
            //调用接口 添加客户
            var sqApiHelper = new RENMETRAApiHelper();
            // The SDK client is obtained from db and cfg, so it works against the same account set
            // that the lookups above read.
            var res = sqApiHelper.GetCMSQSDK(db, cfg).CustomerAdd(paramCustomerAdd);
            // A code of zero or below is failure. The exception carries the code, and its message
            // falls back to the first response entry's errormessage when message is null.
            if (res.code <= 0)
            {
                //添加客户失败
                throw new BusinessException(res.message ?? res.response[0].errormessage, res.code);
            }
            // On success the positive code itself becomes the ERP id in string form, so 1057
            // becomes "1057".
            rtnStore.ErpId = res.code.ToString();
            return rtnStore;
        }
        public override BtypeInfo GetErpBtypeByEcShopUserId(IDataBase db, int shopID, string userId)
        {
            // Only the first relation row for this shop and store id is followed. The btype must
            // be a leaf (sonnum=0) marked as client. Employee fields come from the leaf,
            // non-deleted employee whose typeid equals the customer's etypeid, so each subquery
            // yields NULL when no such employee exists.
            var sql = @"
                select typeid as btypeid,SettleBtypeId as btypeid2,usercode as busercode,fullname as bfullname,sonnum as soncount,parid,rec as Brec,etypeid,
                (select fullname as efullname from employee where typeid=etypeid and sonnum=0 and deleted=0) as efullname,
                (select usercode as efullname from employee where typeid=etypeid and sonnum=0 and deleted=0) as EUserCode,
                (select Department as DTypeId from employee where typeid=etypeid and sonnum=0 and deleted=0) as DTypeId

                from btype where
                Rec in (select top(1) ErpBtypeID from  RaldalinCustomerRelations where EcShopStoreID =@userId and shopID=@shopID ) and sonnum=0 and isclient = 1; ";
            db.AddInParam("userId", userId);
            db.AddInParam("shopID", shopID);
            return db.GetDataTable(sql).ToEntity<BtypeInfo>();
        }
        public override List<BtypeRelations> GetErpBtypeByEcShopUserIds(IDataBase db, int shopId, string userIds)
        {
            // A null, empty or blank input returns null rather than an empty list, so callers must
            // check for null.
            if (string.IsNullOrWhiteSpace(userIds))
            {
                return null;
            }

            // Ids are parsed to integers and inlined as literals in the IN list, so "12,34" gives
            // in(12,34); only shopID is passed as a parameter. Unlike the single-id lookup, rows
            // must be non-deleted but the client flag is not checked. EcShopStoreID is selected so
            // each row can be matched back to its user.
            List<int> ids = userIds.ToIntList(',', true);

            var sql = $@"select 
                                b.typeid as btypeId,
                                b.usercode as buserCode,
                                b.fullname as BFullName,
                                b.sonnum as Soncount,
                                b.parid,
                                b.rec as Brec,
                                b.EtypeID as EtypeID, 
                                qr.EcShopStoreID,
                            (select fullname as efullname from employee where typeid=b.EtypeID and sonnum=0 and deleted=0) as efullname,
                            (select Department as DTypeId from employee where typeid=b.EtypeID and sonnum=0 and deleted=0) as DTypeId 
                            from btype b
                            inner join RaldalinCustomerRelations qr on qr.ErpBtypeID=b.rec
                            where b.deleted=0 and b.sonnum=0 and qr.shopID=@shopID and qr.EcShopStoreID in({ids.ToJoinString(',')}) ";
            db.AddInParam("shopID", shopId);
            return db.GetEntityList<BtypeRelations>(sql);
        }
        public override BtypeInfo GetErpBtypeByEcShopUserCode(IDataBase db, int shopID, string userCode)
        {
            // This lookup matches the store number rather than the store id. The btype must be a
            // leaf, but neither the client flag nor the deleted state is checked, and no employee
            // code is selected.
            var sql = @"
                select typeid as btypeid,SettleBtypeId as btypeid2,usercode as busercode,fullname as bfullname,sonnum as soncount,parid,rec as Brec,etypeid,
                (select fullname as efullname from employee where typeid=etypeid and sonnum=0 and deleted=0) as efullname,
                (select Department as DTypeId from employee where typeid=etypeid and sonnum=0 and deleted=0) as DTypeId
                from btype where
                Rec in (select top(1) ErpBtypeID from  RaldalinCustomerRelations where EcShopStoreNo =@userCode and shopID=@shopID ) and sonnum=0; ";
            db.AddInParam("userCode", userCode);
            db.AddInParam("shopID", shopID);
            return db.GetDataTable(sql).ToEntity<BtypeInfo>();
        }
        public override List<BtypeInfo> GetErpBtypeByEcShopUserCodes(IDataBase db, int shopID, string userCodes)
        {
            // Each code gets its own parameter, so "A,B" puts @UserCode_0,@UserCode_1 in the IN
            // list and no code text is written into the SQL itself.
            var strs = userCodes.ToStringList(',');
            List<string> pms = new List<string>();
            for (var i = 0; i < strs.Count; i++)
            {
                var parm = $"UserCode_{i}";
                db.AddInParam(parm, strs[i]);
                pms.Add("@" + parm);
            }
            var sql = $@"select 
                                typeid as btypeid,
                                SettleBtypeId as btypeid2,
                                usercode as busercode,
                                fullname as bfullname,
                                sonnum as soncount,
                                parid,
                                rec as Brec,
                                etypeid,
                                (select fullname as efullname from employee where typeid=etypeid and sonnum=0 and deleted=0) as efullname,
                                (select Department as DTypeId from employee where typeid=etypeid and sonnum=0 and deleted=0) as DTypeId 
                            from btype b
                            inner join RaldalinCustomerRelations qr on qr.ErpBtypeID=b.rec
                            where b.deleted=0 and b.sonnum=0 and qr.shopID=@shopID and qr.EcShopStoreNo in({pms.ToJoinString(',')}); ";
            // shopID is added after the per-code parameters; the order does not matter because
            // every parameter is named.
            db.AddInParam("shopID", shopID);
            return db.GetEntityList<BtypeInfo>(sql);
        }
        public override BtypeInfo GetErpBtypeByEcshopMobile(IDataBase db, int shopID, string mobile)
        {
            // Matches a client btype by mobile alone, with no shop relation, leaf or deleted
            // filter, and no SettleBtypeId column.
            var sql = $@"
                select typeid as btypeid,usercode as busercode,fullname as bfullname,sonnum as soncount,parid,rec as Brec,etypeid,
                (select fullname as efullname from employee where typeid=etypeid and sonnum=0 and deleted=0) as efullname,
                (select Department as DTypeId from employee where typeid=etypeid and sonnum=0 and deleted=0) as DTypeId
                from btype where
               mobile=@mobile and isclient = 1; ";
            db.AddInParam("mobile", mobile);
            return db.GetEntity<BtypeInfo>(sql);
        }
        public override BtypeInfo GetErpBtypeByName(IDataBase db, int shopID, string name)
        {
            // Same shape and filters as the mobile lookup, but keyed on an exact match of the full
            // name.
            var sql = $@"
                select typeid as btypeid,usercode as busercode,fullname as bfullname,sonnum as soncount,parid,rec as Brec,etypeid,
                (select fullname as efullname from employee where typeid=etypeid and sonnum=0 and deleted=0) as efullname,
                (select Department as DTypeId from employee where typeid=etypeid and sonnum=0 and deleted=0) as DTypeId
                from btype where
              fullname=@fullname and isclient = 1; ";
            db.AddInParam("fullname", name);
            return db.GetEntity<BtypeInfo>(sql);
        }
        public override BtypeInfo GetErpBtypeByUserCode(IDataBase db, int shopID, string userCode)
        {
            // Looks up by the accounting user code directly, not through RaldalinCustomerRelations,
            // so the shop link plays no part.
            var sql = $@"
                select typeid as btypeid,usercode as busercode,fullname as bfullname,sonnum as soncount,parid,rec as Brec,etypeid,
                (select fullname as efullname from employee where typeid=etypeid and sonnum=0 and deleted=0) as efullname,
                (select Department as DTypeId from employee where typeid=etypeid and sonnum=0 and deleted=0) as DTypeId
                from btype where
                usercode=@usercode and isclient = 1; ";
            db.AddInParam("usercode", userCode);
            return db.GetEntity<BtypeInfo>(sql);
        }
    }

}
