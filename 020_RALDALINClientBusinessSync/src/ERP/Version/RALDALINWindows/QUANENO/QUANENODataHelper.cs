/*
 * Shares one static lock and one static Excel cache across all shops. Each Excel getter, holding
 * the lock, reloads every xls/xlsx file in the shop's erpFilePath into ds and then maps the first
 * sheet of the first cached file whose name contains its marker. Because ds is rebuilt on every
 * call and shared, the read must stay inside the same lock as the load; C# locks are re-entrant,
 * so the nested lock in loadData does not block. The Claws methods read one named table from the
 * newest XML file in the same folder and tidy store, product and warehouse names.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Data;
using System.Web;
using System.IO;
using System.Xml;
using System.Text.RegularExpressions;
using RALDALIN.Client.Infrastructure.Excel;
using RALDALIN.Client.Infrastructure.Extension;
using RALDALIN.Client.Infrastructure;

namespace RALDALIN.Client.Business.Sync.ERP.Version.RALDALINWindows.QUANENO
{
    /// <summary>
    /// This class reads the export files found in each shop's erpFilePath: Excel sheets through a
    /// shared cache, and the newest XML file on each call.
    /// </summary>
    public class QUANENODataHelper
    {


        /// <summary>
        /// Guards ds and the folder reads; both the Excel and the XML paths lock on it.
        /// </summary>
        public static object _lkc = new object();
        /// <summary>
        /// Keys are bare file names, not paths; the whole dictionary is replaced on each load, so
        /// it holds only the files of the shop loaded last.
        /// </summary>
        public static Dictionary<string, DataSet> ds = null;
        public static void loadData(int shopId)
        {
            lock (_lkc)
            {
                // The folder comes from the shop's own settings section, keyed by the shop id as a
                // string.
                loadItemdata(WebConfigHelper.GetappSettings(shopId.ToString(), "erpFilePath"));
            }
        }

        private static void loadItemdata(string filePath)
        {
            var filenames = getFiles(filePath);

            // When no Excel file is found, the cache is cleared, so no earlier data is returned.
            if (filenames == null || filenames.Length == 0)
            {
                ds = null;
                return;
            }

            ds = new Dictionary<string, DataSet>();
            foreach (var fie in filenames)
            {
                DataSet ddr = new DataSet();
                // A null DataSet from the reader is skipped, so that file adds no key.
                ddr = NPOIExcelHelper.ReadToDataSet(fie.FullName);
                if (ddr != null)
                {
                    // File names are unique within one folder, so Add meets no duplicate key here.
                    ds.Add(fie.Name, ddr);
                }
            }
        }
        /// <summary>
        /// 按文件名读取数据表
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="name">文件名</param>
        /// <returns></returns>
        public static  List<T> getOBJ<T>(string name,int Index) where T : class, new()
        {
            List<T> datas = new List<T>();

            // getOBJ takes no lock itself; the getters hold the lock across load and read.
            if (ds == null || ds.Count == 0)
                return datas;
            // The first entry whose key contains name and maps to a non-null list wins; any later
            // matching file is not read, e.g. with keys "a_X.xls" and "b_X.xlsx" and name "X",
            // only the one enumerated first is used.
            foreach (var keysor in ds)
            {
                if (keysor.Key.Contains(name))
                {

                    // Index picks the sheet by position; every getter here passes 0, the first
                    // sheet.
                    var tmplist = keysor.Value.Tables[Index].ToEntitiyList<T>(true,false);
                    if (tmplist != null)
                    {
                        datas.AddRange(tmplist);
                        break;
                    }
                }
            }
            return datas;
        }

        public static FileInfo[] getFiles(string filePath)
        {
            // GetFiles on a folder that does not exist throws DirectoryNotFoundException.
            DirectoryInfo root = new DirectoryInfo(filePath);

            // A case-insensitive "xls" substring matches both .xls and .xlsx. Files are ordered
            // newest first by last write time.
            FileInfo[] files = root.GetFiles().Where(x => x.Extension.ToLower().Contains("xls")).OrderByDescending(f => f.LastWriteTime).ToArray();
            return files;
        }

        /// <summary>
        /// 获取销售列表
        /// </summary>
        /// <returns></returns>
        public static List<QUANENOSaleBill> getSaleBill(int shopId)
        {
            // Same pattern in each Excel getter: lock, reload the whole folder, then map one sheet
            // while still holding the lock.
            lock (_lkc)
            {
                loadData(shopId);
                return getOBJ<QUANENOSaleBill>("销售列表",0);
            }
        }

        /// <summary>
        /// 获取销售核销列表
        /// </summary>
        /// <returns></returns>
        public static List<QUANENOVerificationBill> getVerificationBill(int shopId)
        {
            lock (_lkc)
            {
                loadData(shopId);
                return getOBJ<QUANENOVerificationBill>("销售一览表", 0);
            }
        }

        /// <summary>
        /// 获取销售退货列表
        /// </summary>
        /// <returns></returns>
        public static List<QUANENOSaleBill> getSaleReturnBill(int shopId)
        {
            List<QUANENOSaleBill> bills;
            lock (_lkc)
            {
                loadData(shopId);
                // Rows are captured inside the lock and changed after it is released; they are new
                // objects, so no shared state is touched.
                bills = getOBJ<QUANENOSaleBill>("销售退货单",0);
            }
            // Every returned row has BillType and Type overwritten, whatever the sheet held for
            // those properties.
            bills?.ForEach(data =>
            {
                data.BillType = "退货销售单";
                data.Type = "IN";
            });
            return bills;
        }


        /// <summary>
        /// 获取库存统计列表
        /// </summary>
        /// <returns></returns>
        public static List<QUANENOGoodsStock> getGoodsStocks(int shopId)
        {
            lock (_lkc)
            {
                loadData(shopId);
                return getOBJ<QUANENOGoodsStock>("库存统计列表", 0);
            }
        }

        public static List<QUANENOGoodsFactStock> getGoodsFactStocks(int shopId)
        {
            lock (_lkc)
            {
                loadData(shopId);
                return getOBJ<QUANENOGoodsFactStock>("实时库存", 0);
            }
        }

        /// <summary>
        /// 商品
        /// </summary>
        /// <returns></returns>
        public static List<QUANENODataTableRow> ClawsProduct(int shopId)
        {
           // The Claws methods differ only in the table code passed to GetData; each call re-reads
           // and re-parses the XML file.
           return GetData(shopId, "DmsDataProduct");
        }

        /// <summary>
        /// 客户
        /// </summary>
        /// <returns></returns>
        public static List<QUANENODataTableRow> ClawsCustomer(int shopId)
        {
            return GetData(shopId, "DmsDataStore");
        }

        /// <summary>
        /// 库存
        /// </summary>
        /// <returns></returns>
        public static List<QUANENODataTableRow> ClawsStock(int shopId)
        {
           return GetData(shopId, "DmsDataStock");
        }

        /// <summary>
        /// 采购
        /// </summary>
        /// <returns></returns>
        public static List<QUANENODataTableRow> ClawsCg(int shopId)
        {
            return GetData(shopId, "DmsDataPurchase");
        }

        /// <summary>
        /// 销售
        /// </summary>
        /// <returns></returns>
        public static List<QUANENODataTableRow> ClawsXs(int shopId)
        {
            return GetData(shopId, "DmsDataSale");
        }

        /// <summary>
        /// 入库单
        /// </summary>
        /// <returns></returns>
        public static List<QUANENODataTableRow> ClawsQt(int shopId)
        {
            return GetData(shopId, "DmsDataInout");
        }

        /// <summary>
        /// 读取XML数据表的行
        /// </summary>
        /// <param name="name">数据表编码</param>
        /// <returns></returns>
        private static List<QUANENODataTableRow> GetData(int shopId, string name)
        {
            var results = new List<QUANENODataTableRow>();
            XmlDocument xmldoc = new XmlDocument();
            // A null resolver stops Load from resolving external DTDs or entities referenced by
            // the file.
            xmldoc.XmlResolver = null;
            // Holding the same lock keeps XML reads from running alongside an Excel reload.
            lock (_lkc)
            {
                var root = new DirectoryInfo(WebConfigHelper.GetappSettings(shopId.ToString(), "erpFilePath"));
                // Only the newest XML file by last write time is read, and any older files are
                // ignored.
                FileInfo[] files = root.GetFiles().Where(x => x.Extension.ToLower().Contains("xml")).OrderByDescending(f => f.LastWriteTime).ToArray();
                if (files.Length == 0)
                {
                    // A folder with no XML file gives an empty list; no cache is involved.
                    return new List<QUANENODataTableRow>();
                }
                xmldoc.Load(files[0].FullName);
                // Selects the row elements of the table under the data root whose code attribute
                // equals name; an unknown code gives an empty node list and so an empty result.
                var rows = xmldoc.SelectNodes($"/data/table[@code='{name}']/row");

                foreach (XmlNode ptr in rows)
                {
                    // Each attribute is read through ?., so a missing attribute leaves the
                    // property null; PRODAMOUNT and PRODQUANTITY fall back to 0 instead.
                    var item = new QUANENODataTableRow()
                    {
                        BILLCODE = ptr.Attributes["BILLCODE"]?.Value,
                        BILLDATE = ptr.Attributes["BILLDATE"]?.Value,
                        TXNDATE = ptr.Attributes["TXNDATE"]?.Value,
                        BILLSTATE = ptr.Attributes["BILLSTATE"]?.Value,
                        BILLTYPE = ptr.Attributes["BILLTYPE"]?.Value,
                        CONTACT = ptr.Attributes["CONTACT"]?.Value,
                        DELIVERYADDR = ptr.Attributes["DELIVERYADDR"]?.Value,
                        DELIVERYDATE = ptr.Attributes["DELIVERYDATE"]?.Value,
                        DELIVERYQTY = ptr.Attributes["DELIVERYQTY"]?.Value,
                        ORDERDATE = ptr.Attributes["ORDERDATE"]?.Value,
                        PRODAMOUNT = ptr.Attributes["PRODAMOUNT"]?.Value.ToDecimalIfNull() ?? 0,
                        PRODBARCODE = ptr.Attributes["PRODBARCODE"]?.Value,
                        PRODCODE = ptr.Attributes["PRODCODE"]?.Value,
                        PRODNAME = ptr.Attributes["PRODNAME"]?.Value,
                        PRODNUM = ptr.Attributes["PRODNUM"]?.Value,
                        PRODPRICE = ptr.Attributes["PRODPRICE"]?.Value,
                        PRODQUANTITY = ptr.Attributes["PRODQUANTITY"]?.Value.ToDecimalIfNull() ?? 0,
                        PRODSPEC = ptr.Attributes["PRODSPEC"]?.Value,
                        PRODSTATE = ptr.Attributes["PRODSTATE"]?.Value,
                        PRODUNIT = ptr.Attributes["PRODUNIT"]?.Value,
                        PRODUNIT1 = ptr.Attributes["PRODUNIT1"]?.Value,
                        PRODUNIT2 = ptr.Attributes["PRODUNIT2"]?.Value,
                        PRODUNIT3 = ptr.Attributes["PRODUNIT3"]?.Value,
                        REMARK = ptr.Attributes["REMARK"]?.Value,
                        STOCKDATE = ptr.Attributes["STOCKDATE"]?.Value,
                        STOCKTYPE = ptr.Attributes["STOCKTYPE"]?.Value,
                        STOREADDR = ptr.Attributes["STOREADDR"]?.Value,
                        STORECODE = ptr.Attributes["STORECODE"]?.Value,
                        STORENAME = ptr.Attributes["STORENAME"]?.Value,
                        STORESTATE = ptr.Attributes["STORESTATE"]?.Value,
                        SUPPLIERCODE = ptr.Attributes["SUPPLIERCODE"]?.Value,
                        SUPPLIERNAME = ptr.Attributes["SUPPLIERNAME"]?.Value,
                        TEL = ptr.Attributes["TEL"]?.Value,
                        UNITRATE1 = ptr.Attributes["UNITRATE1"]?.Value,
                        UNITRATE2 = ptr.Attributes["UNITRATE2"]?.Value,
                        UNITRATE3 = ptr.Attributes["UNITRATE3"]?.Value,
                    };
                    results.Add(item);

                }
            }
            // Name cleanup runs after the lock is released, on the newly built rows only.
            string patternStoreName = "-(?<storename>.*)&";
            string patternProductName = "(?<productname>.*)&";
            string patternStockType = "&(?<stocktype>.*)";
            results.ForEach(r =>
            {

                if (!r.STORENAME.IsNullOrWhiteSpace())
                {
                    // Regex.Split with "&" splits on the literal ampersand; a name without one
                    // gives a single element.
                    string[] aa = Regex.Split(r.STORENAME, "&");
                    if (aa.Length > 1)
                    {
                        // Both halves must contain '-'; the text after the first '-' of each half
                        // is kept, e.g. "A-x&B-y" becomes "x&y", and a half without '-' leaves the
                        // name unchanged.
                        if (aa[0].Split('-').Length > 1 && aa[1].Split('-').Length > 1)
                        {
                            r.STORENAME = aa[0].Split('-')[1] + "&" + aa[1].Split('-')[1];
                        }
                    }
                    else
                    {
                        var m = Regex.Match(r.STORENAME, patternStoreName);
                        if (m.Success)
                        {
                            r.STORENAME = m.Groups["storename"].Value;
                        }
                    }
                }
              
                if (!r.PRODNAME.IsNullOrWhiteSpace())
                {
                    // The greedy group keeps everything before the last '&', e.g. "Tea&500g" gives
                    // "Tea" and "a&b&c" gives "a&b"; a name with no '&' stays as it is.
                    var m = Regex.Match(r.PRODNAME, patternProductName);
                    if (m.Success)
                    {
                        r.PRODNAME = m.Groups["productname"].Value;
                    }
                }
                if (!r.STOCKTYPE.IsNullOrWhiteSpace())
                {
                    // The match starts at the first '&' and keeps everything after it, e.g.
                    // "01&Main" gives "Main"; a value with no '&' stays as it is.
                    var m = Regex.Match(r.STOCKTYPE, patternStockType);
                    if (m.Success)
                    {
                        r.STOCKTYPE = m.Groups["stocktype"].Value;
                    }
                }
            });
            return results;
        }


    }

    /// <summary>
    /// 销售单
    /// </summary>
    public class QUANENOSaleBillIndex
    {
        /// <summary>
        /// 单据类型
        /// </summary>
        public string BillType { get; set; } = "01-销售发货";

        /// <summary>
        /// 单据编号
        /// </summary>
        [Description("单据编号")]
        public string BillCode { get; set; }

        /// <summary>
        /// 业务日期
        /// </summary>
        [Description("业务日期")]
        public string BillDate { get; set; }

        /// <summary>
        /// 客户名称
        /// </summary>
        [Description("客户名称")]
        public string StoreName { get; set; }

        /// <summary>
        /// 客户编码
        /// </summary>
        [Description("客户编号")]
        public string StoreCode { get; set; }
        /// <summary>
        /// 商品编号
        /// </summary>
        [Description("商品编号")]
        public string ProdCode { get; set; }

        /// <summary>
        /// 商品名称
        /// </summary>
        [Description("商品名称")]
        public string ProdName { get; set; }

        /// <summary>
        /// 单位
        /// </summary>
        [Description("单位")]
        public string ProdUnit { get; set; }

        /// <summary>
        ///  折后单价
        /// </summary>
        [Description("折后单价")]
        public string ProdPrice { get; set; }

        /// <summary>
        ///  数量
        /// </summary>
        [Description("销售数量")]
        public string ProdQuantity { get; set; }

        /// <summary>
        ///  实收金额
        /// </summary>
        [Description("实收金额")]
        public string ProdAmount { get; set; }

        /// <summary>
        /// 数量
        /// </summary>
        [Description("销售数量")]
        public string ProdNum { get; set; }
        /// <summary>
        /// From here on the properties carry no Description attribute, unlike those above; BillType
        /// and StockType start with default values, so they hold text even when never set.
        /// </summary>
        public string OrderDate { get; set; }

        public string DeliveryDate { get; set; }

        public string DeliveryQty { get; set; }

        public string DeliveryAddr { get; set; }
        public string BillState { get; set; }
        public string Remark { get; set; }

        /// <summary>
        /// Type is a free string here; nothing in this document assigns it for this class.
        /// </summary>
        public string Type { get; set; }

        /// <summary>
        /// 商品规格
        /// </summary>
        [Description("规格")]
        public string ProdSpec { get; set; }

        /// <summary>
        /// 仓库
        /// </summary>
        public string StockType { get; set; } = "平度分仓";
    }

    /// <summary>
    /// 销售单
    /// </summary>
    public class QUANENOSaleBill
    {
        /// <summary>
        /// 单据类型
        /// </summary>
        public string BillType { get; set; } = "01-销售发货";

        /// <summary>
        /// 单据编号
        /// </summary>
        [Description("单据编号")]
        public string BillCode { get; set; }

        /// <summary>
        /// 业务日期
        /// </summary>
        [Description("业务日期")]
        public string BillDate { get; set; }

        /// <summary>
        /// 客户名称
        /// </summary>
        [Description("客户名称")]
        public string StoreName { get; set; }

        /// <summary>
        /// 客户编码
        /// </summary>
        [Description("客户编号")]
        public string StoreCode { get; set; }

        /// <summary>
        /// 商品编号
        /// </summary>
        [Description("商品编号")]
        public string ProdCode { get; set; }

        /// <summary>
        /// 商品名称
        /// </summary>
        [Description("商品名称")]
        public string ProdName { get; set; }

        /// <summary>
        /// 单位
        /// </summary>
        [Description("单位")]
        public string ProdUnit { get; set; }

        /// <summary>
        ///  折后单价
        /// </summary>
        [Description("折后单价")]
        public string ProdPrice { get; set; }

        /// <summary>
        ///  数量
        /// </summary>
        [Description("数量")]
        public string ProdQuantity { get; set; }

        /// <summary>
        ///  实收金额
        /// </summary>
        [Description("总额")]
        public string ProdAmount { get; set; }

        /// <summary>
        ///  仓库
        /// </summary>
        [Description("出库仓库")]
        public string StockType { get; set; }
        /// <summary>
        ///  仓库
        /// </summary>
        [Description("入库仓库")]
        public string StockInType { get; set; }

        /// <summary>
        /// 数量
        /// </summary>
        [Description("数量")]
        public string ProdNum { get; set; }
        /// <summary>
        /// OrderDate through Remark carry no Description attribute, unlike the properties above
        /// them.
        /// </summary>
        public string OrderDate { get; set; }

        public string DeliveryDate { get; set; }

        public string DeliveryQty { get; set; }

        public string DeliveryAddr { get; set; }
        public string BillState { get; set; }
        public string Remark { get; set; }

        /// <summary>
        /// getSaleReturnBill sets this to "IN" on every return row, overwriting whatever was read.
        /// </summary>
        public string Type { get; set; }

        /// <summary>
        /// 商品规格
        /// </summary>
        [Description("规格")]
        public string ProdSpec { get; set; }
    }

    /// <summary>
    /// 销售单
    /// </summary>
    public class QUANENOVerificationBill
    {

        /// <summary>
        /// 单据编号
        /// </summary>
        [Description("销售订单号")]
        public string BillCode { get; set; }

        /// <summary>
        /// 业务日期
        /// </summary>
        [Description("订单时间")]
        public string BillDate { get; set; }

        /// <summary>
        /// 单据类型
        /// </summary>
        [Description("销售类型")]
        public string BillType { get; set; }
        /// <summary>
        /// 客户名称
        /// </summary>
        [Description("客户名称")]
        public string StoreName { get; set; }

        /// <summary>
        /// 客户编码
        /// </summary>
        [Description("客户ID")]
        public string StoreCode { get; set; }

        /// <summary>
        /// 商品编号
        /// </summary>
        [Description("商品编码")]
        public string ProdCode { get; set; }

        /// <summary>
        /// 商品名称
        /// </summary>
        [Description("商品名称")]
        public string ProdName { get; set; }

        /// <summary>
        /// 单位
        /// </summary>
        [Description("小单位")]
        public string ProdUnit { get; set; }

        /// <summary>
        ///  折后单价
        /// </summary>
        [Description("小单位核销单价")]
        public string ProdPrice { get; set; }

        /// <summary>
        ///  数量
        /// </summary>
        [Description("小单位数（换算后）")]
        public string ProdQuantity { get; set; }

        /// <summary>
        ///  实收金额
        /// </summary>
        [Description("核销小计")]
        public string ProdAmount { get; set; }

        /// <summary>
        ///  仓库
        /// </summary>
        [Description("仓库")]
        public string StockType { get; set; }
        /// <summary>
        ///  仓库
        /// </summary>
        [Description("退货仓库")]

        public string StockInType { get; set; }


        /// <summary>
        /// These delivery and date properties carry no Description attribute, unlike BillState and
        /// Remark below.
        /// </summary>
        public string OrderDate { get; set; }

        public string DeliveryDate { get; set; }

        public string DeliveryQty { get; set; }

        public string DeliveryAddr { get; set; }

        /// <summary>
        ///  结清状态
        /// </summary>
        [Description("结清状态")]
        public string BillState { get; set; }
        /// <summary>
        ///  备注
        /// </summary>
        [Description("整单备注")]
        public string Remark { get; set; }
        /// <summary>
        /// Type is a free string; nothing in this document assigns it for verification rows.
        /// </summary>
        public string Type { get; set; }

        /// <summary>
        /// 商品规格
        /// </summary>
        [Description("商品规格")]
        public string ProdSpec { get; set; }
    }



    /// <summary>
    /// 采购单
    /// </summary>
    public class QUANENOBuyBill : QUANENOSaleBill
    {

        /// <summary>
        /// Inherits every QUANENOSaleBill property, including the BillType default, and adds only
        /// Id.
        /// </summary>
        public string Id { get; set; }
    }

    /// <summary>
    /// 其他入库
    /// </summary>
    public class WFBHQTRDBill : QUANENOSaleBill
    {
        /// <summary>
        /// Like QUANENOBuyBill, this adds only Id to the inherited sale-bill properties.
        /// </summary>
        public string Id { get; set; }
    }


    /// <summary>
    /// 库存统计
    /// </summary>
    public class QUANENOGoodsStock
    {
        /// <summary>
        /// 商品编号
        /// </summary>
        [Description("商品编号")]
        public string ProdCode { get; set; }

        /// <summary>
        /// 商品名称
        /// </summary>
        [Description("商品名称")]
        public string ProdName { get; set; }

        /// <summary>
        /// 数量
        /// </summary>
        [Description("可用库存")]
        public string ProdQuantity { get; set; }

        /// <summary>
        /// 单位
        /// </summary>
        [Description("单位")]
        public string ProdUnit { get; set; }

        /// <summary>
        /// 仓库
        /// </summary>
        [Description("属性")]
        public string StockType { get; set; }
    }

    /// <summary>
    /// Same five properties as QUANENOGoodsStock, all strings; inserStock inserts these rows as
    /// read, while QUANENOGoodsStock rows are grouped and summed first.
    /// </summary>
    public class QUANENOGoodsFactStock
    {
        /// <summary>
        /// 商品编号（管理编号）
        /// </summary>
        
        [Description("管理编码")]
        public string ProdCode { get; set; }

        /// <summary>
        /// 商品名称
        /// </summary>
        [Description("商品名称")]
        public string ProdName { get; set; }

        /// <summary>
        /// 数量 小单位数
        /// </summary>
        [Description("实际数（小单位）")]
        public string ProdQuantity { get; set; }

        /// <summary>
        /// 单位
        /// </summary>
        [Description("小单位")]
        public string ProdUnit { get; set; }

        /// <summary>
        /// 仓库
        /// </summary>
        [Description("仓库")]
        public string StockType { get; set; }
    }
}
