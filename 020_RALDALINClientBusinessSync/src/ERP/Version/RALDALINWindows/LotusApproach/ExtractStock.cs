/*
 * Rebuilds the RaldalinExtractStockOriginal table from a desktop database's movement table,
 * starting from a fixed date. DoWhileStock checks the sync state, records the start, empties the
 * table and calls inserStock, then records either finished or the error message. inserStock loads
 * the distinct product/warehouse pairs, every detail row since the start date and the warehouse
 * list. For each pair, getInfo works out a quantity from the movements back to the latest "k" row,
 * and GetOriginalStock writes one row.
 */
using System;
using System.Linq;
using System.Data;
using RALDALIN.Client.Infrastructure;
using RALDALIN.Client.Infrastructure.Extension;
using RALDALIN.Client.Model;
using RALDALIN.Client.Model.QueryParam;
using RALDALIN.Client.Infrastructure.DataBase;

namespace RALDALIN.Client.Business.Sync.ERP.Version.RALDALINWindows.LotusApproach
{
    /// <summary>
    /// 库存落库存
    /// </summary>
    public class ExtractStock : Base.ExtractStock
    {
        public override void DoWhileStock(IDataBase db, ExtractQueryPageParam param)
        {
            //检测是否已开始同步
            if (!ETLSyncTimesHelper.getSyncExtractState(param.shopId, EnumETLSyncTimesType.stock))
            {
                // When the state check fails, it returns without recording any status.
                return;
            }
            try
            {
                ETLSyncTimesHelper.setInfo(param.shopId, EnumETLSyncTimesType.stock, EnumETLSyncTimesStatus.start);
                // The table is emptied first, so each run replaces the previous snapshot; an
                // exception during inserStock leaves it holding only the rows written so far and
                // records the error status.
                db.ExecSQL(@"delete from RaldalinExtractStockOriginal;");//清空
                     
                inserStock(db, param);//开始抽取                                 

                //记录结束同步
                ETLSyncTimesHelper.setInfo(param.shopId, EnumETLSyncTimesType.stock, EnumETLSyncTimesStatus.finshed);
            }
            catch (Exception ex)
            {
                ETLSyncTimesHelper.setInfo(param.shopId, EnumETLSyncTimesType.stock, EnumETLSyncTimesStatus.error, ex.Message);
            }
        }



        /// <summary>
        /// 单据起始时间
        /// </summary>
        /// <returns></returns>
        private DateTime getStartBillTime()
        {
            // Both queries keep only rows dated on or after this fixed day.
            return DateTime.Parse("2024-07-15 00:00:00");
        }

        private String GetDetailOriginalSql()
        {
            DateTime dt = getStartBillTime();
            // Rows come back oldest first, which getInfo relies on when it walks them backward;
            // the date is placed between # marks as a date literal.
            string sql = $@"
                  
                   SELECT 
                        a.日期 as billDate,
                        a.单号 AS erpOrderId,
                        a.单号 AS erpOrderNo,
                        a.单别 AS OrderTypeCode,
                        a.商品编号 as  ErpProductId,
                        a.商品编号 as ErpProductNo,
                        a.入库数量 as inqty,
                        a.销售数量 as qty,
                        a.销售单价 as Price,
                        a.库名编号 as WarehouseId
                        FROM 德芙 a
                        WHERE a.日期>=#" + dt.ToDateStr() + @"#
                        ORDER BY a.日期";
            return sql;
        }

        private string GetIndexOriginalSql()
        {
            DateTime dt = getStartBillTime();
            // DISTINCT yields one row per product, warehouse, name and unit; the inner join drops
            // products missing from pinzhong, and rows with no warehouse or product are excluded.
            string sql = $@"
                   SELECT 
                        DISTINCT
                        a.商品编号 AS ErpProductId,
                        a.库名编号 AS wareHouseId,
                        b.商品名称 as ErpProductName,
                        b.单位 as UnitName
                        FROM 德芙 a
                        INNER JOIN pinzhong b ON a.商品编号=b.商品编号 
                        where a.日期>=#" + dt.ToDateStr() + @"# AND  a.库名编号 IS NOT NULL AND a.商品编号 IS NOT null";
            return sql;
        }

        /// <summary>
        /// 执行库存插入数据库
        /// </summary>
        /// <param name="db"></param>
        /// <param name="pageParam"></param>
        /// <returns></returns>
        public void inserStock(IDataBase db , ExtractQueryPageParam pageParam)
        {
            //索引表
            var indexDt = db.MultiDb.DB.GetDataTable(GetIndexOriginalSql());
            //明细销售表
            var detail = db.MultiDb.DB.GetDataTable(GetDetailOriginalSql());
            //获取仓库表数据
            var wareHouse = db.MultiDb.DB.GetDataTable(@"select * from 仓库 WHERE 库名 IS NOT null");
            // Each pair gives at most one insert; pairs with no matching detail rows return null
            // and are skipped.
            foreach (DataRow dr in indexDt.Rows)
            {
                string erpProductId = dr["ErpProductId"].ToString();
                string wareHouseId = dr["wareHouseId"].ToString();
                var model = getInfo(wareHouseId, erpProductId, detail, wareHouse);

                if (model != null)
                {
                    model.ErpProductName = dr["ErpProductName"].ToString();
                    model.UnitName = dr["UnitName"].ToString();
                    GetOriginalStock(db, model);
                }
            }
        }

