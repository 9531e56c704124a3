/*
 * Reads reconciliation figures and row lists from the extract tables in a MySQL database.
 * GetUploadInfo compares ERP order and stock totals from stored procedures with what the extract
 * tables hold, and returns them in one result row. GetUploadOrders and GetUploadStocks return the
 * extract rows for a shop. Each method prefixes every table and procedure name with DBName, and
 * binds its parameters before executing its query.
 */
using System.Collections.Generic;
using System.Linq;

using RALDALIN.Client.Infrastructure.DataBase;
using RALDALIN.Client.Model;
using RALDALIN.Client.Infrastructure;
using RALDALIN.Client.Infrastructure.Extension;
using Newtonsoft.Json;
using RALDALIN.Client.Business.Sync.RALDALIN.InterFace;
using RALDALIN.Client.Model.LANMENEX;

namespace RALDALIN.Client.Business.Sync.RALDALIN.IndependentMySql
{
    public class RaldalinExtractDataDal : IRaldalinExtractDataDal
    {
        /// <summary>
        /// Placed in front of every table and procedure name in this class, so RaldalinExtractStock
        /// becomes raldalin_sys_data.RaldalinExtractStock.
        /// </summary>
        protected override string DBName
        {
            get { return "raldalin_sys_data."; }
        }
        public override ErpGetUploadInfoOrderResult GetUploadInfo(IDataBase db, ErpGetUploadInfoOrderParam query)
        {
            // Two temporary tables receive procedure output, the ERP order counts for the time
            // window and an ERP stock snapshot. The final select cross-joins one row each of order
            // sums and the stock snapshot with four stock aggregates filtered by share status or
            // warning type. ERP orders are left-joined to extract orders with IsSync>=0, so orders
            // without an extract row add nothing to the log or upload sums, and IFNULL reports
            // empty warning sets as 0. Both tables are dropped at the end, since CREATE TEMPORARY
            // TABLE without IF NOT EXISTS fails while they still exist in the session.
            var strSql = string.Format(@"
					CREATE TEMPORARY TABLE TABLE_TEMP (
						erpOrderId VARCHAR ( 100 ),
						erpOrderNo VARCHAR ( 100 ),
						erpbillItemCount int,
						erpbillQty DECIMAL ( 20, 8 ),
						erpbillTotal DECIMAL ( 20, 8 ) 
					);
					CREATE TEMPORARY TABLE TABLE_TEMP1 (
						erpStockQty DECIMAL ( 20, 8 ),
						erpStockCount INT
					);

					insert into TABLE_TEMP(erpOrderId,erpOrderNo,erpbillItemCount,erpbillQty,erpbillTotal)
					CALL {0}RALDALIN_Extract_GetErpOrderCount(@stime,@etime);

					insert into TABLE_TEMP1(erpStockQty,erpStockCount)
					CALL {0}RALDALIN_Extract_GetErpStockCount();

					SELECT 
						a.*,
						b.*,
						c.*,
						D.*,
					  IFNULL(E.doubtfulStockQty,0) doubtfulStockQty,
						IFNULL(E1.overflowStockQty,0) overflowStockQty	
						FROM (
						  SELECT
							SUM(a.erpbillItemCount) erpbillCount,
							SUM(a.erpbillQty) erpbillQty,
							SUM(b.DetailRowCount) logBillCount,
							SUM(b.DetailQty) logBillQty,
							SUM(b.SharedDetailRowCount) uploadBillCount,
							SUM(b.SharedDetailQty) uploadBillQty,		
							SUM(B.UnShareBrandQty) DoubtfulBillQty,
							SUM(B.SharedUnBrandQty) overflowBillQty		
							FROM	TABLE_TEMP AS A
							LEFT JOIN {0}RaldalinExtractOrder b ON A.erpOrderid= b.erpOrderid AND a.erporderno= b.erporderno and b.IsSync>=0		
					) a,TABLE_TEMP1 b,
						(SELECT SUM(ABS(qty)) logStockQty,count(1) logStockCount from {0}RaldalinExtractStock where IsSync>=0) c,
						(SELECT SUM(ABS(qty)) uploadStockQty,count(1) uploadStockCount from {0}RaldalinExtractStock where IsSync>=0 AND ShareStatus=1) D,
						(SELECT SUM(ABS(qty)) doubtfulStockQty,count(1) doubtfulStockCount from {0}RaldalinExtractStock where IsSync>=0 AND WarningType=1) E,		
						(SELECT SUM(ABS(qty)) overflowStockQty,count(1) overflowStockCount from {0}RaldalinExtractStock where IsSync>=0 AND WarningType=2) E1;
		
							TRUNCATE TABLE TABLE_TEMP;		
							TRUNCATE TABLE TABLE_TEMP1;		
							DROP TABLE TABLE_TEMP;		
							DROP TABLE TABLE_TEMP1;
		

            ", DBName);
            // stime and etime bound the window passed to the order-count procedure.
            db.AddInParam("stime", query.startTime);
            db.AddInParam("etime", query.endTime);

            return db.GetDataTable(strSql).ToEntity<ErpGetUploadInfoOrderResult>();
        }
        public override List<RaldalinExtractOrder> GetUploadOrders(IDataBase db, ErpTriggerCheckDataParam queryParam)
        {
            db.AddInParam("startTime", queryParam.startTime);
            db.AddInParam("endTime", queryParam.endTime);
            db.AddInParam("shopId", queryParam.shopId);
            // Returns the shop's extract orders whose billupdatetime falls between the two bounds,
            // and BETWEEN includes both ends.
            var strSql = string.Format(@"SELECT  ErpOrderId,OrderType,ErpOrderNo,DataVersion FROM {0}QCTEXTRACTORDER
                                where shopId=@shopId and  billupdatetime  between @startTime and @endTime", DBName);

            return db.GetEntityList<RaldalinExtractOrder>(strSql);
        }

        public override List<RaldalinExtractStock> GetUploadStocks(IDataBase db, string shopId)
        {
            db.AddInParam("shopId", shopId);
            // Returns all of the shop's extract stock rows, with no IsSync filter, unlike the
            // stock sums in GetUploadInfo.
            var strSql = @"SELECT  WarehouseId,WarehouseNo,ErpProductId,ErpProductNo,Qty FROM " + DBName + @"RaldalinExtractStock WHERE shopId=@shopId";

            return db.GetEntityList<RaldalinExtractStock>(strSql);
        }
    }
}
