/*
 * Reads K3 sales orders and their stock bills to find which synced e-shop orders have shipped,
 * which were closed with lines never shipped, and which items and remarks go into the shipment
 * callback. It reuses the V141 OrderM2 and overrides three queries. All of them join
 * raldalin_sys_data tables to SEOrder, SEOrderEntry, ICStockBill and ICStockBillEntry through the
 * inherited FTranType. GetEshopOrderDetailItem first asks ExistCarNo whether the configured
 * car-number column exists on ICStockBill and only then adds that column to its select lists.
 */
using RALDALIN.Client.Infrastructure.DataBase;
using RALDALIN.Client.Model;
using RALDALIN.Client.Model.Enum;
using RALDALIN.Client.Model.QueryParam;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Text;

namespace RALDALIN.Client.Business.Sync.ERP.Version.KingdeeK3.V150
{
    public class OrderM2 : global::RALDALIN.Client.Business.Sync.ERP.Version.KingdeeK3.V141.OrderM2
    {
        /// <summary>
        /// Returns shop orders that are still unsynced (issync 0 or 2) and not cancelled, and whose
        /// ERP order has at least one stock bill entry sourced from its lines with FStatus above 0.
        /// The {0} inside the interpolated string is the literal 0.
        /// </summary>
        public override List<RaldalinNewOrder> GetUnSyncList(IDataBase db, int shopId)
        {
            #region sql
            //普通回传
            string sql = $@"select a.orderID,a.erpOrderNo,a.issync,'' as erpWaybillcode,'' as erpTEL,ISNULL(bill.storageID,'') as storageID
                            from raldalin_sys_data..RaldalinNewOrder a 
                            inner join SEOrder b on a.erpOrderNo=b.FBillNo
                            inner join (
                                select distinct a1.FInterID,o.FDCStockID as storageID
                                from SEOrderEntry  a1
                                inner join SEOrder b1 on a1.FInterID=b1.FInterID
                                inner join ICStockBillEntry o on a1.FInterId=o.FSourceInterId and a1.FEntryID=o.FSourceEntryID and o.FSourceTranType={FTranType}
                                inner join ICStockBill o1 on o1.FInterID=o.FInterID
                                where 
                                -- Not EXISTS(select id from raldalin_sys_data..RaldalinOrderM2CallBack where erpOrderNo=o1.FBillNo) and
                                o1.FStatus>{0} and b1.FTranType={FTranType}
                            ) bill on bill.FInterID=b.FInterID

                            where (a.issync=0 or a.issync=2) and b.FTranType={FTranType}  and a.isCancel=0 
                            AND a.shopId={shopId}";

            // An order whose lines shipped from two warehouses comes back as two rows, because the
            // subquery is distinct on FInterID and storageID together.
            return db.GetEntityList<RaldalinNewOrder>(sql);
            #endregion
        }

        public override PageResult<List<RaldalinNewOrder>> GetUnSyncOrderStopList(IDataBase db, QueryOrderParam param)
        {
            #region sql

            string whereCase = $@"select a.orderID
                            from raldalin_sys_data..RaldalinNewOrder a
                            inner join SEOrder b on a.erpOrderNo=b.FBillNo and b.FTranType={FTranType}
                            where a.shopID={param.ShopId} and b.FClosed=1 and a.issync!=1 and a.isCancel=0 and a.SyncOrderStopOutStorage=0 
                            and exists(
	                            select a2.FInterID,a2.FEntryID,a2.FMrpClosed,a3.FInterID 
	                            from SEOrderEntry a2
	                            left join (
		                            select a1.FInterID,a1.FEntryID,a1.FMrpClosed
		                            from SEOrderEntry  a1
		                            inner join SEOrder b1 on a1.FInterID=b1.FInterID
		                            inner join ICStockBillEntry o on a1.FInterId=o.FSourceInterId and a1.FEntryID=o.FSourceEntryID and o.FSourceTranType={FTranType}
		                            inner join ICStockBill o1 on o1.FInterID=o.FInterID
		                            where b1.FTranType={FTranType} and a1.FInterID=b.FInterID
	                            ) a3 on a2.FInterID=a3.FInterID and a2.FEntryID=a3.FEntryID
	                            where a2.FInterID=b.FInterID and a3.FInterID is null
                            )
            ";

            // Only orderID is selected, and the query is paged as subquery y.
            db.AddSelect("(" + whereCase + ") y", "y.orderID");
            db.PageSize = param.PageSize;

            int recordCount, pageCount;

            List<RaldalinNewOrder> list = db.GetResultToList<RaldalinNewOrder>(param.PageIndex, out recordCount, out pageCount);

            return new PageResult<List<RaldalinNewOrder>>
            {
                data = list,
                pageCount = pageCount,
                pageSize = param.PageSize,
                rowCount = recordCount
            };
            #endregion
        }

