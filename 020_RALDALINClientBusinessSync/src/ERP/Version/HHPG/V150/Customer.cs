/*
 * Links shop-side customers to ERP customer rows in btype and keeps a per-store record of each
 * customer's last order time. GetErpBtypeByEcShopUserId resolves a store id to its ERP customer
 * through RaldalinCustomerRelations, and AddBtype creates a new ERP customer through the
 * p_hh_BasicInsertB procedure, then reads back its brec as ErpId. GetUnSyncCustomerOrderLastTime
 * finds stores whose newest ERP order date is not yet recorded, and
 * SaveRaldalinCustomerOrderLastTime writes them, splitting rows into inserts and updates. Every
 * method uses the IDataBase instance it is given, where parameters accumulate until a query runs.
 * The paged queries wrap their SQL as a derived table y, pass it to AddSelect, set PageSize and
 * then call GetResultToTable.
 */
using RALDALIN.Client.Business.Sync.CustomEx;
using RALDALIN.Client.Business.Sync.Utils;
using RALDALIN.Client.Infrastructure;
using RALDALIN.Client.Infrastructure.DataBase;
using RALDALIN.Client.Infrastructure.Extension;
using RALDALIN.Client.Infrastructure.Log;
using RALDALIN.Client.Model;
using RALDALIN.Client.Model.APIResult;
using RALDALIN.Client.Model.QueryParam;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Text;

