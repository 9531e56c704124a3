/*
 * Looks up customers in the ERP customer table by shop user link, phone, name or code, and creates
 * a new customer row from an order. Each method adds its parameters to the shared IDataBase with
 * AddInParam and then runs one statement on that same object. AddBtype first takes a new id from
 * the pGetMaxId procedure and a new update tag. It then inserts the row and writes the new id back
 * into the store model. The price-config query always returns an empty page.
 */
using System.Collections.Generic;
using RALDALIN.Client.Business.Sync.ERP.Version.FZ.FZNET10;
using RALDALIN.Client.Infrastructure.DataBase;
using RALDALIN.Client.Model;
using RALDALIN.Client.Model.APIResult;
using RALDALIN.Client.Business.Sync.Utils;
using System;

namespace RALDALIN.Client.Business.Sync.ERP.Version.FZDRP.V58
{
    /// <summary>
    /// Customer lookups and creation for this ERP version, reading and writing the customer table
    /// and the RaldalinCustomerRelations link table.
    /// </summary>
    public class Customer :FZ.FZNET10.Customer
    {
        /// <summary>
        /// Follows RaldalinCustomerRelations from the shop and store user id to one leaf customer
        /// (sonnum=0), and returns its code, name, employee, department, channels and warehouse.
        /// OutCtmid is the first customer assigned to this customer's channel and OutKtypeId is the
        /// first warehouse in that channel; each is 0 when there is none. The left join keeps
        /// customers that have no employee, leaving EtypeId and DtypeID null.
        /// </summary>
        public virtual FZDRPBtypeInfo GetErpBtypeByEcShopUserId(IDataBase db, int shopId, string userId)
        {
            string strSQL = @"
                select b.CtmId as btypeid,b.CtmCode as busercode,b.CtmName as bfullname,
                b.CtmId as Brec,e.ElyId as EtypeId,
                e.DeptId as DtypeID,
                b.CnlId as OutChannelId,
                b.AssignCnlId as ChannelId,
                b.AssignWhsId as CusKtypeId,
                ISNULL((select top 1 CtmId from customer where AssignCnlId=b.CnlId),0) as OutCtmid,
                ISNULL((select top 1 WhsId from Warehouse where cnlId=b.CnlId),0 )  as OutKtypeId
                from customer b
                left join employee e on e.ElyId=b.ElyId
                where
                b.sonnum=0
                and b.CtmId in (select top(1) ErpBtypeID from  RaldalinCustomerRelations where EcShopStoreID =@userId and shopID=@shopID );  ";

            db.AddInParam("userId", userId);
            db.AddInParam("shopID", shopId);
            return db.GetEntity<FZDRPBtypeInfo>(strSQL);
        }
        public override BtypeInfo GetErpBtypeByEcshopMobile(IDataBase db, int shopId, string mobile)
        {
            // Matches on the Tel column alone, with no leaf filter; top 1 keeps a single row when
            // several customers share a number.
            string strSQL = @"  select top 1 b.CtmId as btypeid,b.CtmCode as busercode,b.CtmName as bfullname,
                 b.SonNum,b.parid,b.CtmId as Brec,e.ElyId as ElyId
                from customer b
                left join employee e on e.ElyId=b.ElyId
                      WHERE  b.Tel=@Mobile ";
            db.AddInParam("Mobile", mobile);
            db.AddInParam("shopId", shopId);
            return db.GetEntity<BtypeInfo>(strSQL);
        }

