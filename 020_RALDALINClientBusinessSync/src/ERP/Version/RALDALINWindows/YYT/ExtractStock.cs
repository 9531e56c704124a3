using RALDALIN.Client.Business.Sync.ERP.Version.RALDALINWindows.Base;
using RALDALIN.Client.Infrastructure;
using RALDALIN.Client.Infrastructure.DataBase;
using RALDALIN.Client.Infrastructure.Excel;
using RALDALIN.Client.Infrastructure.Extension;
using RALDALIN.Client.Model;
using RALDALIN.Client.Model.QueryParam;
using RALDALIN.SDK;
using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Linq;
using System.Web;

namespace RALDALIN.Client.Business.Sync.ERP.Version.RALDALINWindows.YYT
{
    /// <summary>
    /// 盈科通 商品同步
    /// </summary>
    public class ExtractStock : Base.ExtractStock
    {
        public override void DoWhileStock(IDataBase db, ExtractQueryPageParam param)
        {
            //检查是否要同步商品库存
            if (!ETLSyncTimesHelper.getSyncExtractState(param.shopId, EnumETLSyncTimesType.stock)) return;

            try
            {
                // The start status is written before any work, so a run that stops mid-way stays
                // visible as started.
                ETLSyncTimesHelper.setInfo(param.shopId, EnumETLSyncTimesType.stock, EnumETLSyncTimesStatus.start);
                // The staging table is cleared before the insert so it only ever holds this run's
                // rows. A failure part way through leaves it partly filled while the status is
                // recorded as error.
                db.ExecSQL("delete from RaldalinExtractStockOriginal;");
                //数据处理
                inserStock(db, param);
                ETLSyncTimesHelper.setInfo(param.shopId, EnumETLSyncTimesType.stock, EnumETLSyncTimesStatus.finshed);
            }
            catch (Exception ex)
            {
                // Exceptions are swallowed after recording the message, so callers never see a
                // failure and must read the sync status instead.
                ETLSyncTimesHelper.setInfo(param.shopId, EnumETLSyncTimesType.stock, EnumETLSyncTimesStatus.error, ex.Message);
            }

        }