namespace RALDALIN.Client.Business.Sync.ERP.Version.HHPG.V150
{
    /// <summary>
    /// 客户
    /// </summary>
    public class Customer : Version.HH.V133.Customer
    {
        /// <summary>
        /// 根据电商用户对应erp的客户id
        /// </summary>
        /// <param name="db"></param>
        /// <param name="shopID"></param>
        /// <param name="userId"></param>
        /// <returns></returns>
        public override BtypeInfo GetErpBtypeByEcShopUserId(IDataBase db, int shopID, string userId)
        {
            // The subquery takes at most one relation row (limit 1) for the store and shop, and
            // casts its text ErpBtypeID to int to match b.brec. Only rows with deleted=0 and
            // bsonnum=0 are returned. The employee join turns the default handler (Definput) into
            // a department id.
            string sql = @"  
                    select 
                        b.btypeid,
                        b.GatherBtypeId as BtypeID2,
                        b.busercode,
                        b.bfullname,
                        b.bsonnum as Soncount,
                        b.parid,
                        b.Brec,
                        b.Definput as EtypeID,
                        e.department as DtypeID
                    from btype b
                    left join employee e on b.Definput=e.etypeid
                    where b.brec in (
                                       select ErpBtypeID::int from RaldalinCustomerRelations where EcShopStoreID=@userid  and shopID=@shopID limit 1
                                    )   and  b.deleted=0 and b.bsonnum=0";
            // The store id is bound through ToInt32IfNullOrEmpty because the relation table's
            // EcShopStoreID is compared as an integer here.
            db.AddInParam("userid", userId.ToInt32IfNullOrEmpty());
            db.AddInParam("shopID", shopID);
            // ToEntity maps the table to a single BtypeInfo; because of limit 1, at most one brec
            // can match.
            return db.GetDataTable(sql).ToEntity<BtypeInfo>();
        }
        /// <summary>
        /// Returns one page of stored last-order-time rows for a shop, with store number and name
        /// taken from the relation table. Optional filters are the keyword, plus EcShopStoreID and
        /// State from dicWhere.
        /// </summary>
        public override PageResult<List<RaldalinCustomerOrderLastTime>> GetRaldalinCustomerOrderLastTime(IDataBase db, QueryPageParam query)
        {
            // pageSize is echoed even on the early return, so a null query gives pageSize 0 and no
            // data.
            PageResult<List<RaldalinCustomerOrderLastTime>> rtnResult = new PageResult<List<RaldalinCustomerOrderLastTime>>() { pageSize = query == null ? 0 : query.pageSize };
            if (query == null || query.shopId <= 0)
            {
                return rtnResult;
            }
            // Every parameter must be added to db before GetResultToTable runs the query that
            // AddSelect assembled.
            db.AddInParam("ShopId", query.shopId);
            // In this table q.EcShopStoreID is text, hence the ::int cast; the save helpers write
            // it with ToString.
            string _selectSql = @"select 
                                q.Id,
                                q.ShopId,
                                q.EcShopStoreID,
                                qr.EcShopStoreNo,
                                qr.EcShopStoreName,
                                q.OrderLastTime,
                                q.CreateDate,
                                q.UpdateTime,
                                q.State,
                                q.Message
                            from RaldalinCustomerOrderLastTime q 
                            inner join RaldalinCustomerRelations qr on qr.ShopId=q.ShopId and qr.EcShopStoreID=q.EcShopStoreID::int
                            where q.ShopId=@ShopId";
            // The keyword matches the store number exactly or any part of the store name. For
            // example, "12" matches store number "12" or a name such as "Shop 123".
            if (!string.IsNullOrWhiteSpace(query.keyword))
            {
                _selectSql += " and (qr.EcShopStoreNo=@EcShopStoreNo or qr.EcShopStoreName like @EcShopStoreName)";
                db.AddInParam("EcShopStoreNo", query.keyword ?? "");
                db.AddInParam("EcShopStoreName", "%" + query.keyword + "%");
            }
            string EcShopStoreID;
            // The filter is only added when the value converts to a positive integer, so "0" adds
            // nothing. The raw string is bound and compared with the text column.
            if (query.dicWhere != null && query.dicWhere.TryGetValue("EcShopStoreID", out EcShopStoreID) && EcShopStoreID.ToInt32IfNullOrEmpty() > 0)
            {
                _selectSql += " and q.EcShopStoreID=@EcShopStoreID";
                db.AddInParam("EcShopStoreID", EcShopStoreID);
            }
            string State;
            // Any non-blank State adds the filter, and the value is bound as an integer.
            if (query.dicWhere != null && query.dicWhere.TryGetValue("State", out State) && !string.IsNullOrWhiteSpace(State))
            {
                _selectSql += " and q.State=@State";
                db.AddInParam("State", State.ToInt32IfNullOrEmpty());
            }
            // Wrapping the filtered query as derived table y lets GetResultToTable page over the
            // whole filtered result, so count and pagecount cover every matching row.
            db.AddSelect($"({_selectSql}) y", "y.Id");
            db.PageSize = query.pageSize;
            int pagecount, count;
            DataTable dt = db.GetResultToTable(query.pageIndex, out count, out pagecount);
            rtnResult.data = dt.ToEntitiyList<RaldalinCustomerOrderLastTime>();
            rtnResult.rowCount = count;
            rtnResult.pageCount = pagecount;
            return rtnResult;
        }
        /// <summary>
        /// The inner query takes the latest Date per btypeid from dlyndx rows with vchtype=11 and
        /// draft=2. It reaches stores through btype.brec and relation rows with IsEcDelete=0. A
        /// store is returned when it has no stored record, or when its record has State not 0 and a
        /// different OrderLastTime. Example: a stored time of 10:00 with State 1 and a newest bill
        /// at 12:00 is returned; the same record with State 0 is not.
        /// </summary>
        public override PageResult<List<RaldalinCustomerOrderLastTime>> GetUnSyncCustomerOrderLastTime(IDataBase db, QueryPageParam query)
        {
            // Unlike GetRaldalinCustomerOrderLastTime, a missing query or a shop id of 0 or less
            // throws instead of returning an empty page.
            if (query == null || query.shopId <= 0)
            {
                throw new ArgumentNullException();
            }
            string _selectSql = @"select 
	                            qr.shopID,
	                            qr.EcShopStoreID,
	                            qr.EcShopStoreNo,
	                            qr.EcShopStoreName,
	                            bill.OrderLastTime
                            from (
	                            select b.btypeid,max(b.Date::TIMESTAMP) as OrderLastTime
	                            from dlyndx b
	                            where vchtype=11 and b.draft=2
	                            group by b.btypeid
                            ) bill
                            inner join btype b on bill.btypeid=b.btypeid
                            inner join RaldalinCustomerRelations qr on b.brec=qr.ErpBtypeID::int
                            left join RaldalinCustomerOrderLastTime q on qr.EcShopStoreID=q.EcShopStoreID::int and q.ShopId=qr.ShopId
                            where qr.shopID=@ShopId and qr.IsEcDelete=0 and (q.Id is null or (q.State!=0 and q.OrderLastTime!=bill.OrderLastTime))";
            db.AddInParam("ShopId", query.shopId);
            db.AddSelect($"({_selectSql}) y", "y.EcShopStoreID");
            db.PageSize = query.pageSize;
            int pagecount, count;
            DataTable dt = db.GetResultToTable(query.pageIndex, out count, out pagecount);
            // The selected columns include no Id, State or Message, so saving these rows depends
            // on SaveRaldalinCustomerOrderLastTime looking up existing Ids by store.
            return new PageResult<List<RaldalinCustomerOrderLastTime>>() { data = dt.ToEntitiyList<RaldalinCustomerOrderLastTime>(), pageSize = query.pageSize, rowCount = count, pageCount = pagecount };
        }
        /// <summary>
        /// Upserts the rows. Each item is looked up by shop and store id; when a record is found,
        /// its Id is written into the item and the item is updated, otherwise it is inserted. Null
        /// or empty input returns false. Otherwise the result is true once both batches have run,
        /// whatever ExecSQL reports.
        /// </summary>
        public override bool SaveRaldalinCustomerOrderLastTime(IDataBase db, List<RaldalinCustomerOrderLastTime> list)
        {
            if (list == null || !list.Any())
            {
                return false;
            }
            // Every item is looked up and written under the first item's ShopId.
            int shopId = list[0].ShopId;
            List<RaldalinCustomerOrderLastTime> add = new List<RaldalinCustomerOrderLastTime>();
            List<RaldalinCustomerOrderLastTime> update = new List<RaldalinCustomerOrderLastTime>();
            list.ForEach(i =>
            {
                // All lookups run before any write. Two items with the same unstored EcShopStoreID
                // therefore both land in the insert list.
                var id = _getRaldalinCustomerOrderLastTimeId(db, shopId, i.EcShopStoreID);
                if (id > 0)
                {
                    i.Id = id;
                    update.Add(i);
                }
                else
                {
                    add.Add(i);
                }
            });
            // Each helper returns false without touching db when its list is empty.
            _addRaldalinCustomerOrderLastTime(db, add);
            _updateRaldalinCustomerOrderLastTime(db, update);
            return true;
        }
        //根据店铺Id和电商用户Id获取Id
        private int _getRaldalinCustomerOrderLastTimeId(IDataBase db, int shopid, int ecShopStoreId)
        {
            // EcShopStoreID is quoted because the column is text; the caller treats any result
            // that is not positive as "no record".
            string sql = $"select Id from RaldalinCustomerOrderLastTime where ShopId={ shopid} and EcShopStoreID='{ecShopStoreId}'";
            return db.GetInt32(sql);
        }
        /// <summary>
        /// Builds one multi-row INSERT with one values tuple per item. Parameter names carry the
        /// item index (EcShopStoreID_0, EcShopStoreID_1, ...) so that every row binds in the same
        /// statement. ShopId is bound once, from the first item, and both timestamps come from
        /// getdate() in SQL.
        /// </summary>
        private bool _addRaldalinCustomerOrderLastTime(IDataBase db, List<RaldalinCustomerOrderLastTime> list)
        {
            if (list == null || !list.Any())
            {
                return false;
            }
            int shopId = list[0].ShopId;
            db.AddInParam("ShopId", shopId);
            StringBuilder strSql = new StringBuilder();
            strSql.Append(@"insert into RaldalinCustomerOrderLastTime(
                                ShopId,
                                EcShopStoreID,
                                EcShopStoreNo,
                                EcShopStoreName,
                                OrderLastTime,
                                CreateDate,
                                UpdateTime,
                                State,
                                Message
                            ) values ");
            List<string> _strs = new List<string>();
            for (int i = 0; i < list.Count; i++)
            {
                var item = list[i];
                _strs.Add($@"(@ShopId,
                                @EcShopStoreID_{i},
                                @EcShopStoreNo_{i},
                                @EcShopStoreName_{i},
                                @OrderLastTime_{i},
                                getdate(),
                                getdate(),
                                @State_{i},
                                @Message_{i}
                                )");
                // The store id is stored as text, matching the ::int casts in the read queries.
                db.AddInParam($"EcShopStoreID_{i}", item.EcShopStoreID.ToString());
                db.AddInParam($"EcShopStoreNo_{i}", item.EcShopStoreNo);
                db.AddInParam($"EcShopStoreName_{i}", item.EcShopStoreName);
                db.AddInParam($"OrderLastTime_{i}", item.OrderLastTime);
                db.AddInParam($"State_{i}", item.State);
                db.AddInParam($"Message_{i}", item.Message);
            }
            // With two items the statement ends "values
            // (...@EcShopStoreID_0...),(...@EcShopStoreID_1...)".
            strSql.Append(string.Join(",", _strs));
            return db.ExecSQL(strSql.ToString());
        }
        /// <summary>
        /// Appends one UPDATE per item, each ending with a semicolon, and runs them as a single
        /// batch through ExecSQL. The rows are matched by Id.
        /// </summary>
        private bool _updateRaldalinCustomerOrderLastTime(IDataBase db, List<RaldalinCustomerOrderLastTime> list)
        {
            if (list == null || !list.Any())
            {
                return false;
            }
            int shopId = list[0].ShopId;
            // Every updated row has its ShopId set to the first item's shop.
            db.AddInParam("ShopId", shopId);
            StringBuilder strSql = new StringBuilder();
            for (int i = 0; i < list.Count; i++)
            {
                var item = list[i];
                strSql.Append($@"update RaldalinCustomerOrderLastTime set
                                ShopId=@ShopId,
                                EcShopStoreID=@EcShopStoreID_{i},
                                EcShopStoreNo=@EcShopStoreNo_{i},
                                EcShopStoreName=@EcShopStoreName_{i},
                                OrderLastTime=@OrderLastTime_{i},
                                UpdateTime=getdate(),
                                State=@State_{i},
                                Message=@Message_{i}
                            where Id=@Id_{i};");
                // The Id is the one SaveRaldalinCustomerOrderLastTime found and wrote into the
                // item.
                db.AddInParam($"Id_{i}", item.Id);
                db.AddInParam($"EcShopStoreID_{i}", item.EcShopStoreID.ToString());
                db.AddInParam($"EcShopStoreNo_{i}", item.EcShopStoreNo);
                db.AddInParam($"EcShopStoreName_{i}", item.EcShopStoreName);
                db.AddInParam($"OrderLastTime_{i}", item.OrderLastTime);
                db.AddInParam($"State_{i}", item.State);
                db.AddInParam($"Message_{i}", item.Message);
            }
            return db.ExecSQL(strSql.ToString());
        }
        /// <summary>
        /// 新增三库客
        /// </summary>
        /// <param name="db"></param>
        /// <param name="config"></param>
        /// <param name="order"></param>
        /// <param name="rtnStore"></param>
        /// <returns></returns>
        public override StoreModel AddBtype(IDataBase db, RaldalinConfig config, OrderIndexResult order, StoreModel rtnStore)
        {
            // The return value is registered before the inputs and read after ExecProc.
            db.AddOutParam("po_returnvalue", DbType.Int32, 0);
            #region 入参
            // The parent id is "00000" unless getInsertCusParentId returns a non-empty value for
            // this config.
            string cusParentId = "00000";
            string insertCusParentId = getInsertCusParentId(config);
            cusParentId = string.IsNullOrEmpty(insertCusParentId) ? cusParentId : insertCusParentId;
            db.AddInParam("p_parid", cusParentId);
            db.AddInParam("p_fullname", order.userName);
            db.AddInParam("p_usercode", rtnStore.storeNo);
            db.AddInParam("p_name", rtnStore.storeName);
            // The pinyin form of the store name comes from PinyinHelper.
            db.AddInParam("p_namepy", PinyinHelper.GetPYString(rtnStore.storeName));
            db.AddInParam("p_address", order.addAddr ?? "");//xw.[p_address]
            db.AddInParam("p_tel", "");//xw.[p_tel]
            db.AddInParam("p_tel2", "");//xw.[p_tel2]
            db.AddInParam("p_mophone", string.IsNullOrEmpty(rtnStore.Tel) ? "" : rtnStore.Tel); //xw.[p_mophone]
            db.AddInParam("p_faxno", "");//xw.[p_faxno]
            db.AddInParam("p_postcode", "");//xw.[p_postcode]
            db.AddInParam("p_person", rtnStore.contacts ?? string.Empty);//xw.[p_person]
            db.AddInParam("p_person2", "");//xw.[p_person2]
            db.AddInParam("p_definput", "");//xw.[p_definput]
            db.AddInParam("p_gatherbtypeid", "");//xw.[p_gatherbtypeid]
            db.AddInParam("p_bank", "");//xw.[p_bank]
            db.AddInParam("p_bankaccounts", "");//xw.[p_bankaccounts]
            db.AddInParam("p_taxno", "");//xw.[p_taxno]
            db.AddInParam("p_artotal00", 0.00M);//xw.[p_artotal00]
            db.AddInParam("p_aptotal00", 0.00M);//xw.[p_aptotal00]
            db.AddInParam("p_yrtotal00", 0.00M);//xw.[p_yrtotal00]
            db.AddInParam("p_yptotal00", 0.00M);//xw.[p_yptotal00]
            db.AddInParam("p_areatypeid", "");//xw.[p_areatypeid]
            db.AddInParam("p_arup", 0.00M);//xw.[p_arup]
            db.AddInParam("p_apup", 0.00M);//xw.[p_apup]
            db.AddInParam("p_skqx", 0);//xw.[p_skqx]
            db.AddInParam("p_skqxtype", 0);//xw.[p_skqxtype]
            db.AddInParam("p_skqxmonthday", 31);//xw.[p_skqxmonthday]
            db.AddInParam("p_comment", "");//xw.[p_comment]
            db.AddInParam("p_changeday", 0);//xw.[p_changeday]
            db.AddInParam("p_changerate", 100M);//xw.[p_changerate]
            db.AddInParam("p_email", "");//xw.[p_email]
            db.AddInParam("p_pricetype", 0);//xw.[p_pricetype]
            db.AddInParam("p_isstop", 0);//xw.[p_isstop]
            // These in-out strings, sized 2000, carry the new customer's btypeid and the
            // procedure's error text.
            db.AddInOutParam("p_rlttypeid", DbType.String, 2000, "");
            db.AddInOutParam("p_errorvalue", DbType.String, 2000, "");
            db.AddInParam("p_ueruemode", 0);//0非托付期，1托付期系统建客户启用
            db.AddInParam("p_province", rtnStore.province ?? "");
            db.AddInParam("p_city", rtnStore.city ?? "");
            db.AddInParam("p_region", rtnStore.district ?? "");
            #endregion
            db.ExecProc("p_hh_BasicInsertB");
            string rlttypeid = db.GetOutParamValue<string>("p_rlttypeid");
            string erroVal = db.GetOutParamValue<string>("p_errorvalue");
            int retnVal = db.GetOutParamValue<int>("po_returnvalue");
            // The parameters are cleared once the outputs are read, so none of the procedure's
            // parameters reach the brec lookup below.
            db.ClearParam();
            // An empty p_rlttypeid counts as failure. The message is the procedure's error text or
            // a default, it is logged, and it is thrown with code -1.
            if (string.IsNullOrEmpty(rlttypeid))
            {
                string postBody = erroVal ?? "新增客户失败";
                writeLog("下载新客户", postBody);
                throw new CustomOrderException(postBody, -1);
            }
            db.AddInParam("btypeid", rlttypeid);
            // brec is the integer key that RaldalinCustomerRelations stores as ErpBtypeID, so
            // ErpId links the store to this customer.
            rtnStore.ErpId = db.GetString("select brec from btype where btypeid=@btypeid");
            if (string.IsNullOrEmpty(rtnStore.ErpId))
            {
                string postBody = $"获取客户自增id失败，rlttypeid=" + rlttypeid;
                writeLog("下载新客户", postBody);
                throw new CustomOrderException(postBody, -1);
            }
            return rtnStore;
        }
        /// <summary>
        /// Lists a shop's related customers that have rows in xw_P_PtypeBPrice. Each row's
        /// EcshopPriceID comes from the price relation whose ErpPriceCode is 'F' followed by
        /// PRTypeId; PRTypeId 3, for example, matches 'F3'. The WHERE clause repeats the join
        /// conditions, so only customers with both rows appear, once per xw_P_PtypeBPrice row.
        /// </summary>
        public override QueryListResult<RaldalinCustomerRelations> GetErpBtypePriceCfgInfo(IDataBase db, RaldalinConfig cfg, int pageIndex, int pageSize, string keywrod)
        {

            // shopID is inlined into all three placeholders {0}, {1} and {2}.
            string sql = string.Format(@"
               select  a.EcShopStoreID,a.ErpBtypeID,b.bfullname as BFullName,
                (select EcshopPriceID from RaldalinPriceRelations where ErpPriceCode='F'||xw.PRTypeId 
                 and shopID={0} limit 1) as EcshopPriceID
                 from btype b
                 left join xw_P_PtypeBPrice xw on b.btypeid=xw.BTypeId
                 left join  RaldalinCustomerRelations a on  b.brec=a.ErpBtypeID::int and a.shopID={1}
                 where  b.brec=a.ErpBtypeID::int and b.btypeid=xw.BTypeId and xw.BTypeId<>'' and a.shopID={2}
                ", cfg.shopID, cfg.shopID, cfg.shopID);
            int pagecount = 0;
            int count = 0;
            db.PageSize = pageSize;
            db.AddSelect("(" + sql + ")y", "y.EcShopStoreID");
            DataTable dataTable = db.GetResultToTable(pageIndex, out count, out pagecount);
            // pageindex and pagesize echo the arguments, while count and pagecount come from the
            // paged query.
            return new QueryListResult<RaldalinCustomerRelations>()
            {
                list = dataTable.ToEntitiyList<RaldalinCustomerRelations>(),
                count = count,
                pagecount = pagecount,
                pageindex = pageIndex,
                pagesize = pageSize
            };
        }
    }
}