        public override BtypeInfo GetErpBtypeByName(IDataBase db, int shopId, string name)
        {
            // Exact match on CtmName; like the phone and code lookups it returns SonNum and parid,
            // which the store-user lookup does not.
            var strSQL = @"select top 1 b.CtmId as btypeid,b.CtmCode as busercode,b.CtmName as bfullname,
                 b.SonNum,b.parid,b.CtmId as Brec,e.ElyId as ElyId
                from customer b
                left join employee e on e.ElyId=b.ElyId
                    WHERE b.CtmName = @FullName ;";
            db.AddInParam("FullName", name);
            db.AddInParam("shopId", shopId);
            return db.GetEntity<BtypeInfo>(strSQL);
        }
        public override BtypeInfo GetErpBtypeByUserCode(IDataBase db, int shopId, string userCode)
        {
            // Exact match on CtmCode, keeping one row with top 1.
            string strSQL = @"
                select top 1 b.CtmId as btypeid,b.CtmCode as busercode,b.CtmName as bfullname,
                 b.SonNum,b.parid,b.CtmId as Brec,e.ElyId as ElyId
                from customer b
                left join employee e on e.ElyId=b.ElyId
                     WHERE b.CtmCode=@userCode ";
            db.AddInParam("userCode", userCode);
            db.AddInParam("shopId", shopId);
            return db.GetEntity<BtypeInfo>(strSQL);
        }
        /// <summary>
        /// 自动创建会员客户的商城客户档案
        /// </summary>
        public override StoreModel AddBtype(IDataBase db, RaldalinConfig config, OrderIndexResult order, StoreModel rtnStore)
        {
            // The id and the update tag are fetched before any insert parameter is added, because
            // each of those calls runs its own statement on the same db.
            long ctmId = GetCtmId(db);

            long UpdateTag = GetUpdateTag(db);
            string cmdtext = @"Insert Into customer(
                ctmid,parid,ctmcode,ctmname,spell,ppt,sonnum,
                lvl,cnlid,areaid,elyid,pricetypeid,discount,ddk,
                assigncnlid,assignwhsid,stlppt,abctype,stlset,
                stldate,agentsys,network,remotesys,uidfollow,singleaudit,
                barteraudit,barterdays,inrate,outrate,creditaudit,credittotal,
                deposit,allgoods,bank,bankacntno,taxno,
                boss,whsaddress,linkman,postcode,tel,
                addr,otherinfo,shopcapacity,lastupdate,stt,remark,
                updatetag,credit,referpriceid,
                selfcnlid,point,isdft,shopsquare,trailmindiscount,
                openid,agingdays,agingtype,
                agingmode,agingmonth,agingtime,discode) 
                values
                (
                @ctmid,@parid,@ctmcode,@ctmname,@spell,'S',0,
                @lvl,1,0,0,4,1,0,
                @assigncnlid,238,'J','A','Y',
                @stldate,0,'P',1,0,0,
                @barteraudit,0,0.00,0.00,0,0.00,
                @deposit,1,'','','',
                @boss,'',@linkman,'',@tel,
                @addr,'',0,@lastupdate,1,'',
                @UpdateTag,0,4,
                @selfcnlid,'',0,0,0,
                @openid,0,0,
                @agingmode,1,1,null
                ) ";
            // The parent id stays "-1" unless the config supplies a non-empty parent customer id,
            // which then replaces it.
            string parId = "-1";
            string InsertCusParentId = getInsertCusParentId(config);
            parId = string.IsNullOrEmpty(InsertCusParentId) ? parId : InsertCusParentId;
            db.AddInParam("ctmid", ctmId);
            db.AddInParam("parid", parId);
            db.AddInParam("ctmcode", rtnStore?.storeNo);
            db.AddInParam("ctmname", order.userName);
            // Stores the uppercased pinyin of the buyer name as the customer's spell value.
            db.AddInParam("spell", PinyinHelper.GetPYString(order.userName).ToUpper());
            db.AddInParam("lvl", 1);
            db.AddInParam("assigncnlid", null);
            db.AddInParam("stldate", "");
            db.AddInParam("barteraudit", 0);
            db.AddInParam("deposit", 0);
            db.AddInParam("boss", "");
            db.AddInParam("linkman", order.addName);
            //如果手机号为空的话，就拿固话
            db.AddInParam("tel", string.IsNullOrEmpty(order.addMobile) ? order.addTel : order.addMobile);
            db.AddInParam("addr", order.addAddr);
            db.AddInParam("lastupdate", System.DateTime.Now);
            db.AddInParam("UpdateTag", UpdateTag);
            db.AddInParam("selfcnlid", 26);

            db.AddInParam("openid", "");
            db.AddInParam("agingmode", 0);
            // ErpId is written only when the insert reports success; otherwise the store model is
            // returned with ErpId untouched.
            if (db.ExecSQL(cmdtext))
            {
                rtnStore.ErpId = ctmId.ToString();
            }
            return rtnStore;
        }

        protected virtual long GetCtmId(IDataBase db)
        {
            // Asks the pGetMaxId stored procedure for the next customer id and reads it from the
            // return parameter, which must be added before ExecProc runs.
            db.AddInParam("TableName", "customer");
            db.AddReturnParam();
            db.ExecProc("pGetMaxId");
            return db.GetReturnValue<long>();
        }


        protected virtual long GetUpdateTag(IDataBase db)
        {
            // The next update tag is one above the table's highest: an empty table gives 0+1 = 1,
            // and a highest tag of 41 gives 42.
            var cmd = "select ISNULL(MAX(UpdateTag),0)+1 FROM customer;";
            var result = db.GetInt32(cmd);
            return result;
        }
        public override QueryListResult<RaldalinCustomerRelations> GetErpBtypePriceCfgInfo(IDataBase db, RaldalinConfig cfg, int pageIndex, int pageSize, string keywrod)
        {
            // Whatever the config or keyword, this echoes the requested page index and size with
            // an empty list and zero counts.
            var result = new QueryListResult<RaldalinCustomerRelations>
            {
                pageindex = pageIndex,
                pagesize = pageSize,
                count = 0,
                pagecount = 0,
                list = new List<RaldalinCustomerRelations>()

            };
            return result;

        }
    }
}