        public void inserStock(IDataBase db, ExtractQueryPageParam pageParam)
        {
            List<YYTGoodsStock> stocks = YYTDataHelper.getGoodsStocks(pageParam.shopId);
            List<YYTProduct> products = YYTDataHelper.getProduct(pageParam.shopId);
            // When stocks is null, the Count read in the loop below throws. An empty list just
            // inserts nothing.
            if (stocks != null && stocks.Any())
            {
                // Rows that agree on code, date, barcode, name, unit and stock type are merged and
                // their quantities summed, with blank or unparsable values taken as 0. For
                // example, rows of 3 and 5 in one warehouse become one row of 8. Remark is reset
                // to an empty string.
                stocks = stocks.GroupBy(n => new
                {
                    n.ProdCode,
                    n.StockDate,
                    n.ProdNum,
                    n.ProdName,
                    n.ProdUnit,
                    n.StockType
                }).Select(n => new YYTGoodsStock
                {
                    ProdCode = n.Key.ProdCode,
                    ProdName = n.Key.ProdName,
                    ProdQuantity = n.Sum(k => k.ProdQuantity.ToDecimalIfNull(0)).ToString(),
                    ProdNum = n.Key.ProdNum,
                    ProdUnit = n.Key.ProdUnit,
                    Remark = "",
                    StockDate = n.Key.StockDate,
                    StockType = n.Key.StockType
                }).ToList();
            }

            string sql = "";
            // Each row adds 19 parameters suffixed with its index i, so names stay unique across
            // the whole run. The batch is flushed after row 0 and then after rows 20, 40 and so
            // on; 45 rows go out as statements for 1, 20, 20 and a final 4.
            for (int i = 0, len = stocks.Count; i < len; i++)
            { 
                YYTGoodsStock row = stocks[i];
                // Codes are matched after trimming both sides, because cell text from the
                // spreadsheets may carry surrounding spaces. When no product matches, the row is
                // skipped.
                var product = products.FirstOrDefault(x => x.ProdCode.Trim() == row.ProdCode.Trim());
                if (product == null) continue;

                sql += string.Format("INSERT INTO RaldalinExtractStockOriginal (WarehouseId,WarehouseNo,WarehouseName,ErpProductId,ErpProductNo,ErpProductName,ErpProductBrandName,qty,Price,UnitId,UnitName,UnitBarCode,JobNumber,OutFactoryDate,UsefulEndDate,EcProductId,EcProductNo,EcProductName,AddTime) VALUES (@WarehouseId_{0},@WarehouseNo_{1},@WarehouseName_{2},@ErpProductId_{3},@ErpProductNo_{4},@ErpProductName_{5},@ErpProductBrandName_{6},@qty_{7},@Price_{8},@UnitId_{9},@UnitName_{10},@UnitBarCode_{11},@JobNumber_{12},@OutFactoryDate_{13},@UsefulEndDate_{14},@EcProductId_{15},@EcProductNo_{16},@EcProductName_{17},@AddTime_{18});", i, i, i, i, i, i, i, i, i, i, i, i, i, i, i, i, i, i, i);
                // StockType is the only warehouse value in the stock rows, so it fills the id,
                // number and name columns alike.
                db.AddInParam(string.Format("WarehouseId_{0}", i), row.StockType.Trim());
                db.AddInParam(string.Format("WarehouseNo_{0}", i), row.StockType.Trim());
                db.AddInParam(string.Format("WarehouseName_{0}", i), row.StockType.Trim());
                db.AddInParam(string.Format("ErpProductId_{0}", i), product.Id.Trim());
                db.AddInParam(string.Format("ErpProductNo_{0}", i), row.ProdCode.Trim());
                db.AddInParam(string.Format("ErpProductName_{0}", i), product.ProdName.Trim());
                db.AddInParam(string.Format("ErpProductBrandName_{0}", i), "");
                db.AddInParam(string.Format("qty_{0}", i), row.ProdQuantity.Trim());
                db.AddInParam(string.Format("Price_{0}", i), "0");
                db.AddInParam(string.Format("UnitId_{0}", i), row.ProdUnit.Trim());
                db.AddInParam(string.Format("UnitName_{0}", i), row.ProdUnit.Trim());
                db.AddInParam(string.Format("UnitBarCode_{0}", i), "");
                db.AddInParam(string.Format("JobNumber_{0}", i), "");
                db.AddInParam(string.Format("OutFactoryDate_{0}", i), "");
                db.AddInParam(string.Format("UsefulEndDate_{0}", i), "");
                db.AddInParam(string.Format("EcProductId_{0}", i), "");
                db.AddInParam(string.Format("EcProductNo_{0}", i), "");
                db.AddInParam(string.Format("EcProductName_{0}", i), "");
                db.AddInParam(string.Format("AddTime_{0}", i), DateTime.Now.ToString(""));

                if (i % 20 == 0)
                {
                    db.ExecSQL(sql);
                    sql = "";
                }
            }
            // Sends whatever rows remain since the last flush. It is empty when the last index was
            // itself a flush point.
            if (!sql.IsNullOrEmpty())
            {
                db.ExecSQL(sql);
            }
        }

    }

    /// <summary>
    /// 盈科通数据提取
    /// </summary>
    public class YYTDataHelper
    {
        public static object _lkc = new object();

        /// <summary>
        /// 数据缓存时间
        /// </summary>
        public static int cacheTimeMuites = 120;
        /// <summary>
        /// 数据过期时间
        /// </summary>
        public static DateTime cacheTime = DateTime.MinValue;
        /// <summary>
        /// 缓存数据所属门店
        /// </summary>
        public static int cacheShopId;


        /// <summary>
        /// 将数据读取到DateSet
        /// </summary>
        /// <param name="shopId">门店ID</param>
        public static void loadData(int shopId)
        {
            lock (_lkc)
            {
                // Reuses the cached sheets of the same shop until cacheTime passes. The check sits
                // inside the lock so that concurrent callers read the folder only once.
                if (cacheTime > DateTime.Now && ds != null && cacheShopId == shopId) return;
                cacheShopId = shopId;
                loadItemdata(WebConfigHelper.GetappSettings(shopId.ToString(), "erpFilPath"));
            }
        }
        public static List<DataSet> ds = null;
        /// <summary>
        /// 将数据读取到DateSet
        /// </summary>
        /// <param name="filePath">文件目录</param>
        private static void loadItemdata(string filePath)
        {
            var files = getFiles(filePath);
            // When no file was created today, ds is cleared, so the getters fail as on a first load
            // instead of reading earlier or another shop's data. Every later call tries again
            // because the cache stays expired.
            if (files == null || files.Length == 0)
            {
                ds = null;
                return;
            }
            // A new list replaces the old one, so sheets from earlier files are dropped and not
            // merged.
            ds = new List<DataSet>();
           
            foreach (var file in files)
            {
                DataSet dr = new DataSet();
                dr = NPOIExcelHelper.ReadToDataSet(file.FullName);
                if (dr != null)
                {
                    ds.Add(dr);
                }
            }
            // The expiry is set only after every file has been read. An exception from a file
            // leaves the cache expired, so the next call reloads it.
            cacheTime = DateTime.Now.AddMinutes(cacheTimeMuites);
        }
        /// <summary>
        /// 获取字表数据
        /// </summary>
        /// <typeparam name="T">实体类型</typeparam>
        /// <param name="Index">表序号</param>
        public static List<T> getOBJ<T>(int shopId, int Index) where T : class, new()
        {
            // Rows of sheet Index from every loaded workbook are concatenated in file-creation
            // order. A workbook with fewer sheets throws here. The lock is held across load and
            // read, so another shop's load cannot swap ds in between.
            List<T> datas = new List<T>();
            lock (_lkc)
            {
                loadData(shopId);
                foreach (var item in ds)
                {
                    var data = item.Tables[Index];
                    var _datas = data.ToEntitiyList<T>();
                    if (_datas != null)
                    {
                        datas.AddRange(_datas);
                    }
                }
            }
            return datas;
        }

