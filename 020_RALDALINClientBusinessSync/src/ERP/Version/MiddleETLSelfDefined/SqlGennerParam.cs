/*
 * Describes, as classes filled from the shop's JSON configuration, the SQL that drives extraction.
 * This covers a bill-type mapping, query settings for warehouses, products, partners and stock,
 * and lists of per-bill-type index and detail queries. sqlSetting builds its text from a field
 * list, a FROM clause, a custom filter and filter types, and caches the result in _sql. The
 * generated filters contain the placeholder tokens declared in sqlBase where values would go.
 */
using RALDALIN.Client.Infrastructure;
using RALDALIN.Client.Model.Enum;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace RALDALIN.Client.Business.Sync.ERP.Version.MiddleETLSelfDefined
{
    /// <summary>
    /// 正则替换中间人生成配置
    /// </summary>
    public class SqlGennerParam
    {
        /// <summary>
        /// Maps ERP bill-type names to upload order types, in the same way as the
        /// _dicBillTypeMapper overrides of the fixed variants.
        /// </summary>
        public Dictionary<string, EnumUpOrderType> billTypeMapper { get; set; }


        /// <summary>
        /// 查询仓库列表的参数配置
        /// </summary>
        public sqlSetting sqlGetWarehouse { get; set; }

        /// <summary>
        /// 查询产品列表的参数配置
        /// </summary>
        public sqlSetting sqlGetProductList { get; set; }

        /// <summary>
        /// 获取往来单位的配置信息
        /// </summary>
        public sqlSetting sqlGetPartner { get; set; }

        /// <summary>
        /// 库存查询
        /// </summary>
        public sqlSetting sqlGetGoodsStocks { get; set; }

        /// <summary>
        /// 查询订单索引的配置信息
        /// </summary>
        public List<BillSqlQueryInfo> billGetIndex = new List<BillSqlQueryInfo>();

        /// <summary>
        /// 查询单据信息
        /// </summary>
        public List<BillSqlQueryInfo> billGetDetail = new List<BillSqlQueryInfo>();
    }

    /// <summary>
    /// 配置文件设置
    /// </summary>
    public class sqlBase
    {
        /// <summary>
        /// Placeholder tokens. gennerWhereFilter writes the time, bill-number and bill-id tokens
        /// into the SQL text literally, in place of values.
        /// </summary>
        public const string TIMESTART = "#TIMESTART#";
        public const string TIMEEND = "#TIMEEND#";
        public const string ERPBILLTYPE = "#ERPBILLTYPE#";
        public const string ERPBILLNO = "#ERPBILLNO#";
        public const string ERPBILLID = "#ERPBILLID#";

        /// <summary>
        /// 默认每次拖取1000条纪录
        /// </summary>
        public int pageSize { get; set; } = 1000;

    }

    public class sqlSetting:sqlBase
    {
        /// <summary>
        /// Once this is non-empty, sql returns it unchanged, so later edits to the fields, from,
        /// filters or filter types no longer affect the text.
        /// </summary>
        private string _sql;
        /// <summary>
        /// 待查询的字段
        /// </summary>
        public List<sqlFieldValue> dicFromFields { get; set; }

        /// <summary>
        /// from的查询 多表
        /// </summary>
        public string from { get; set; }
        /// <summary>
        /// 自定义过滤条件
        /// </summary>
        public string filterSelfDefined { get; set; }
        /// <summary>
        /// Builds "select f1, f2 as a2 ... from &lt;from&gt; [where &lt;custom&gt;]" and then adds
        /// one clause per entry in businessFilterTypes. Example: fields (a.no, null) and (a.nm,
        /// name), from "bill a", no custom filter, and types [BillDateRange] mapped to a.date. That
        /// gives "select a.no,a.nm as name / from bill a / where a.date BETWEEN #TIMESTART# AND
        /// #TIMEEND#".
        /// </summary>
        internal string sql
        {
            get
            {
                if (!string.IsNullOrEmpty(_sql))
                {
                    return _sql;
                }

                
                StringBuilder sb = new StringBuilder(" select ");
                //添加查询字段
                var arry=dicFromFields.Select((@field) => string.IsNullOrEmpty(@field.asField) ? @field.queryFiled : @field.queryFiled + " as " + @field.asField);
                sb.AppendLine(string.Join(",", arry));
                //添加表
                var filterRow = "";
                if (!string.IsNullOrEmpty(filterSelfDefined))
                {
                    filterRow = " where " +filterSelfDefined+" ";
                }
                //获取其他查询参数
                sb.AppendLine("from " + from + "  "+filterRow+" ");
                // The first generated clause opens with "where" only when no custom filter was
                // written. Every later clause, or all of them if a custom filter exists, starts
                // with "and".
                for (int i = 0; i < businessFilterTypes.Count; i++)
                {
                    var filterType = businessFilterTypes[i];
                    // Each filter type must have a field in queryTypeFilter, or the dictionary
                    // indexer throws KeyNotFoundException.
                    var filterField = queryTypeFilter[businessFilterTypes[i]];
                    if (i == 0 && string.IsNullOrEmpty(filterSelfDefined))
                    {
                        sb.Append(" where " + gennerWhereFilter(filterType, filterField) + "  ");
                    }
                    else
                    {
                        sb.Append(" and " + gennerWhereFilter(filterType, filterField )+ "  ");
                    }
                }
               
                _sql = sb.ToString();
                return _sql;
            }

        }

        /// <summary>
        /// 生产查询条件
        /// </summary>
        /// <param name="queryFilterType"></param>
        /// <returns></returns>
        private string gennerWhereFilter(EnumQueryFilterType queryFilterType,string field)
        {
            // All three time-range types produce the same BETWEEN clause. The bill-number and
            // bill-id types produce an IN list that holds their token.
            switch (queryFilterType)
            {
                case EnumQueryFilterType.BillDateRange:
                case EnumQueryFilterType.BillCreateTimeRange:
                case EnumQueryFilterType.BillUpdateTimeRange:
                    return field+" BETWEEN #TIMESTART# AND #TIMEEND# ";
                case EnumQueryFilterType.ErpBillNo:
                    return field+" IN (#ERPBILLNO#)";
                case EnumQueryFilterType.ErpBillId:
                    return field + " IN (#ERPBILLID#)";
                default:
                    // Any other filter type stops the SQL build with an exception.
                    throw new Exception("遇到了不识别的筛选类型");
                   
            }
        }
        /// <summary>
        /// key:业务类型，
        /// value:查询字段
        /// </summary>
        public Dictionary<EnumQueryFilterType, string> queryTypeFilter { get; set; }=new Dictionary<EnumQueryFilterType, string>();
        /// <summary>
        /// This is internal, so only code in this assembly can set it. It must be filled before sql
        /// is first read, because the built text is cached.
        /// </summary>
        internal List<EnumQueryFilterType> businessFilterTypes { get; set; }=new List<EnumQueryFilterType>();
    }
    public class sqlFieldValue
    {
        /// <summary>
        /// Pass a null or empty asField to select queryFiled without an alias.
        /// </summary>
        public sqlFieldValue(string queryFiled,string asField)
        {
            this.queryFiled = queryFiled;
            this.asField = asField;
        }
        /// <summary>
        /// 必填字段： 数据库查询字段
        /// </summary>
        public string queryFiled { get; set; }

        /// <summary>
        /// 可空： 转实体小写字段，如果为空的话，则直接使用queryFiled
        /// </summary>
        public string asField { get; set; }

    }
    /// <summary>
    /// 单据sql语句
    /// </summary>
    public class BillSqlQueryInfo
    {
        /// <summary>
        /// 销售订单，采购订单等，需要从中间人那边配置单据名里哪种名称，多种名称会使用某种分割 
        /// *****接口中设置的是Key值
        /// </summary>
        public string billType { get; set; }
        /// <summary>
        /// The query for this bill type; its text is built and cached the first time sql is read.
        /// </summary>
        public sqlSetting sql { get; set; }
    }
}