        protected RaldalinExtractStock getInfo(string wareHouseId,string skuId, DataTable detail, DataTable wareHouse)
        {
            // Single quotes are doubled so the value can sit inside a quoted DataTable.Select
            // filter.
            string skuFilter = skuId == null ? null : skuId.Replace("'", "''");
            string wareHouseFilter = wareHouseId == null ? null : wareHouseId.Replace("'", "''");
            DataRow[] details = detail.Select($@"ErpProductId='{skuFilter}' and  wareHouseId='{wareHouseFilter}'");
            if (details == null || details.Length == 0)
            {
                return null;
            }
            // Only the first matching warehouse row is used for the name; if there is none, the
            // name is empty.
            DataRow[] wareHouses = wareHouse.Select($"编号='{wareHouseFilter}' "); 
            RaldalinExtractStock model = new RaldalinExtractStock();
            model.Qty = 0;
            model.ErpProductId = skuId;
            model.ErpProductNo = skuId;
            model.WarehouseId = wareHouseId;
            model.WarehouseNo = wareHouseId;
            model.WarehouseName = wareHouses.Length > 0 ? wareHouses[0]["库名"].ToString() : "";

            decimal outQty = 0;
            decimal inQty = 0;
            // The walk runs from the newest detail row to the oldest. "x" rows add to the sold
            // quantity, "r" rows add to the received quantity, and the first "k" row reached ends
            // the walk. For example, rows k(in 100), x(30), r(in 10), x(5) give out 35 and in 110,
            // so Qty is 75.
            for (int i = details.Length-1; i > -1; i--)
            {
                string orderTypeCode = details[i]["OrderTypeCode"].ToString();
                switch (orderTypeCode)
                {
                    case "x":
                        outQty += details[i]["qty"].ToString().ToDecimalIfNull(0);
                        break;
                    case "r":
                        inQty += details[i]["inqty"].ToString().ToDecimalIfNull(0);
                        break;
                    case "k"://入货单为起点
                        inQty += details[i]["inqty"].ToString().ToDecimalIfNull(0);
                        model.Qty = inQty - outQty;
                        return model;
                    default:
                        break;
                }
            }
            // If no "k" row is reached, Qty stays 0 no matter what was summed.
            return model;
        }

        private bool GetOriginalStock(IDataBase db, RaldalinExtractStock model)
        {
            // The values are bound by name to the @-parameters in the INSERT below; Price is
            // always 0, UnitId takes the unit name, and the columns the source lacks get empty
            // strings.
            db.AddInParam("WarehouseId", model.WarehouseId);
            db.AddInParam("WarehouseNo", model.WarehouseNo);
            db.AddInParam("WarehouseName", model.WarehouseName);
            db.AddInParam("ErpProductId", model.ErpProductId);
            db.AddInParam("ErpProductNo", model.ErpProductNo);
            db.AddInParam("ErpProductName", model.ErpProductName);
            db.AddInParam("ErpProductBrandName", model.ErpProductBrandName);
            db.AddInParam("qty", model.Qty);
            db.AddInParam("Price", 0);
            db.AddInParam("UnitId", model.UnitName);
            db.AddInParam("UnitName", model.UnitName);
            db.AddInParam("UnitBarCode", "");
            db.AddInParam("JobNumber", "");  
            db.AddInParam("OutFactoryDate", "");
            db.AddInParam("UsefulEndDate", "");
            db.AddInParam("EcProductId", "");
            db.AddInParam("EcProductNo", "");
            db.AddInParam("EcProductName", "");
            // AddTime is stored as text holding the local time of this insert.
            db.AddInParam("AddTime", DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss"));
            var sql = @"INSERT INTO RaldalinExtractStockOriginal (WarehouseId,WarehouseNo,WarehouseName,ErpProductId,ErpProductNo,ErpProductName,ErpProductBrandName,qty,Price,UnitId,UnitName,UnitBarCode,JobNumber,OutFactoryDate,UsefulEndDate,EcProductId,EcProductNo,EcProductName,AddTime) VALUES (@WarehouseId,@WarehouseNo,@WarehouseName,@ErpProductId,@ErpProductNo,@ErpProductName,@ErpProductBrandName,@qty,@Price,@UnitId,@UnitName,@UnitBarCode,@JobNumber,@OutFactoryDate,@UsefulEndDate,@EcProductId,@EcProductNo,@EcProductName,@AddTime);";
            return db.ExecSQL(sql);
        }
    }
}