        #region 文件相关处理
        public static FileInfo[] getFiles(string filePath)
        {
            // Midnight today in local time. The filter is strict, so only files created after
            // midnight count.
            var d = DateTime.Now.ToString("yyyy-MM-dd 00:00:00").ToDateTimeIfNull(DateTime.MinValue);
            DirectoryInfo dir = new DirectoryInfo(filePath);
            // Sorting oldest first keeps the results of getOBJ in the order the exports were
            // created.
            return dir.GetFiles().Where(x => x.CreationTime > d).OrderBy(f => f.CreationTime).ToArray();

        }
        #endregion


        #region 获取数据
        /// <summary>
        /// Each getter relies on a fixed sheet position: 0 sales, 1 purchase, 2 other inbound, 3
        /// stock, 4 products, 5 stores.
        /// </summary>
        public static List<YYTSaleBill> getSaleBill(int shopId)
        {
            return getOBJ<YYTSaleBill>(shopId, 0);
        }
        public static List<YYTBuyBill> getBuyBill(int shopId)
        {
            return getOBJ<YYTBuyBill>(shopId, 1);
        }

        public static List<YYTProduct> getProduct(int shopId)
        {
            return getOBJ<YYTProduct>(shopId, 4);
        }
        public static List<YYTStore> getStore(int shopId)
        {
            return getOBJ<YYTStore>(shopId, 5);
        }
        public static List<YYTGoodsStock> getGoodsStocks(int shopId)
        {
            return getOBJ<YYTGoodsStock>(shopId, 3);
        }

        public static List<YYTQTRDBill> getQTRDBill(int shopId)
        {
            return getOBJ<YYTQTRDBill>(shopId, 2);
        }
        #endregion



    }

    public class YYTSaleBill
    {
        /// <summary>
        /// 单据号
        /// </summary>
        public string BillCode
        {
            get;
            set;
        }
        /// <summary>
        /// 单据日期
        /// </summary>
        public string BillDate
        {
            get;
            set;
        }
        /// <summary>
        /// 单据类型
        /// </summary>
        public string BillType
        {
            get;
            set;
        }
        /// <summary>
        /// 仓库名称
        /// </summary>
        public string StoreName
        {
            get;
            set;
        }
        /// <summary>
        /// 仓库代码
        /// </summary>
        public string StoreCode
        {
            get;
            set;
        }
        /// <summary>
        /// 商品代码
        /// </summary>
        public string ProdCode
        {
            get;
            set;
        }
        /// <summary>
        /// 商品名称
        /// </summary>
        public string ProdName
        {
            get;
            set;
        }
        /// <summary>
        /// 商品单位
        /// </summary>
        public string ProdUnit
        {
            get;
            set;
        }
        /// <summary>
        /// 商品单价
        /// </summary>
        public string ProdPrice
        {
            get;
            set;
        }
        /// <summary>
        /// 商品数量
        /// </summary>
        public string ProdQuantity
        {
            get;
            set;
        }
        /// <summary>
        /// 商品金额
        /// </summary>
        public string ProdAmount
        {
            get;
            set;
        }
        /// <summary>
        /// 库存类别
        /// </summary>
        public string StockType
        {
            get;
            set;
        }
        /// <summary>
        /// 商品条码
        /// </summary>
        public string ProdNum
        {
            get;
            set;
        }
        /// <summary>
        /// 订单日期
        /// </summary>
        public string OrderDate
        {
            get;
            set;
        }
        /// <summary>
        /// 交货日期
        /// </summary>
        public string DeliveryDate
        {
            get;
            set;
        }
        /// <summary>
        /// 已交货数量
        /// </summary>
        public string DeliveryQty
        {
            get;
            set;
        }
        /// <summary>
        /// 送货地址
        /// </summary>
        public string DeliveryAddr
        {
            get;
            set;
        }
        /// <summary>
        /// 单据状态
        /// </summary>
        public string BillState
        {
            get;
            set;
        }
        /// <summary>
        /// 备注 
        /// </summary>
        public string Remark
        {
            get;
            set;
        }
        /// <summary>
        /// 类别 销售：s,采购：p
        /// </summary>
        public string Type
        {
            get;
            set;
        }
    }

