/*
 * Looks up ERP customer rows in the btype table by different keys: a shop's store user ids through
 * RaldalinCustomerRelations, a mobile or user code, a full name, or a user code. It also creates a
 * new customer through a stored procedure and pages customers joined to their price relations.
 * Every method works through the shared IDataBase object: parameters are added to it first, and
 * the query or procedure that reads them runs afterwards. The lookups return only rows with
 * deleted=0 and bsonnum=0. The brec that AddBtype stores as ErpId is the value
 * RaldalinCustomerRelations.ErpBtypeID is matched against in the lookups.
 */
using RALDALIN.Client.Business.Sync.ERP.Interface;
using RALDALIN.Client.Infrastructure.DataBase;
using RALDALIN.Client.Infrastructure.Extension;
using RALDALIN.Client.Model;
using RALDALIN.Client.Model.APIResult;
using RALDALIN.Client.Infrastructure;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Text;
using RALDALIN.Client.Business.Sync.Utils;
namespace RALDALIN.Client.Business.Sync.ERP.Version.SP.V132
{
    public class Customer : ICustomer
    {
        /// <summary>
        /// 根据客户id获取珠宝客户
        /// </summary>
        public override BtypeInfo GetErpBtypeByEcShopUserId(IDataBase db, int shopID, string userId)
        {
            // The inner select takes top(1) relation row, so at most one ErpBtypeID from the
            // shop's relations is matched for the given store user id.
            string sql = @"  
                    select btypeid,busercode,bfullname,bsonnum as Soncount,parid,Brec,Definput as EtypeID   from btype where brec in (
                   select top(1) ErpBtypeID from RaldalinCustomerRelations where EcShopStoreID=@userid  and shopID=@shopID
                )   and  deleted=0 and bsonnum=0";
            db.AddInParam("userid", userId);
            db.AddInParam("shopID", shopID);
            // Both parameters must be registered on db before GetDataTable runs, because the SQL
            // text refers to @userid and @shopID.
            return db.GetDataTable(sql).ToEntity<BtypeInfo>();
        }

        public override List<BtypeRelations> GetErpBtypeByEcShopUserIds(IDataBase db, int shopID, string userIds)
        {
            // Blank or whitespace input returns null rather than an empty list, so callers must
            // handle null.
            if (string.IsNullOrWhiteSpace(userIds))
                return null;
            // The ids are parsed with ToIntList and joined back into the IN list, so only values
            // produced as integers reach the SQL text; for example "12,34" gives "in(12,34)".
            List<int> ids = userIds.ToIntList(',', true);
            // The inner join returns one row per matching relation and carries qr.EcShopStoreID,
            // so each store id can be mapped back to its customer.
            string sql = @"select 
                                b.btypeid,
                                b.busercode,
                                b.bfullname,
                                b.bsonnum as Soncount,
                                b.parid,
                                b.Brec,
                                b.Definput as EtypeID, 
                                qr.EcShopStoreID
                            from btype b
                            inner join RaldalinCustomerRelations qr on qr.ErpBtypeID=b.brec
                            where b.deleted=0 and b.bsonnum=0 and qr.shopID=@shopID and qr.EcShopStoreID in(" + ids.ToJoinString(',') + ") ";
            db.AddInParam("shopID", shopID);
            return db.GetEntityList<BtypeRelations>(sql);
        }
        /// <summary>
        /// 根据手机号、客户编码获取珠宝erp系统的客户信息
        /// </summary>
        public override BtypeInfo GetErpBtypeByEcshopMobile(IDataBase db, int shopID, string mobile)
        {
            // The one value is compared with both moPhone and busercode, so a customer is found
            // whether a phone number or a customer code is passed.
            string sql = @"  
                    select btypeid,busercode,bfullname,bsonnum as Soncount,parid,Brec,Definput as EtypeID   from btype where  
                    (moPhone=@mobile or busercode=@mobile) and  deleted=0 and bsonnum=0
                ";
            db.AddInParam("mobile", mobile);
            return db.GetDataTable(sql).ToEntity<BtypeInfo>();
        }

        /// <summary>
        /// 根据客户名称获取珠宝erp系统的客户信息
        /// </summary>
        public override BtypeInfo GetErpBtypeByName(IDataBase db, int shopID, string name)
        {
            string sql = @"  
                    select btypeid,busercode,bfullname,bsonnum as Soncount,parid,Brec,Definput as EtypeID   from btype where  
                    bfullname=@name  and  deleted=0 and bsonnum=0
                 ";
            db.AddInParam("name", name);
            return db.GetDataTable(sql).ToEntity<BtypeInfo>();
        }

