/*
 * Builds empty DataTable column layouts for bills, bill details, finance bills, carriage
 * information and order header, body and detail rows, and translates business-type codes to
 * EnumUpOrderType values and back. It also merges e-commerce order lines by ERP product. The
 * shared Instance holds one piece of state: a lazily loaded list of column names read from the
 * connected database's catalog. GetTvpBillDataTable uses that list to decide whether to append an
 * optional column. GetDetailGouyp resolves SKU ids to ERP product relations in pages of 50, fills
 * ERP fields onto working copies of the lines, groups them by product, color, price and type, and
 * sums lines that share a color and size.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using RALDALIN.Client.Business.Sync.ERP.Interface;
using RALDALIN.Client.Infrastructure;
using RALDALIN.Client.Infrastructure.DataBase;
using RALDALIN.Client.Infrastructure.Extension;
using RALDALIN.Client.Model;
using RALDALIN.Client.Model.APIResult;
using RALDALIN.Client.Model.Enum;

namespace RALDALIN.Client.Business.Sync.ERP.Version.FZ
{
    /// <summary>
    /// Schema builders and the column-name cache are instance members reached through Instance,
    /// while the code mapping and line grouping are static and need no instance.
    /// </summary>
    public class OrderFZHelper
    {
        /// <summary>
        /// Backing field for Instance. It stays null until the getter first runs and then holds the
        /// one object whose column-name cache every later caller shares.
        /// </summary>
        private static OrderFZHelper _instance;

        /// <summary>
        /// 映鹰妥单据订单业务对象类型
        /// key:订单业务类型 value:erp更新订单类型
        /// </summary>
        public static readonly Dictionary<string, EnumUpOrderType> _EnumUpOderType = new Dictionary<string, EnumUpOrderType>()
        {
            { "7", EnumUpOrderType.Order },//销售订单改为单据 对接映鹰妥改
            { "34", EnumUpOrderType.ReturnOrder },//退货订单
            { "6", EnumUpOrderType.TransferAccountsBill },//结算单
            { "8", EnumUpOrderType.ReturnGoods },//退货单
            { "11", EnumUpOrderType.PickingList },//配货单
            { "45", EnumUpOrderType.TransferContainerAndNoMove },//拆零上架单
            { "17", EnumUpOrderType.TransferContainerAndMove },//直接上架单据
            { "252", EnumUpOrderType.TransferContainerCancelTheOrder },//拣货取消订单
            { "251", EnumUpOrderType.PickingListCancelTheOrder },//取消配货
            { "70", EnumUpOrderType.RALDALINPosModifyMessage },//微商城修改信息推送
            { "14", EnumUpOrderType.RetailBill },
            { "9", EnumUpOrderType.OtherPostBill },//其他入库单

        };

        /// <summary>
        /// 实例化
        /// </summary>
        public static OrderFZHelper Instance
        {
            // Lazy creation: the first read constructs the helper and later reads return that same
            // object, so a column list loaded once is reused by all callers of Instance.
            get
            {
                if (_instance == null)
                {
                    _instance = new OrderFZHelper();
                }
                return _instance;
            }
        }

        /// <summary>
        /// Cache of column names that TvpBillDataColoumContains fills on demand. It stays null
        /// until the first lookup, and it is overwritten rather than merged whenever
        /// getTypeTvpBillDataColumn runs. If the catalog query returns no table it stays null and
        /// is queried again on the next lookup, but an empty list is kept and never refreshed.
        /// </summary>
        List<string> tvpBillDataColumnNameList;

        /// <summary>
        /// 获取tvpBill字段
        /// </summary>
        /// <returns></returns>
        public DataTable GetTvpBill()
        {
            // Every call returns a new table with no rows, so each caller fills its own copy.
            // Column order is fixed by this initializer, and the types are mixed: IfTally,
            // IsExported, SkipFlag and RetailBackFlag are bool, AccountTime, checkdate and
            // CreateDate are DateTime, and DlyVchcode is long while vchcode is string.
            var tvp = new DataTable()
            {
                Columns = {
                    { "BillType", typeof(int) },
                    { "VchType", typeof(int) },
                    { "vchcode", typeof(string) },
                    { "Draft", typeof(int) },
                    { "Redold", typeof(string) },
                    { "Date", typeof(string) },
                    { "Number", typeof(string) },
                    { "BtypeId", typeof(string) },
                    { "BranchId", typeof(string) },
                    { "BranchId2", typeof(string) },
                    { "EtypeId", typeof(string) },
                    { "KtypeId", typeof(string) },
                    { "KtypeId2", typeof(string) },
                    { "IfCheck", typeof(string) },
                    { "Checke", typeof(string) },
                    { "Period", typeof(int) },
                    { "RedWord", typeof(string) },
                    { "Account", typeof(string) },
                    { "InputNo", typeof(string) },
                    { "Qty", typeof(decimal) },
                    { "Total", typeof(decimal) },
                    { "InvoiceTag", typeof(int) },
                    { "InvoiceTotal", typeof(decimal) },
                    { "Dtypeid", typeof(string) },
                    { "VipCardID", typeof(int) },
                    { "VipDiscount", typeof(decimal) },
                    { "BarterType", typeof(int) },
                    { "InputNO1", typeof(string) },
                    { "InputNO2", typeof(string) },
                    { "InputNO3", typeof(string) },
                    { "InputNO4", typeof(string) },
                    { "InputNO5", typeof(string) },
                    { "CheckAndAccept", typeof(int) },
                    { "IfTally", typeof(bool) },
                    { "LimitTime", typeof(string) },
                    { "DlyVchcode", typeof(long) },
                    { "ZdDiscount", typeof(decimal) },
                    { "ZdDiscountprice", typeof(decimal) },
                    { "Preferential", typeof(decimal) },
                    { "AcceptState", typeof(string) },
                    { "AtypeId", typeof(string) },
                    { "AtypeTotal", typeof(decimal) },
                    { "ExpandId", typeof(string) },
                    { "BackMoney", typeof(decimal) },
                    { "IsExported", typeof(bool) },
                    { "Flag", typeof(int) },
                    { "YSYFTotal", typeof(decimal) },
                    { "ForeignVchcode", typeof(string) },
                    { "AccountTime", typeof(DateTime) },
                    { "SiteId", typeof(int) },
                    { "RetailBackFlag", typeof(bool) },
                    { "CurrUnDoIntegral", typeof(decimal) },
                    { "LastUnDoIntegral", typeof(decimal) },
                    { "VerifyFlow", typeof(int) },
                    { "LJYSYFTotal", typeof(decimal) },
                    { "ForeVIPBalance", typeof(decimal) },
                    { "OrderList", typeof(string) },
                    { "Summary", typeof(string) },
                    { "SkipFlag", typeof(bool) },
                    { "Comment", typeof(string) },
                    { "Xw_Vsf1", typeof(string) },
                    { "Xw_Vsf2", typeof(string) },
                    { "Xw_Vsf3", typeof(string) },
                    { "Xw_Vsf4", typeof(string) },
                    { "Xw_Vsf5", typeof(string) },
                    { "Btypeid2", typeof(string) },
                    { "BranchId3", typeof(string) },
                    { "PHID", typeof(int) },
                    { "PrintNum", typeof(int) },
                    { "checkdate", typeof(DateTime) },
                    { "TypeItem", typeof(int) },
                    { "SourceVchType", typeof(int) },
                    { "BillSource", typeof(string) },
                    { "OgnVchCode", typeof(string) },
                    { "NtfList", typeof(string) },
                    { "Transit", typeof(string) },
                    { "Address", typeof(string) },
                    { "LinkMan", typeof(string) },
                    { "LinkTel", typeof(string) },
                    { "CreateDate", typeof(DateTime) },
                    { "Ems", typeof(string) },
                    { "EMSAddTel", typeof(string) }


                },
            };

            // The table is returned with columns only; callers must add the rows.
            return tvp;
        }

        /// <summary>
        /// 获取tvpBill字段
        /// </summary>
        /// <returns></returns>
        public DataTable GetTvpBillDataTable(IDataBase db)
        {
            // Builds the bill line layout column by column. Unlike the other builders, it takes a
            // database so it can inspect the live schema. Its first columns run BillType, Vchcode,
            // Vchtype, which is a different order and casing from GetTvpBill's BillType, VchType,
            // vchcode. DataTable lookups by name ignore case, but the position of each column does
            // differ.
            var dt = new DataTable();

            dt.Columns.Add("BillType", typeof(int));
            dt.Columns.Add("Vchcode", typeof(string));
            dt.Columns.Add("Vchtype", typeof(int));
            dt.Columns.Add("Draft", typeof(int));
            dt.Columns.Add("dlyorder", typeof(int));
            dt.Columns.Add("RedOld", typeof(string));
            dt.Columns.Add("RedWord", typeof(string));
            dt.Columns.Add("AtypeId", typeof(string));
            dt.Columns.Add("BtypeId", typeof(string));
            dt.Columns.Add("BranchId", typeof(string));
            dt.Columns.Add("EtypeId", typeof(string));
            dt.Columns.Add("KtypeId", typeof(string));
            dt.Columns.Add("PtypeId", typeof(string));
            dt.Columns.Add("Qty", typeof(decimal));
            dt.Columns.Add("Discount", typeof(decimal));
            dt.Columns.Add("DiscountPrice", typeof(decimal));
            dt.Columns.Add("CostPrice", typeof(decimal));
            dt.Columns.Add("CostTotal", typeof(decimal));
            dt.Columns.Add("Retailprice", typeof(decimal));
            dt.Columns.Add("Price", typeof(decimal));
            dt.Columns.Add("Total", typeof(decimal));
            dt.Columns.Add("TaxPrice", typeof(decimal));
            dt.Columns.Add("TaxTotal", typeof(decimal));
            dt.Columns.Add("Date", typeof(string));
            dt.Columns.Add("Usedtype", typeof(string));
            dt.Columns.Add("Period", typeof(int));
            dt.Columns.Add("Tax_total", typeof(decimal));
            dt.Columns.Add("Tax", typeof(decimal));
            dt.Columns.Add("DiscountTotal", typeof(decimal));
            dt.Columns.Add("CostMode", typeof(int));
            dt.Columns.Add("Unit", typeof(int));
            dt.Columns.Add("WLDZGroup", typeof(int));
            dt.Columns.Add("PDetail", typeof(int));
            dt.Columns.Add("Dtypeid", typeof(string));
            dt.Columns.Add("InvoiceTag", typeof(int));
            dt.Columns.Add("InvoiceTotal", typeof(decimal));
            dt.Columns.Add("ZdDiscount", typeof(decimal));
            dt.Columns.Add("ZdDiscountPrice", typeof(decimal));
            dt.Columns.Add("Colorid", typeof(int));
            dt.Columns.Add("BargainTotal", typeof(decimal));
            dt.Columns.Add("VipCardID", typeof(int));
            dt.Columns.Add("VipDiscount", typeof(decimal));
            dt.Columns.Add("IfSupply", typeof(int));
            dt.Columns.Add("Convert", typeof(decimal));
            dt.Columns.Add("JoinCostPrice", typeof(decimal));
            dt.Columns.Add("JoinCostTotal", typeof(decimal));
            dt.Columns.Add("MarketDiscount", typeof(decimal));
            dt.Columns.Add("MarketDiscount1", typeof(decimal));
            dt.Columns.Add("SaleMoney", typeof(decimal));
            dt.Columns.Add("PackCode", typeof(string));
            dt.Columns.Add("PackRate", typeof(decimal));
            dt.Columns.Add("PackQty", typeof(decimal));
            dt.Columns.Add("ForeignDlyOrder", typeof(decimal));
            dt.Columns.Add("Comment", typeof(string));
            dt.Columns.Add("SiteId", typeof(int));
            dt.Columns.Add("RowOrder", typeof(int));
            dt.Columns.Add("SaleMode", typeof(int));
            dt.Columns.Add("CustValue1", typeof(string));
            dt.Columns.Add("CustValue2", typeof(string));
            dt.Columns.Add("CustValue3", typeof(string));
            dt.Columns.Add("CustValue4", typeof(string));
            dt.Columns.Add("CustValue5", typeof(string));
            dt.Columns.Add("CustValue6", typeof(string));
            dt.Columns.Add("OpID", typeof(int));
            dt.Columns.Add("PHRows", typeof(int));
            dt.Columns.Add("UnitRate", typeof(decimal));
            dt.Columns.Add("SingleUnit", typeof(int));
            dt.Columns.Add("Tax_price", typeof(decimal));
            dt.Columns.Add("OrdDlyorder", typeof(int));
            dt.Columns.Add("NtfDlyOrder", typeof(int));
            dt.Columns.Add("OrdVchcode", typeof(long));
            dt.Columns.Add("NtfVchcode", typeof(long));
            dt.Columns.Add("DUQTY", typeof(decimal));
            dt.Columns.Add("JCQty", typeof(decimal));
            dt.Columns.Add("Ptypestate", typeof(int));

            // The optional iniprice column is appended last, and only when the cached catalog list
            // holds a column of that name, compared without regard to case. Two databases can
            // therefore yield tables with 75 or 76 columns from the same call.
            if (TvpBillDataColoumContains(db, "iniprice"))
            {
                dt.Columns.Add("iniprice", typeof(decimal));
            }

            // The optional column, when present, is always the final one, so the positions of all
            // earlier columns are the same with or without it.
            return dt;
        }

        /// <summary>
        /// 获取6.5的单据字表
        /// </summary>
        /// <returns></returns>
        public DataTable GetTvpBillDataDetailTable()
        {
            // Returns a fresh per-size/per-color detail layout keyed by DlyOrder and Vchcode. It
            // also carries batch-style fields (GoodsNumber, ProduceDate, ValidDate) as strings and
            // NumberOrder as int.
            return new DataTable()
            {
                Columns = {
                    { "DlyOrder", typeof(int) },
                    { "Draft", typeof(int) },
                    { "SizeID", typeof(int) },
                    { "ColorID", typeof(int) },
                    { "Qty", typeof(decimal) },
                    { "Total", typeof(decimal) },
                    { "TaxTotal", typeof(decimal) },
                    { "Tax_Total", typeof(decimal) },
                    { "BargainTotal", typeof(decimal) },
                    { "Convert", typeof(decimal) },
                    { "DiscountTotal", typeof(decimal) },
                    { "CostTotal", typeof(decimal) },
                    { "SaleMoney", typeof(decimal) },
                    { "JoinCostTotal", typeof(decimal) },
                    { "Usedtype", typeof(string) },
                    { "PHRows", typeof(int) },
                    { "Vchcode", typeof(string) },
                    { "OrdDlyorder", typeof(int) },
                    { "NtfDlyOrder", typeof(int) },
                    { "GoodsNumber", typeof(string) },
                    { "ProduceDate", typeof(string) },
                    { "ValidDate", typeof(string) },
                    { "NumberOrder", typeof(int) },
                    { "Vchtype", typeof(int) },
                    { "DUQTY", typeof(decimal) },
                    { "JCQty", typeof(decimal) }
                },
            };
        }

        /// <summary>
        /// 获取6.5的财务票据业务表
        /// </summary>
        /// <returns></returns>
        public DataTable GetTvpMoneyBillATable()
        {
            // Returns a fresh finance-bill layout. Money moves through Total and InvoiceTotal as
            // decimal, while xtypeid is string and PayTypeId is int.
            return new DataTable()
            {
                Columns = {
                    { "BillType", typeof(int) },
                    { "VchType", typeof(int) },
                    { "VchCode", typeof(string) },
                    { "Draft", typeof(int) },
                    { "AtypeId", typeof(string) },
                    { "BtypeId", typeof(string) },
                    { "BranchId", typeof(string) },
                    { "EtypeId", typeof(string) },
                    { "KtypeId", typeof(string) },
                    { "Total", typeof(decimal) },
                    { "Date", typeof(string) },
                    { "Period", typeof(int) },
                    { "UsedType", typeof(string) },
                    { "Comment", typeof(string) },
                    { "WLDZGroup", typeof(int) },
                    { "DlyOrder", typeof(int) },
                    { "Dtypeid", typeof(string) },
                    { "InvoiceTag", typeof(int) },
                    { "InvoiceTotal", typeof(decimal) },
                    { "RedOld", typeof(string) },
                    { "RedWord", typeof(string) },
                    { "VipCardID", typeof(int) },
                    { "xtypeid", typeof(string) },
                    { "PayTypeId", typeof(int) }
                },
            };
        }

        /// <summary>
        /// 获取物流信息表
        /// </summary>
        /// <returns></returns>
        public DataTable GetTvpCarriageBillTable()
        {
            // Returns a fresh carriage layout of nine columns keyed by Vchcode as string. PayMode
            // and IsDSK are int, and the three money columns (CarriageTotal, AtypeTotal, dskTotal)
            // are decimal.
            return new DataTable()
            {
                Columns = {
                    { "Vchcode", typeof(string) },
                    { "PayMode", typeof(int) },
                    { "IsDSK", typeof(int) },
                    { "CarriageTotal", typeof(decimal) },
                    { "BtypeID", typeof(string) },
                    { "TrackNumber", typeof(string) },
                    { "Atypeid", typeof(string) },
                    { "AtypeTotal", typeof(decimal) },
                    { "dskTotal", typeof(decimal) }
                },
            };
        }

        /// <summary>
        /// 【大】订单/退货订单单头
        /// </summary>
        /// <returns></returns>
        public DataTable GetTvpDlyndxOrder()
        {
            // Order header layout. Unlike GetTvpBill, Vchcode and ForeignVchcode are long here,
            // BillType and TypeItem are byte, Period is short and IfCheck is a single char. Values
            // placed in rows must therefore convert to these narrower types.
            return new DataTable()
            {
                Columns = {
                    //订单Type=34或者46  订货单Type=36 转化Type=4
                    //Type=32 订金Type=30 预收款相当于转销售订单 Type=24
                    {"BillType",typeof(byte)},                    
                    { "Vchcode", typeof(long) },                    
                    { "Date", typeof(string) },
                    { "Number", typeof(string) },
                    { "VchType", typeof(int) },
                    { "BtypeId", typeof(string) },
                    { "BranchId", typeof(string) },
                    { "BranchId2", typeof(string) },
                    { "EtypeId", typeof(string) },
                    { "KtypeId", typeof(string) },
                    { "KtypeId2", typeof(string) },
                    { "Dtypeid", typeof(string) },
                    { "IfCheck", typeof(char) },
                    { "Checke", typeof(string) },
                    { "Period", typeof(short) },
                    { "Account", typeof(string) },
                    { "InputNo", typeof(string) },
                    { "ToDate", typeof(string) },
                    { "IsOver", typeof(int) },
                    { "TransferNumber", typeof(int) },
                    { "UserOver", typeof(int) },
                    { "VipCardId", typeof(int) },
                    { "VipDiscount", typeof(decimal) },
                    { "CardNo", typeof(string) },
                    { "ForeignVchcode", typeof(long) },
                    { "SiteId", typeof(int) },
                    { "Summary", typeof(string) },
                    { "Comment", typeof(string) },
                    { "IfAudit", typeof(int) },
                    { "Xw_Vsf1", typeof(string) },
                    { "Xw_Vsf2", typeof(string) },
                    { "Xw_Vsf3", typeof(string) },
                    { "Xw_Vsf4", typeof(string) },
                    { "Xw_Vsf5", typeof(string) },
                    { "PHID", typeof(int) },
                    { "Subscription", typeof(decimal) },
                     { "BranchId3", typeof(string) },
                    { "PosUpLoad", typeof(bool) },
                     { "Qty", typeof(decimal) },
                    { "ToQty", typeof(decimal) },
                     { "NtfQty", typeof(decimal) },
                     { "BackQty", typeof(decimal) },
                     { "TypeItem", typeof(byte) },
                     { "SourceVchType", typeof(int) },
                    { "BillSource", typeof(string) },
                    { "OgnVchCode", typeof(string) },
                    { "Transit", typeof(string) },
                    { "Address", typeof(string) },
                    { "LinkMan", typeof(string) },
                    { "LinkTel", typeof(string) },
                    { "CreateDate", typeof(DateTime) }
                },
            };
        }

        /// <summary>
        /// 【大】订单/退货订单单身
        /// </summary>
        /// <returns></returns>
        public DataTable GetTvpBakDlyOrder()
        {
            // Order body layout, one row per line. It is keyed by BillType, DlyOrder and Vchcode
            // (long). It carries both RowOrderNew and RowOrder, and IfSupply is bool here, whereas
            // GetTvpBillDataTable declares IfSupply as int.
            return new DataTable()
            {
                Columns = {
                    {"BillType",typeof(byte)},
                    { "DlyOrder", typeof(int) },
                    { "Vchcode", typeof(long) },
                    { "Vchtype", typeof(int) },
                    { "BranchId", typeof(string) },
                    { "AtypeId", typeof(string) },
                    { "BtypeId", typeof(string) },
                    { "EtypeId", typeof(string) },
                    { "KtypeId", typeof(string) },
                    { "Dtypeid", typeof(string) },
                    { "PtypeId", typeof(string) },
                    { "Qty", typeof(decimal) },
                    { "Discount", typeof(decimal) },
                    { "DiscountPrice", typeof(decimal) },
                    { "VipCardId", typeof(int) },
                    { "VipDiscount", typeof(decimal) },
                    { "CostPrice", typeof(decimal) },
                    { "CostTotal", typeof(decimal) },
                    { "RetailPrice", typeof(decimal) },
                    { "Price", typeof(decimal) },
                    { "Total", typeof(decimal) },
                    { "Date", typeof(string) },
                    { "Period", typeof(int) },
                    { "Tax", typeof(decimal) },
                    { "TaxPrice", typeof(decimal) },
                    { "TaxTotal", typeof(decimal) },
                    { "Tax_Total", typeof(decimal) },
                    { "DiscountTotal", typeof(decimal) },
                    { "CostMode", typeof(int) },
                    { "Unit", typeof(int) },
                     { "ToQty", typeof(decimal) },
                    { "IsOver", typeof(int) },
                    { "ColorId", typeof(int) },
                    { "IfSupply", typeof(bool) },
                    { "Convert", typeof(decimal) },
                    { "BargainTotal", typeof(decimal) },
                    { "SaleTrait", typeof(string) },
                    { "PackCode", typeof(string) },
                    { "PackRate", typeof(decimal) },
                    { "PackQty", typeof(decimal) },
                    { "Comment", typeof(string) },
                     { "RowOrderNew", typeof(int) },
                     { "RowOrder", typeof(int) },
                    { "CustValue1", typeof(string) },
                    { "CustValue2", typeof(string) },
                    { "CustValue3", typeof(string) },
                    { "CustValue4", typeof(string) },
                    { "CustValue5", typeof(string) },
                      { "CustValue6", typeof(string) },
                    { "OpID", typeof(int) },
                     { "UnitRate", typeof(decimal) },
                     { "SingleUnit", typeof(int) },
                     { "phRows", typeof(int) },
                     { "NtfQty", typeof(decimal) },
                     { "BackQty", typeof(decimal) },
                     { "Tax_Price", typeof(decimal) },
                     { "DUQTY", typeof(decimal) }
                },
            };
        }

        /// <summary>
        /// 【大】订单/退货订单单身跟表
        /// </summary>
        /// <returns></returns>
        public DataTable GetTvpBakDlyOrderDetail()
        {
            // Per-size/per-color breakdown of order body lines, keyed by DlyOrder and VchCode
            // (long). It tracks the quantity columns Qty, ToQty, NtfQty, BackQty and DUQTY
            // alongside the line totals.
            return new DataTable()
            {
                Columns = {
                    { "DlyOrder", typeof(int) },
                    { "VchCode", typeof(long) },
                    { "SizeID", typeof(int) },
                    { "ColorID", typeof(int) },
                    { "Qty", typeof(decimal) },
                    { "ToQty", typeof(decimal) },
                    { "CostTotal", typeof(decimal) },
                    { "DiscountTotal", typeof(decimal) },
                    { "Convert", typeof(decimal) },
                    { "BargainTotal", typeof(decimal) },
                    { "Tax_Total", typeof(decimal) },
                    { "TaxTotal", typeof(decimal) },
                    { "Total", typeof(decimal) },
                    { "phRows", typeof(int) },
                    { "NtfQty", typeof(decimal) },
                    { "BackQty", typeof(decimal) },
                    { "DUQTY", typeof(decimal) }
                     
                },
            };
        }

        /// <summary>
        /// Loads every column name of every catalog object whose name contains tabelName between
        /// underscores, and replaces the cache with that list. When several objects match, their
        /// columns are merged into one list, duplicates included.
        /// </summary>
        private void getTypeTvpBillDataColumn(IDataBase db, string tabelName)
        {
            // In SQL Server LIKE, a bare underscore matches any single character, so each is
            // wrapped as [_] to match a literal underscore. With "tvpBillData", the name
            // "x_tvpBillData_y" matches, but "tvpBillData" alone or "xtvpBillDatay" does not.
            string sql = @"
                                        select b.name from sys.all_objects a
                                        inner join  sys.all_columns b on a.object_id = b.object_id
                                        where a.name like '%[_]" + tabelName + @"[_]%'
                                    
                                    ";

            // The query text is built by concatenation, so tabelName becomes part of the statement
            // exactly as passed in.
            var dataTable = db.GetDataTable(sql);

            // The null-conditional operator keeps a null result table from throwing; the cache
            // then stays null and the next lookup queries again.
            var list = dataTable?.ToStringList("name");

            tvpBillDataColumnNameList = list;
        }

        /// <summary>
        /// 是否存在字段
        /// </summary>
        /// <param name="db"></param>
        /// <param name="columnName"></param>
        /// <returns></returns>
        public bool TvpBillDataColoumContains(IDataBase db, string columnName)
        {
            // The catalog is read only on the first call, or again while the cache is still null.
            // Later lookups reuse the list even when they pass a different db, so all callers see
            // the first database's schema.
            if (tvpBillDataColumnNameList == null)
            {
                getTypeTvpBillDataColumn(db, "tvpBillData");
            }

            // Both sides are lowered so "IniPrice" matches a cached "iniprice". Find returns null
            // when nothing matches, which makes the method return false. A null columnName throws
            // as soon as the list holds one element.
            if (tvpBillDataColumnNameList != null && tvpBillDataColumnNameList.Find(x => x.ToLower() == columnName.ToLower()) != null)
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// 获取橙子订单类型
        /// </summary>
        /// <param name="orderCode"></param>
        /// <returns></returns>
        public static string UpOrderCode(string orderCode)
        {
            // A mapped code becomes the numeric value of its enum member as text; for example,
            // "34" becomes the integer of EnumUpOrderType.ReturnOrder. An unmapped code such as
            // "99" comes back unchanged, so callers cannot tell an unmapped code from a translated
            // one by the output alone. A null code throws from ContainsKey.
            if (_EnumUpOderType.ContainsKey(orderCode))
            {
                return ((int)_EnumUpOderType[orderCode]).ToString();
            }
            return orderCode;
        }

        /// <summary>
        /// Same lookup as UpOrderCode, but a mapped code yields the enum member's description from
        /// EnumHelper, and any other code, for example "99", is returned as given. Keys match
        /// exactly, so " 7" or "07" is not treated as "7".
        /// </summary>
        public static string UpOrderName(string orderCode)
        {
            if (_EnumUpOderType.ContainsKey(orderCode))
            {
                return EnumHelper.GetMemberDescription<EnumUpOrderType>(_EnumUpOderType[orderCode]);
            }
            return orderCode;
        }

        /// <summary>
        /// 获取单据分组后的商品信息
        /// </summary>
        /// <param name="db"></param>
        /// <param name="shopId"></param>
        /// <param name="details"></param>
        /// <returns></returns>
        public static List<OrderDetailResultGouyp> GetDetailGouyp(IDataBase db, int shopId, List<OrderDetailResult> details)
        {
            // Accumulates one group per distinct product, color, price and product type found in
            // details, after ERP fields have been filled in.
            var orderDetailGroup = new List<OrderDetailResultGouyp>();

            int page = 1;
            int pageSize = 50;

            // The product handler is chosen by the shop id as text and is reused for every page.
            var _product = SyncFactory.GetProduct(shopId.ToString());

            var proDetailList = new List<RaldalinProductRelationsDetail>();
            var proDetailListResult= new List<RaldalinProductRelationsDetail>();
            List<string> ecShopSkuIdList;

            while (true)
            {
                // Distinct applies only within one page. A SKU that appears on two pages is
                // requested twice, and its relations may be added twice; matching later takes the
                // first one, so the duplicate does not change the result.
                ecShopSkuIdList = details.Skip((page - 1) * pageSize).Take(pageSize)?.Select(p => p.skuId).Distinct().ToList();

                // An empty page means every line has been covered. This is the only exit from the
                // loop, and an empty details list exits on the first pass.
                if (ecShopSkuIdList == null || !ecShopSkuIdList.Any())
                {
                    break;
                }

                proDetailListResult = _product.GetErpProductByEcSkuId(db, shopId, ecShopSkuIdList).ToList();

                // Pages that resolve no relations add nothing, and the loop continues with the
                // next page.
                if (proDetailListResult != null && proDetailListResult.Count > 0)
                {
                    proDetailList.AddRange(proDetailListResult);
                }

                page++;
            }

            // When no SKU resolves to any ERP product, the method returns zero groups even though
            // details had lines.
            if (proDetailList == null || proDetailList.Count == 0)
            {
                return orderDetailGroup;
            }

            // Working list of the richer line type. The ERP fields are written to these items
            // only; the filled values never appear in details.
            var temp = details.Copy<List<OrderDetailGroupTempModel>>();

            RaldalinProductRelationsDetail pro = null;
            foreach (var item in temp)
            {
                // Relations are matched to lines by exact e-commerce SKU id, and the first match
                // wins. A line with no match keeps null ErpProductNo and Ptypeid and zero ids, and
                // is still grouped below under a null product key.
                pro = proDetailList.Where(p => p.EcShopSkuID == item.skuId).FirstOrDefault();
                if (pro != null)
                {
                    item.ErpProductNo = pro.ErpProductNo;
                    item.Ptypeid = pro.ERPType;
                    item.ErpColorId = pro.ErpColorId;
                    item.ErpSizeId = pro.ErpSizeId;
                    item.unitId = pro.unitId;
                    item.CostMode = pro.CostMode;
                    item.RetailPrice = pro.RetailPrice;
                    // The assistant unit follows the line's largest unit: a line whose maxUnit
                    // equals pro.bigUnit1 gets pro.bigUnitId1, and any other line gets pro.unitId.
                    item.assUnitId = item.maxUnit == pro.bigUnit1 ? pro.bigUnitId1 : pro.unitId;
                }
            }

            // The anonymous-type key compares its four members by value. Because price and
            // productType are strings, prices "10" and "10.00" fall into separate groups.
            var group = temp.GroupBy(p => new { p.ErpProductNo, p.ErpColorId, p.price, p.productType });

            var tempSingleModes = new List<OrderDetailGroupTempModel>();

            foreach (var item in group)
            {
                // Each group is copied into an output object carrying the four key values.
                // assUnitId is left unset here.
                OrderDetailResultGouyp orderDetailResultGouyp = new OrderDetailResultGouyp();
                orderDetailResultGouyp.ErpProductNo = item.Key.ErpProductNo;
                orderDetailResultGouyp.ErpColorId = item.Key.ErpColorId;
                orderDetailResultGouyp.price = item.Key.price;
                orderDetailResultGouyp.productType = item.Key.productType;
                orderDetailResultGouyp.Detail = new List<OrderDetailGroupTempModel>();

                // The merge buffer is reset per group, so sums never cross from one group into
                // another.
                tempSingleModes = new List<OrderDetailGroupTempModel>();

                // This filter repeats the grouping test and so selects the same lines as the
                // group, in their original order.
                orderDetailResultGouyp.Detail = temp.Where(p => p.ErpProductNo == item.Key.ErpProductNo
                                                        && p.ErpColorId == item.Key.ErpColorId
                                                        && p.price == item.Key.price
                                                        && p.productType == item.Key.productType
                                                        ).ToList();

                // Groups with a single line keep that line as it is. Larger groups are reduced to
                // one line per color and size, in the order each combination first appears.
                if (orderDetailResultGouyp.Detail.Count > 1)//去重
                {
                    foreach (var singleModel in orderDetailResultGouyp.Detail)
                    {
                        // ss always contains singleModel itself, so FirstOrDefault below never
                        // yields null here. Within the group, product and color are already equal,
                        // so size is what separates the lines.
                        var ss = orderDetailResultGouyp.Detail.Where(p => p.ErpProductNo == item.Key.ErpProductNo && p.ErpColorId == singleModel.ErpColorId && p.ErpSizeId == singleModel.ErpSizeId).ToList();

                        // A copy of the first matching line is taken on every pass, but it is kept
                        // only for the first line of each color and size.
                        var firstModel = ss.FirstOrDefault().Copy<OrderDetailGroupTempModel>();

                        if (!tempSingleModes.Where(p => p.ErpProductNo == item.Key.ErpProductNo && p.ErpColorId == singleModel.ErpColorId && p.ErpSizeId == singleModel.ErpSizeId).Any())
                        {
                            // The strings are converted with ToDecimalIfNull, summed, and stored
                            // back as text. For two lines of the same size with qty "2" and "3"
                            // and total "20" and "30", the kept line gets qty "5" and total "50".
                            // maxQty is summed the same way.
                            firstModel.qty = ss.Sum(p => p.qty.ToDecimalIfNull()).ToString();
                            firstModel.maxQty = ss.Sum(p => p.maxQty.ToDecimalIfNull()).ToString();
                            firstModel.total = ss.Sum(p => p.total.ToDecimalIfNull()).ToString();
                            tempSingleModes.Add(firstModel);
                        }
                    }

                    // The merged lines replace the group's detail, so later readers see one line
                    // per color and size with summed amounts.
                    orderDetailResultGouyp.Detail = tempSingleModes;
                }

                orderDetailGroup.Add(orderDetailResultGouyp);
            }

            return orderDetailGroup;
        }

        /// <summary>
        /// 获取映鹰妥数据类型
        /// </summary>
        /// <param name="enumUp"></param>
        /// <returns></returns>
        public static string GetErpVchType(EnumUpOrderType enumUp)
        {
            // Reverse lookup from enum member to business code; for example,
            // EnumUpOrderType.ReturnGoods gives "8". Each member appears at most once among the
            // dictionary's values, so the result is unique. With no match, FirstOrDefault yields a
            // default pair whose Key is null.
            var key = _EnumUpOderType.Where(p => p.Value == enumUp).FirstOrDefault().Key;
            // The null key of an unmapped member becomes an empty string, so this method never
            // returns null.
            return key ?? "";
        }

        #region class

        /// <summary>
        /// One output group from GetDetailGouyp. Its key fields are copied from the grouping key,
        /// and Detail holds the original or merged lines.
        /// </summary>
        public class OrderDetailResultGouyp
        {
            public string ErpProductNo { get; set; }
            public string price { get; set; }
            public string productType { get; set; }
            public int assUnitId { get; set; }
            public int ErpColorId { get; set; }
            public List<OrderDetailGroupTempModel> Detail { get; set; }
        }

        /// <summary>
        /// Order line extended with ERP fields that GetDetailGouyp fills from the matched product
        /// relation. When no relation matches, they keep their defaults: null for the strings and
        /// zero for the numbers.
        /// </summary>
        public class OrderDetailGroupTempModel : OrderDetailResult
        {
            public string Ptypeid { get; set; }
            public string ErpProductNo { get; set; }
            public int ErpColorId { get; set; }
            public int ErpSizeId { get; set; }
            public int unitId { get; set; }
            public int assUnitId { get; set; }
            public int CostMode { get; set; }
            public decimal RetailPrice { get; set; }

        }
        #endregion
    }
}
