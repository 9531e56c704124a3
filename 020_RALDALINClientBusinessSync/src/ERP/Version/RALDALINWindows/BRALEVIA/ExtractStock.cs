/*
 * Loads a shop's stock snapshot from ERP export files into RaldalinExtractStockOriginal, and lists
 * warehouses as a paged result from RaldalinExtractStock. DoWhileStock checks whether a stock sync
 * is allowed and records its start, finish or error through ETLSyncTimesHelper. Between those
 * steps it empties the original table and calls inserStock. inserStock reads the rows through
 * BRALEVIADataHelper and merges them by warehouse and product code. It then sends the merged rows
 * as batched, parameterised INSERT statements, each batch in its own transaction.
 */
using RALDALIN.Client.Business.Sync.ERP.Version.RALDALINWindows.Base;
using RALDALIN.Client.Infrastructure;
using RALDALIN.Client.Infrastructure.DataBase;
using RALDALIN.Client.Infrastructure.Extension;
using RALDALIN.Client.Model;
using RALDALIN.Client.Model.LANMENEX;
using RALDALIN.Client.Model.QueryParam;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Web;

namespace RALDALIN.Client.Business.Sync.ERP.Version.RALDALINWindows.BRALEVIA
{
    public class ExtractStock : global::RALDALIN.Client.Business.Sync.ERP.Version.RALDALINWindows.Base.ExtractStock
    {
        /// <summary>
        /// 下载ERP数据
        /// </summary>
        public override void DoWhileStock(IDataBase db, ExtractQueryPageParam param)
        {
            // When ETLSyncTimesHelper reports that no stock sync should run for this shop, the
            // method returns without touching status or data.
            if (!ETLSyncTimesHelper.getSyncExtractState(param.shopId, EnumETLSyncTimesType.stock))
                return;
            try
            {
                // 更新执行时间
                ETLSyncTimesHelper.setInfo(param.shopId, EnumETLSyncTimesType.stock, EnumETLSyncTimesStatus.start);
                // 清空数据
                db.ExecSQL("delete from RaldalinExtractStockOriginal;");
                // 插入单据
                inserStock(db, param);
                ETLSyncTimesHelper.setInfo(param.shopId, EnumETLSyncTimesType.stock, EnumETLSyncTimesStatus.finshed);
            }
            catch (Exception ex)
            {
                // The exception is recorded as the error status with its message and not rethrown,
                // so the caller sees a normal return.
                ETLSyncTimesHelper.setInfo(param.shopId, EnumETLSyncTimesType.stock, EnumETLSyncTimesStatus.error, ex.Message);
            }
        }
        /// <summary>
        /// Rebuilds RaldalinExtractStockOriginal from the export files configured under the shop's
        /// erpFilPath setting.
        /// </summary>
        public void inserStock(IDataBase db, ExtractQueryPageParam pageParam)
        {
            // The file location comes from the shop's erpFilPath app setting, keyed by the shop id
            // as a string, and ClawsStock returns all rows at once.
            BRALEVIADataHelper wd = new BRALEVIADataHelper(WebConfigHelper.GetappSettings(pageParam.shopId.ToString(), "erpFilPath"));
            List<BRALEVIADataTableRow> datas = wd.ClawsStock();

            try
            {

                // Rows sharing STOCKTYPE and PRODCODE become one table row, e.g. two file rows for
                // type A and product P1 with quantities 3 and 5 yield one INSERT with qty 8.
                var rowsGroup = datas.GroupBy(l => new { l.STOCKTYPE, l.PRODCODE }); 
                var updateSql = "";
                int num = 0;
                //添加参数
                foreach (var rows in rowsGroup)
                {
                    // Name, unit and date come from the first row of the group only; later rows in
                    // the group contribute just their quantity.
                    var rowFirst = rows.FirstOrDefault();
                    //添加单据主表数据
                    updateSql += string.Format(@"INSERT INTO RaldalinExtractStockOriginal (WarehouseId,WarehouseNo,WarehouseName,ErpProductId,ErpProductNo,ErpProductName,ErpProductBrandName,qty,Price,UnitId,UnitName,UnitBarCode,JobNumber,OutFactoryDate,UsefulEndDate,EcProductId,EcProductNo,EcProductName,AddTime) VALUES (@WarehouseId_{0},@WarehouseNo_{1},@WarehouseName_{2},@ErpProductId_{3},@ErpProductNo_{4},@ErpProductName_{5},@ErpProductBrandName_{6},@qty_{7},@Price_{8},@UnitId_{9},@UnitName_{10},@UnitBarCode_{11},@JobNumber_{12},@OutFactoryDate_{13},@UsefulEndDate_{14},@EcProductId_{15},@EcProductNo_{16},@EcProductName_{17},@AddTime_{18});",
                        num, num, num, num, num, num, num, num, num, num, num, num, num, num, num, num, num, num, num);
                    // Each parameter name carries the running num suffix so that the many INSERTs
                    // concatenated into updateSql bind to distinct parameters; warehouse id,
                    // number and name all take STOCKTYPE.
                    db.AddInParam(string.Format("WarehouseId_{0}", num), rowFirst.STOCKTYPE.Trim());
                    db.AddInParam(string.Format("WarehouseNo_{0}", num), rowFirst.STOCKTYPE.Trim());
                    db.AddInParam(string.Format("WarehouseName_{0}", num), rowFirst.STOCKTYPE.Trim());
                    db.AddInParam(string.Format("ErpProductId_{0}", num), rowFirst.PRODCODE.Trim());
                    db.AddInParam(string.Format("ErpProductNo_{0}", num), rowFirst.PRODCODE.Trim());
                    db.AddInParam(string.Format("ErpProductName_{0}", num), rowFirst.PRODNAME.Trim());
                    db.AddInParam(string.Format("ErpProductBrandName_{0}", num), "");
                    // Quantities are summed after conversion with ToDecimalIfNull.
                    db.AddInParam(string.Format("qty_{0}", num), rows.Sum(s => s.PRODQUANTITY.ToDecimalIfNull()));
                    db.AddInParam(string.Format("Price_{0}", num), "0");
                    db.AddInParam(string.Format("UnitId_{0}", num), rowFirst.PRODUNIT.Trim());
                    db.AddInParam(string.Format("UnitName_{0}", num), rowFirst.PRODUNIT.Trim());
                    db.AddInParam(string.Format("UnitBarCode_{0}", num), "");
                    db.AddInParam(string.Format("JobNumber_{0}", num), "");
                    db.AddInParam(string.Format("OutFactoryDate_{0}", num), "");
                    // STOCKDATE is stored in the UsefulEndDate column.
                    db.AddInParam(string.Format("UsefulEndDate_{0}", num), rowFirst.STOCKDATE);
                    db.AddInParam(string.Format("EcProductId_{0}", num), "");
                    db.AddInParam(string.Format("EcProductNo_{0}", num), "");
                    db.AddInParam(string.Format("EcProductName_{0}", num), "");
                    db.AddInParam(string.Format("AddTime_{0}", num), DateTime.Now.ToString("s"));

                    // Since the check runs before num is incremented, the first flush holds only
                    // group 0. After that, each flush at num 20, 40 and so on holds 20 statements
                    // (groups 1 to 20, then 21 to 40).
                    if (num % 20 == 0)
                    {
                        db.BeginTransaction();
                        db.ExecSQL(updateSql);
                        updateSql = "";
                        db.CommitTransaction();
                    }
                    num++;
                }
                // Any groups added since the last multiple of 20 are sent here, e.g. with 25
                // groups, groups 21 to 24 go in this final batch.
                if (!updateSql.IsNullOrEmpty())
                {
                    db.BeginTransaction();
                    db.ExecSQL(updateSql);
                    db.CommitTransaction();
                }


            }
            catch (Exception)
            {
                // The exception is passed on unchanged to DoWhileStock, which records it as the
                // sync error.
                throw;
            }
        }