        /// <summary>
        /// Builds the shipment callback data for one e-shop order and its ERP bill number.
        /// </summary>
        public override OrderCallBackParam GetEshopOrderDetailItem(IDataBase db, RaldalinConfig cfg, string orderId, string erpOrder)
        {
            // The car-number column name comes from the ExtInfo entry with keyword carNoFeild, or
            // else FHeadSelfB0163. It is put into the SQL only after ExistCarNo finds it on
            // ICStockBill.
            string carNoFeild = cfg.ExtInfo?.Find(i => i.KeyWord == "carNoFeild")?.KeyValue ?? "FHeadSelfB0163";
            string pField = ",c.FExplanation";
            if (ExistCarNo(db, carNoFeild))
            {
                pField = pField + $",c.{carNoFeild}";
            }

            #region sql
            // First result set: ERP lines of stock bills made from this sales order, limited to
            // products mapped to e-shop SKUs of this shop whose e-shop items still have erpQty
            // below qty. pField adds FExplanation and the car-number column in both the inner and
            // the outer select.
            string sql = $@"select 
                            b.FNumber as PtypeId,
                            a.FCommitQty as Qty,
                            b.FItemID as Pid,
                            q.EcShopSkuID,
                            0 AS IsGift,
                            q.OwnerID,
                            0 as itemID,
                            c.FBillNo as ErpOrderId{pField}
                        from SEOrderEntry a
                        left JOIN SEOrder bill on  a.FInterID=bill.FInterID and bill.FTranType={FTranType}
                        left join t_ICItem b on  a.FItemID=b.FItemID
                        left join raldalin_sys_data..RaldalinProductRelations q on b.FItemID=q.ErpProductID  and q.shopID=@shopID
                        left join (
                            select distinct a1.FInterID,c.FBillNo{pField}
                            from SEOrderEntry  a1
                            inner join SEOrder b1 on a1.FInterID=b1.FInterID
                            inner join ICStockBillEntry o on a1.FInterId=o.FSourceInterId and a1.FEntryID=o.FSourceEntryID and o.FSourceTranType={FTranType}
                            inner join ICStockBill c on c.FInterID=o.FInterID
                            where 
                            -- Not EXISTS(select id from raldalin_sys_data..RaldalinOrderM2CallBack where erpOrderNo=c.FBillNo) and
                            c.FStatus>{0} and b1.FTranType={FTranType}
                            and b1.FBillNo=@erpBillcode
                        ) c on c.FInterID=a.FInterID
                        where  b.FItemID=q.ErpProductID  
                        and  q.EcShopSkuID  in(select  goodsID  from  raldalin_sys_data..RaldalinNewOrderItems where  orderID=@orderId and erpQty<qty  and shopID=@shopID)
                        and  a.FInterID = c.FInterID;";

            // Second result set: the same unfinished e-shop items, ordered by itemID and
            // goodsType.
            sql += " select * from  raldalin_sys_data..RaldalinNewOrderItems where  orderID=@orderId and erpQty<qty  and shopID=@shopID order BY itemID asc,goodsType asc;";
            db.AddInParam("shopID", cfg.shopID);
            db.AddInParam("orderId", orderId);
            db.AddInParam("erpBillcode", erpOrder);
            var ds = db.GetDataSet(sql);

            var callback = new OrderCallBackParam
            {
                ErpDt = ds.Tables[0],
                ecdt = ds.Tables[1]
            };
            // ErpDt ends up holding this copy, taken before GetOrderItems runs, not the table that
            // call was given.
            var erpDt = ds.Tables[0].Copy();
            callback.ecdt = OrderCallBackUtil.GetOrderItems(callback);

            callback.ErpDt = erpDt;

            if (erpDt != null && erpDt.Rows != null && erpDt.Rows.Count > 0)
            {
                // The remark and car number are read from the first ERP row only, and the car
                // number is skipped when its column was not selected.
                string remark = erpDt.Rows[0]["FExplanation"]?.ToString();
                string carNo = erpDt.Columns.Contains(carNoFeild) ? erpDt.Rows[0][carNoFeild]?.ToString() : null;

                // Example: remark 'fragile' with no car number gives \r\n发货备注：fragile. With no ERP
                // rows, ErpCallBackRemark is left unset.
                var sb = new StringBuilder();
                if (!string.IsNullOrWhiteSpace(remark))
                {
                    sb.Append($"\r\n发货备注：{remark}");
                }
                if (!string.IsNullOrWhiteSpace(carNo))
                {
                    sb.Append($"\r\n车号：{carNo}");
                }

                callback.ErpCallBackRemark = sb.ToString();
            }

            return callback;

            #endregion
        }

        protected bool ExistCarNo(IDataBase db, string carNoFeild)
        {
            #region check

            // Looks up the column name for ICStockBill in the SQL Server catalog, passing the name
            // as a parameter.
            string sql = "SELECT 1 FROM sysCOLUMNs WHERE id =object_id('ICStockBill') and name = @carNoFeild";
            db.AddInParam("carNoFeild", carNoFeild);
            return db.GetBoolean(sql);
            #endregion
        }
    }
}
