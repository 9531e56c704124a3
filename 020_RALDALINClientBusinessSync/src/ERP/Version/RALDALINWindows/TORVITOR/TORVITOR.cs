using RALDALIN.Client.Infrastructure.DBF;
using RALDALIN.Client.Infrastructure.Log;
using System;
using System.Collections.Generic;

namespace RALDALIN.Client.Business.Sync.ERP.Version.RALDALINWindows.TORVITOR
{
    /// <summary>
    /// Reads the ERP's DBF export files from one folder, each file mapped to a row type by column
    /// name.
    /// </summary>
    public class TORVITORDataHelper
    {
        /// <summary>
        /// Folder holding the export files; a trailing backslash is optional.
        /// </summary>
        public string Directory { get; set; }

        /// <summary>
        /// Fixed file names expected in that folder, one per kind of export.
        /// </summary>
        const string CustomerFileName = "tl_mskh.dbf";
        const string ProductFileName = "tl_mssp.dbf";
        const string StockFileName = "tl_mskc.dbf";
        const string CgFileName = "tl_mscg.dbf";
        const string XsFileName = "tl_msxs.dbf";
        const string QtFileName = "tl_msqt.dbf";

        public TORVITORDataHelper(string directory)
        {
            Directory = directory;
        }

        public List<TORVITORProduct> ClawsProduct()
        {
            return GetData<TORVITORProduct>(ProductFileName);
        }

        public List<TORVITORCustomer> ClawsCustomer()
        {
            return GetData<TORVITORCustomer>(CustomerFileName);
        }

        public List<TORVITORStock> ClawsStock()
        {
            return GetData<TORVITORStock>(StockFileName);
        }

        /// <summary>
        /// Cg, Xs and Qt files share the TORVITOROrder row shape.
        /// </summary>
        public List<TORVITOROrder> ClawsCg()
        {
            return GetData<TORVITOROrder>(CgFileName);
        }

        public List<TORVITOROrder> ClawsXs()
        {
            return GetData<TORVITOROrder>(XsFileName);
        }

        public List<TORVITOROrder> ClawsQt()
        {
            return GetData<TORVITOROrder>(QtFileName);
        }

        /// <summary>
        /// T needs a public parameterless constructor so DBFHelper can create one per record.
        /// </summary>
        private List<T> GetData<T>(string name) where T : class, new()
        {
            // Adds a backslash only when absent, so "D:\\exp" and "D:\\exp\\" both lead to the
            // same file path.
            return DBFHelper.GetData<T>((Directory.EndsWith("\\") ? Directory : (Directory + "\\")) + name);
        }
    }
    /// <summary>
    /// 1.商品
    /// </summary>
    public class TORVITORProduct
    {
        /// <summary>
        /// Explicit parameterless constructor meets the new() constraint of GetData.
        /// </summary>
        public TORVITORProduct() { }
        /// <summary>
        /// 商品编码
        /// </summary>
        public string PRODCODE { get; set; }
        /// <summary>
        /// 商品条码
        /// </summary>
        public string PRODBARCOD { get; set; }
        /// <summary>
        /// 商品名称
        /// </summary>
        public string PRODNAME { get; set; }
        /// <summary>
        /// 商品规格
        /// </summary>
        public string PRODSPEC { get; set; }
        /// <summary>
        /// 单位
        /// </summary>
        public string PRODUNIT { get; set; }
    }
    /// <summary>
    /// 单据
    /// </summary>
    public class TORVITOROrder
    {
        /// <summary>
        /// 单据号
        /// </summary>
        public string BILLSCODE { get; set; }
        /// <summary>
        /// 单据日期
        /// </summary>
        public string BILLDATE { get; set; }
        /// <summary>
        /// 单据类型
        /// </summary>
        public string BILLTYPE { get; set; }
        /// <summary>
        /// 客户编码
        /// </summary>
        public string STORECODE { get; set; }
        /// <summary>
        /// 客户名称
        /// </summary>
        public string STORERNAME { get; set; }
        /// <summary>
        /// 商品名称
        /// </summary>
        public string PRODNAME { get; set; }
        /// <summary>
        /// 商品编码
        /// </summary>
        public string PRODCODE { get; set; }
        /// <summary>
        /// 商品规格
        /// </summary>
        public string PRODSPEC { get; set; }
        /// <summary>
        /// 商品单位
        /// </summary>
        public string PRODUNIT { get; set; }
        /// <summary>
        /// 商品数量
        /// </summary>
        public string PRODQUANTITY { get; set; }
        /// <summary>
        /// 商品单价
        /// </summary>
        public string PRODPRICE { get; set; }
        /// <summary>
        /// 商品金额
        /// </summary>
        public string PRODAMOUNT { get; set; }
        /// <summary>
        /// 库存类别
        /// </summary>
        public string STOCKTYPE { get; set; }
        /// <summary>
        /// 有效期
        /// </summary>
        public string WXPIREDATE { get; set; }
        /// <summary>
        /// 商品批号
        /// </summary>
        public string PRODQUANTI { get; set; }
        /// <summary>
        /// 供应商编码
        /// </summary>
        public string SUPPLIERCO { get; set; }
        /// <summary>
        /// 供应商名称
        /// </summary>
        public string SUPPLIERNA { get; set; }
        /// <summary>
        /// 效期
        /// </summary>
        public string EXPIREDATE { get; set; }
    }

    /// <summary>
    /// 3.客户
    /// </summary>
    public class TORVITORCustomer
    {
        /// <summary>
        /// 客户编码
        /// </summary>
        public string STORECODE { get; set; }
        /// <summary>
        /// 客户名称
        /// </summary>
        public string STORENAME { get; set; }
        /// <summary>
        /// 客户地址
        /// </summary>
        public string STOREADDR { get; set; }
    }

    /// <summary>
    /// 6.商品库存
    /// </summary>
    public class TORVITORStock
    {
        /// <summary>
        /// 账期
        /// </summary>
        public string STOCKDATE { get; set; }
        /// <summary>
        /// 商品编码
        /// </summary>
        public string PRODCODE { get; set; }
        /// <summary>
        /// 商品名称
        /// </summary>
        public string PRODNAME { get; set; }
        /// <summary>
        /// 商品规格
        /// </summary>
        public string PRODSPEC { get; set; }
        /// <summary>
        /// 批号
        /// </summary>
        public string PRODNUM { get; set; }
        /// <summary>
        /// 商品数量
        /// </summary>
        public string PRODQUANTI { get; set; }
        /// <summary>
        /// 商品有效期
        /// </summary>
        public string PRODDATE { get; set; }
        /// <summary>
        /// 商品单位
        /// </summary>
        public string PRODUNIT { get; set; }
        /// <summary>
        /// 库存类别 1零售 2 非零售
        /// </summary>
        public string STOCKTYPE { get; set; }
    }
}