        #region 获取仓库列表
        /// <summary>
        /// Warehouses are listed from RaldalinExtractStock, grouped so each warehouse id, number and
        /// name combination appears once, with empty EC mapping columns.
        /// </summary>
        public override PageResult<List<ErpWarehouseInfo>> GetWarehousePageList(IDataBase db, QueryPageParam query)
        {
            // Warehouses are read from RaldalinExtractStock, not from the Original table that
            // inserStock fills. The GROUP BY in the subquery makes each warehouse id, number and
            // name combination count once toward rowCount and pageCount.
            db.PageSize = query.pageSize;
            string clmSql = @" select   WarehouseId,
                                      WarehouseNo,
                                      WarehouseName,
                                     '' ecWarehouseId,
                                     '' ecWarehouseCode,
                                     '' ecWarehouseName  from RaldalinExtractStock group by WAREHOUSEID,WAREHOUSENO,WAREHOUSENAME";
            // The grouped query is wrapped as derived table y, and y.warehouseId is passed as the
            // second AddSelect argument for the paged select.
            db.AddSelect(@"(" + clmSql + ")y", @"y.warehouseId");

            int rowCount;
            int pageCount;
            DataTable dt = db.GetResultToTable(query.pageIndex, out rowCount, out pageCount);
            return new PageResult<List<ErpWarehouseInfo>>
            {
                data = dt.ToEntitiyList<ErpWarehouseInfo>(),
                pageCount = pageCount,
                rowCount = rowCount,
                pageSize = query.pageSize
            };

        }
        #endregion 
    }
}