        /// <summary>
        ///  根据唯一标识获取珠宝erp系统的客户信息
        /// </summary>
        public override BtypeInfo GetErpBtypeByUserCode(IDataBase db, int shopID, string userCode)
        {
            string sql = @"  
                    select btypeid,busercode,bfullname,bsonnum as Soncount,parid,Brec,Definput as EtypeID   from btype where  
                    busercode=@userCode  and  deleted=0 and bsonnum=0
                ";
            db.AddInParam("userCode", userCode);
            return db.GetDataTable(sql).ToEntity<BtypeInfo>();
        }
        #region 写入ERP
        /// <summary>
        /// 客户接口新增客户信息
        /// </summary>
        public override StoreModel AddBtype(IDataBase db, RaldalinConfig config, OrderIndexResult order, StoreModel rtnStore)
        {
            // The procedure gets fixed defaults plus the store's name, number, pinyin and mobile;
            // it reports the new btypeid through rlttypeid and any error text through errorvalue.
            string proc = "p_hh_BasicInsertB";
            db.AddInParam("skqx", 0);//欠款周期 0-不限制
            db.AddInParam("skqxtype", 0);// 欠款周期类型 天数0 月份1
            db.AddInParam("skqxmonthday", 31);//每月最后一天 
            db.AddInParam("changeday", 0);//延迟
            db.AddInParam("pricetype", 0);//价格体系
            db.AddInParam("isstop", 0);//是否停用
            db.AddInParam("ueruemode", 0);//欠款计算方式
            db.AddInParam("artotal00", 0);//期初应收账款
            db.AddInParam("aptotal00", 0);//期初应付账款
            db.AddInParam("yrtotal00", 0);//期初预收账款
            db.AddInParam("yptotal00", 0);//期初预付账款
            db.AddInParam("arup", 0);//期初应收账款upsql
            db.AddInParam("apup", 0);//期初顶付账款upsql
            db.AddInParam("changerate", 100);//让利比例
            // The parent id is fixed, so every customer created here is placed under that same
            // parent.
            db.AddInParam("parid", "00000");
            db.AddInParam("fullname", rtnStore.storeName);
            db.AddInParam("usercode", rtnStore.storeNo);
            db.AddInParam("name", rtnStore.storeName);
            db.AddInParam("namepy", PinyinHelper.GetPYString(rtnStore.storeName));
            db.AddInParam("address", "");
            db.AddInParam("areatypeid", "");
            db.AddInParam("comment", "");
            db.AddInParam("email", "");
            db.AddOutParam("rlttypeid", DbType.String, 4000);
            db.AddOutParam("errorvalue", DbType.String, 4000);
            //客户信息
            db.AddInParam("person2", "");
            db.AddInParam("definput", "");
            db.AddInParam("gatherbtypeid", "");
            db.AddInParam("bank", "");//开户银行
            db.AddInParam("bankaccounts", "");//开户账号
            db.AddInParam("taxno", ""); //税号
            db.AddInParam("tel", "");
            db.AddInParam("tel2", "");
            // A null or empty Tel is sent as an empty string, so the procedure never receives null
            // for mophone.
            db.AddInParam("mophone", string.IsNullOrEmpty(rtnStore.Tel) ? "" : rtnStore.Tel);
            db.AddInParam("faxno", "");
            db.AddInParam("postcode", "");
            db.AddInParam("person", "");
            db.ExecScalarByProc(proc);
            // Output values can only be read after ExecScalarByProc has run.
            string rlttypeid = db.GetOutParamValue<string>("rlttypeid");
            string errrorvalue = db.GetOutParamValue<string>("errorvalue");
            // Parameters are cleared only after both outputs are read, so the parameterless
            // GetString below and later calls on the same db do not carry them.
            db.ClearParam();
            // An empty rlttypeid means the insert failed; errorvalue is logged, or a default
            // message if it is null, and null is returned.
            if (string.IsNullOrEmpty(rlttypeid))
            {
                writeLog("下载新客户", errrorvalue ?? "新增客户失败");
                return null;
            }
            // The procedure returns btypeid, but relations are keyed by brec, so the new row's
            // brec is read back and stored as ErpId.
            rtnStore.ErpId = db.GetString("select brec from btype where btypeid='" + rlttypeid + "'");
            if (string.IsNullOrEmpty(rtnStore.ErpId))
            {
                writeLog("下载新客户", "获取客户自增id失败，rlttypeid=" + rlttypeid);
                return null;
            }
            // The same rtnStore instance passed in is returned, now with ErpId set.
            return rtnStore;
        }

        public override QueryListResult<RaldalinCustomerRelations> GetErpBtypePriceCfgInfo(IDataBase db, RaldalinConfig cfg, int pageIndex, int pageSize, string keywrod)
        {
            // EcshopPriceID is found by matching ErpPriceCode to 'F' plus the price type id; for
            // example PRTypeId "2" looks up "F2". The WHERE clause repeats the join conditions, so
            // only customers with both a non-blank price row and a relation for this shop are
            // returned.
            var sql = $@"
               select  a.EcShopStoreID,a.ErpBtypeID,b.bfullname as BFullName,
                (select top 1 EcshopPriceID from RaldalinPriceRelations where ErpPriceCode='F'+xw.PRTypeId 
                 and shopID={cfg.shopID}) as EcshopPriceID
                 from btype b
                 left join xw_P_PtypeBPrice xw on b.btypeid=xw.BTypeId
                 left join  RaldalinCustomerRelations a on  b.brec=a.ErpBtypeID and a.shopID={cfg.shopID}
                 where  b.brec=a.ErpBtypeID and b.btypeid=xw.BTypeId and xw.BTypeId<>'' and a.shopID={cfg.shopID}
                ";
            int pagecount = 0;
            int totalCount = 0;
            db.PageSize = pageSize;
            // The query is wrapped as derived table y so the paging helper can select from it;
            // PageSize must be set before the page is fetched.
            db.AddSelect("(" + sql + ")y", "y.EcShopStoreID");
            // GetResultToTable returns the requested page and reports the total row count and page
            // count through its out parameters.
            DataTable dt = db.GetResultToTable(pageIndex, out totalCount, out pagecount);
            return new QueryListResult<RaldalinCustomerRelations>
            {
                list = dt.ToEntitiyList<RaldalinCustomerRelations>(),
                count = totalCount,
                pagecount = pagecount,
                pageindex = pageIndex,
                pagesize = pageSize
            };
        }

        #endregion
    }
}
