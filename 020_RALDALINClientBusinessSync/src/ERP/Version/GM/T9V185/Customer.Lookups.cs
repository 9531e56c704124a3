/*
 * Looks up ERP btype rows (customers) for a shop, either through the RaldalinCustomerRelations
 * mapping by the shop-side store ID or store number, or directly by mobile, full name or user
 * code. It also pages shop customers whose latest ERP order date is not yet recorded. Each method
 * adds its named parameters to the shared IDataBase before running its SQL, so parameter names
 * must match the placeholders in that statement. The batch lookups build their IN lists at run
 * time: numeric IDs are written into the SQL text, while store numbers each become a numbered
 * parameter.
 */
using RALDALIN.Client.Infrastructure.DataBase;
using RALDALIN.Client.Infrastructure.Extension;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace RALDALIN.Client.Business.Sync.ERP.Version.GM.T9V185
{
    /// <summary>
    /// ERP customer lookups and creation for this database version; queries join btype rows to shop
    /// customers through RaldalinCustomerRelations.
    /// </summary>
    public partial class Customer:Base.Customer
    {
        public override Model.BtypeInfo GetErpBtypeByEcShopUserId(IDataBase db, int shopID, string userId)
        {
            // The subquery takes one relation row (top(1)) for this shop and store ID. Only leaf
            // btypes (sonnum=0) qualify. Employee name and code come from correlated subqueries on
            // the btype's etypeid, limited to leaf employees.
            var sql = @"
                select typeid as btypeid,SettleBtypeId as btypeid2,usercode as busercode,fullname as bfullname,sonnum as soncount,parid,rec as Brec,etypeid,
                (select fullname as efullname from employee where typeid=etypeid and sonnum=0) as efullname,
                (select UserCode as EUserCode from employee where typeid=etypeid and sonnum=0) as EUserCode
                from btype where
                Rec in (select top(1) ErpBtypeID from  RaldalinCustomerRelations where EcShopStoreID =@userId and shopID=@shopID ) and sonnum=0; ";
            db.AddInParam("userId", userId);
            db.AddInParam("shopID", shopID);
            // This query consumes the parameters added above, so they must be added before this
            // call.
            var bill= db.GetDataTable(sql).ToEntity<Model.BtypeInfo>();
            return bill;
        }

        public override List<Model.BtypeRelations> GetErpBtypeByEcShopUserIds(IDataBase db, int shopId, string userIds)
        {
            // A null, empty or whitespace list returns null rather than an empty list, and no
            // query runs, so callers must check for null.
            if (string.IsNullOrWhiteSpace(userIds)) return null;
            var ids = userIds.ToIntList(',', true);
            var sql = @"select 
                                b.typeid as btypeId,
                                b.usercode as buserCode,
                                b.fullname as BFullName,
                                b.sonnum as Soncount,
                                b.parid,
                                b.rec as Brec,
                                b.EtypeID as EtypeID, 
                                qr.EcShopStoreID 
                            from btype b
                            inner join RaldalinCustomerRelations qr on qr.ErpBtypeID=b.rec
                            where b.deleted=0 and b.sonnum=0 and qr.shopID=@shopID and qr.EcShopStoreID in({0}) ";
            // The parsed integer IDs are joined with commas straight into the IN clause. For
            // example, "12,34" yields "in(12,34)". Only the shop ID travels as a parameter.
            sql = string.Format(sql, ids.ToJoinString(','));
            db.AddInParam("shopID", shopId);
            return db.GetEntityList<Model.BtypeRelations>(sql);
        }

        public override Model.BtypeInfo GetErpBtypeByEcShopUserCode(IDataBase db, int shopID, string userCode)
        {
            // Unlike the ID lookup, this matches EcShopStoreNo and returns the employee's
            // department as DTypeId instead of the employee code.
            var sql = @"
                select typeid as btypeid,SettleBtypeId as btypeid2,usercode as busercode,fullname as bfullname,sonnum as soncount,parid,rec as Brec,etypeid,
                (select fullname as efullname from employee where typeid=etypeid and sonnum=0) as efullname,
                (select Department as DTypeId from employee where typeid=etypeid and sonnum=0) as DTypeId
                from btype where
                Rec in (select top(1) ErpBtypeID from  RaldalinCustomerRelations where EcShopStoreNo =@userCode and shopID=@shopID ) and sonnum=0; ";
            db.AddInParam("userCode", userCode);
            db.AddInParam("shopID", shopID);
            var bill = db.GetDataTable(sql).ToEntity<Model.BtypeInfo>();
            return bill;
        }

        public override List<Model.BtypeInfo> GetErpBtypeByEcShopUserCodes(IDataBase db, int shopID, string userCodes)
        {
            var codes = userCodes.ToStringList(',');
            List<string> userKeys = new List<string>();
            // Each code gets its own parameter named UserCode_0, UserCode_1 and so on. For "A,B",
            // the clause becomes "in(@UserCode_0,@UserCode_1)", so code values never enter the SQL
            // text.
            for (int i = 0; i < codes.Count; i++)
            {
                var key = string.Format("UserCode_{0}", i);
                db.AddInParam(key, codes[i]);
                userKeys.Add("@" + key);
            }
            // Unlike the single-code lookup, this joins every matching relation row and also
            // excludes deleted btypes.
            var sql = @"select 
                                typeid as btypeid,
                                SettleBtypeId as btypeid2,
                                usercode as busercode,
                                fullname as bfullname,
                                sonnum as soncount,
                                parid,
                                rec as Brec,
                                etypeid,
                                (select fullname as efullname from employee where typeid=etypeid and sonnum=0) as efullname,
                                (select Department as DTypeId from employee where typeid=etypeid and sonnum=0) as DTypeId 
                            from btype b
                            inner join RaldalinCustomerRelations qr on qr.ErpBtypeID=b.rec
                            where b.deleted=0 and b.sonnum=0 and qr.shopID=@shopID and qr.EcShopStoreNo in({0}); ";
            sql = string.Format(sql, userKeys.ToJoinString(','));
            db.AddInParam("shopID", shopID);
            return db.GetEntityList<Model.BtypeInfo>(sql);
        }

        public override Model.BtypeInfo GetErpBtypeByEcshopMobile(IDataBase db, int shopID, string mobile)
        {
            // Matches btype directly on mobile, with no relation table, no shop filter and no
            // sonnum restriction. GetEntity maps the result into one BtypeInfo.
            var sql = @"
                select typeid as btypeid,usercode as busercode,fullname as bfullname,sonnum as soncount,parid,rec as Brec,etypeid,
                (select fullname as efullname from employee where typeid=etypeid and sonnum=0) as efullname
                from btype where
               mobile=@mobile; ";
            db.AddInParam("mobile", mobile);
            var bill = db.GetEntity<Model.BtypeInfo>(sql);
            return bill;
        }

        public override Model.BtypeInfo GetErpBtypeByName(IDataBase db, int shopID, string name)
        {
            // Exact match on fullname, returning the same columns as the mobile lookup and
            // likewise ignoring the shop.
            var sql = @"
                select typeid as btypeid,usercode as busercode,fullname as bfullname,sonnum as soncount,parid,rec as Brec,etypeid,
                (select fullname as efullname from employee where typeid=etypeid and sonnum=0) as efullname
                from btype where
              fullname=@fullname; ";
            db.AddInParam("fullname", name);
            var bill = db.GetEntity<Model.BtypeInfo>(sql);
            return bill;
        }

        public override Model.BtypeInfo GetErpBtypeByUserCode(IDataBase db, int shopID, string userCode)
        {
            // Exact match on usercode, with the same columns and behaviour as the name lookup.
            var sql = @"
                select typeid as btypeid,usercode as busercode,fullname as bfullname,sonnum as soncount,parid,rec as Brec,etypeid,
                (select fullname as efullname from employee where typeid=etypeid and sonnum=0) as efullname
                from btype where
                usercode=@usercode; ";
            db.AddInParam("usercode", userCode);
            var bill = db.GetEntity<Model.BtypeInfo>(sql);
            return bill;
        }

        public override Model.PageResult<List<Model.RaldalinCustomerOrderLastTime>> GetUnSyncCustomerOrderLastTime(IDataBase db, Model.QueryParam.QueryPageParam query)
        {
            // A null query or a shop ID of zero or less raises ArgumentNullException before any
            // SQL runs.
            if (query == null || query.shopId <= 0)
                throw new ArgumentNullException();
            // The inner query finds each btype's latest date among dlyndx rows with vchtype 11 and
            // draft 2. A mapped customer is returned when it has no RaldalinCustomerOrderLastTime
            // row, or when that row's State is non-zero and its stored time differs from the
            // latest one. Relations flagged IsEcDelete are skipped.
            var sql = @"select 
	                            qr.shopID,
	                            qr.EcShopStoreID,
	                            qr.EcShopStoreNo,
	                            qr.EcShopStoreName,
	                            bill.OrderLastTime
                            from (
	                            select b.btypeid,max(b.[Date]) as OrderLastTime
	                            from dlyndx b
	                            where vchtype=11 and b.draft=2
	                            group by b.btypeid
                            ) bill
                            inner join btype b on bill.btypeid=b.typeId
                            inner join RaldalinCustomerRelations qr on b.Rec=qr.ErpBtypeID
                            left join RaldalinCustomerOrderLastTime q on qr.EcShopStoreID=q.EcShopStoreID and q.ShopId=qr.ShopId
                            where qr.shopID=@ShopId and qr.IsEcDelete=0 and (q.Id is null or (q.[State]<>0 and q.OrderLastTime<>bill.OrderLastTime))";
            db.AddInParam("ShopId", query.shopId);
            // The statement is wrapped as derived table y and passed to the paging helper together
            // with y.EcShopStoreID.
            db.AddSelect("(" + sql + ") y", "y.EcShopStoreID");
            db.PageSize = query.pageSize;
            int records, count;
            // The paging call returns the requested page and fills records and count, which become
            // rowCount and pageCount in the result.
            var dt = db.GetResultToTable(query.pageIndex, out records, out count);
            return new Model.PageResult<List<Model.RaldalinCustomerOrderLastTime>>()
            {
                data = dt.ToEntitiyList<Model.RaldalinCustomerOrderLastTime>(),
                pageSize = query.pageSize,
                rowCount = records,
                pageCount = count
            };
        }
    }
}