    /// <summary>
    /// 采购单
    /// </summary>
    public class YYTBuyBill : YYTSaleBill
    {
        /// <summary>
        /// 唯一ID
        /// </summary>
        public string Id { get; set; }
    }

    /// <summary>
    /// 其他入库
    /// </summary>
    public class YYTQTRDBill : YYTSaleBill
    {
        /// <summary>
        /// 唯一ID
        /// </summary>
        public string Id { get; set; }
    }

    /// <summary>
    /// 商品分仓库存
    /// </summary>
    public class YYTGoodsStock
    {

        /// <summary>
        /// 库存日期
        /// </summary>
        public string StockDate { get; set; }
        /// <summary>
        /// 商品代码
        /// </summary>
        public string ProdCode { get; set; }
        /// <summary>
        /// 商品名称
        /// </summary>
        public string ProdName { get; set; }
        /// <summary>
        /// 业务结存数量
        /// </summary>
        public string ProdQuantity { get; set; }
        /// <summary>
        /// 单位
        /// </summary>
        public string ProdUnit { get; set; }
        /// <summary>
        /// 商品条码
        /// </summary>
        public string ProdNum { get; set; }
        /// <summary>
        ///  库存类别
        /// </summary>
        public string StockType { get; set; }
        /// <summary>
        /// 备注
        /// </summary>
        public string Remark { get; set; }

    }

    public class YYTProduct
    {
        /// <summary>
        /// 商品代码
        /// </summary>
        public string ProdCode { get; set; }
        /// <summary>
        /// 商品条码
        /// </summary>
        public string ProdBarCode { get; set; }
        /// <summary>
        /// 商品名称
        /// </summary>
        public string ProdName { get; set; }
        /// <summary>
        /// 商品规格
        /// </summary>
        public string ProdSpec { get; set; }
        /// <summary>
        /// 商品单位
        /// </summary>
        public string ProdUnit { get; set; }
        /// <summary>
        /// 商品单位1
        /// </summary>
        public string ProdUnit1 { get; set; }
        /// <summary>
        /// 商品单位2
        /// </summary>
        public string ProdUnit2 { get; set; }
        /// <summary>
        /// 商品单位3
        /// </summary>
        public string ProdUnit3 { get; set; }
        /// <summary>
        /// 商品单价1
        /// </summary>
        public string ProdPrice { get; set; }
        /// <summary>
        /// 商品单位1与商品单位的转换比
        /// </summary>
        public string UnitRate1 { get; set; }
        /// <summary>
        /// 商品单位2与商品单位的转换比
        /// </summary>
        public string UnitRate2 { get; set; }
        /// <summary>
        /// 商品单位3与商品单位的转换比
        /// </summary>
        public string UnitRate3 { get; set; }
        /// <summary>
        /// 备注
        /// </summary>
        public string Remark { get; set; }
        /// <summary>
        /// 唯一ID
        /// </summary>
        public string Id { get; set; }
    }
    /// <summary>
    /// 仓库信息
    /// </summary>
    public class YYTStore
    {
        /// <summary>
        /// ERP系统中仓库代码
        /// </summary>
        public string StoreCode { get; set; }
        /// <summary>
        /// ERP系统中仓库名称
        /// </summary>
        public string StoreName { get; set; }
        /// <summary>
        /// ERP系统中仓库地址
        /// </summary>
        public string StoreAddr { get; set; }
        /// <summary>
        /// ERP系统中仓库联系人
        /// </summary>
        public string Contact { get; set; }
        /// <summary>
        /// 联系人电话
        /// </summary>
        public string Tel { get; set; }
        /// <summary>
        /// 备注
        /// </summary>
        public string Remark { get; set; }
        /// <summary>
        /// 唯一ID
        /// </summary>
        public string Id { get; set; }
    }
}
