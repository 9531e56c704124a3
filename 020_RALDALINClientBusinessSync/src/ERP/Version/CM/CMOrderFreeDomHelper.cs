/*
 * Computes the free-item values FreeDom01 to FreeDom16 for one ERP voucher line from formulas
 * stored in the BillFormula tables and from the online order's custom fields. The constructor
 * loads the voucher type's formulas and displayed columns and stores the product mapping, tax
 * helper and ERP config. InitFieldValue then evaluates each free item's formula, and
 * loadOnlineFieldInfo overlays values mapped from the order. Evaluating a formula replaces each
 * referenced column with a value from the ptype and unit tables, the tax helper or the header
 * user-defined dictionary. The result is either computed arithmetically or joined as text. A
 * BusinessException during construction is logged, and the properties not yet filled keep their
 * defaults.
 */
using RALDALIN.Client.Business.Sync.CustomEx;
using RALDALIN.Client.Infrastructure;
using RALDALIN.Client.Infrastructure.DataBase;
using RALDALIN.Client.Infrastructure.Extension;
using RALDALIN.Client.Model;
using RALDALIN.Client.Model.APIResult;
using RALDALIN.Client.Model.QueryResult;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Text;

namespace RALDALIN.Client.Business.Sync.ERP.Version.CM
{
    public class CMOrderFreeDomHelper
    {
        /// <summary>
        /// One row returned by P_XIWA_LoadBillColumnName for a column displayed on the voucher;
        /// GetFormulaColumnValue only accepts formula columns whose ColumnName appears in this
        /// list.
        /// </summary>
        class CMBillColumnInfo
        {
            public string FieldName { get; set; }
            public string FieldNameo { get; set; }
            /// <summary>
            /// 列名
            /// </summary>
            public string ColumnName { get; set; }
            public int CMXwColumnNo { get; set; }
            public int IsColumn { get; set; }
            /// <summary>
            /// 顺序
            /// </summary>
            public int ColumnOrder { get; set; }
            public int Visible { get; set; }
        }
        /// <summary>
        /// 公式
        /// </summary>
        class CMBillFormula
        {
            public int VchType { get; set; }
            public int DataArea { get; set; }
            /// <summary>
            /// 列名
            /// </summary>
            public string ColumnName { get; set; }
            public string FormulaContent { get; set; }
            /// <summary>
            /// 公式
            /// </summary>
            public string Formula { get; set; }
            /// <summary>
            /// Greater than zero means the substituted formula is evaluated with DataTable.Compute;
            /// otherwise GetFormulaValue treats it as text joined by plus signs.
            /// </summary>
            public int Calc { get; set; }
            public int FormulaType { get; set; }

            /// <summary>
            /// Detail rows whose ColumnName equals this formula's ColumnName, attached by
            /// GetCMBillFormulaList; stays null when the detail table has no rows at all.
            /// </summary>
            public List<CMBillFormulaDetail> FormulaDetail { get; set; }
        }


        /// <summary>
        /// 公式明细
        /// </summary>
        class CMBillFormulaDetail
        {
            /// <summary>
            /// One row per column that a formula references; GetFormulaValue replaces each
            /// FormulaColumnName in the formula text with that column's value.
            /// </summary>
            public int VchType { get; set; }
            public int DataArea { get; set; }
            /// <summary>
            /// 列名
            /// </summary>
            public string ColumnName { get; set; }
            /// <summary>
            /// 公式中存在的列名
            /// </summary>
            public string FormulaColumnName { get; set; }
        }

        #region 返回属性
        /// <summary>
        /// InitFieldValue fills 01 to 10 from formulas, and loadOnlineFieldInfo may then overwrite
        /// them with order custom field values or fixed option values.
        /// </summary>
        public string FreeDom01 { get; set; }
        public string FreeDom02 { get; set; }
        public string FreeDom03 { get; set; }
        public string FreeDom04 { get; set; }
        public string FreeDom05 { get; set; }
        public string FreeDom06 { get; set; }
        public string FreeDom07 { get; set; }
        public string FreeDom08 { get; set; }
        public string FreeDom09 { get; set; }
        public string FreeDom10 { get; set; }
        public string FreeDom11 { get; set; }
        public string FreeDom12 { get; set; }
        public string FreeDom13 { get; set; }
        /// <summary>
        /// FreeDom14 to 16 take the same text result as the other items and convert it with
        /// ToDecimalIfNull in InitFieldValue.
        /// </summary>
        public decimal FreeDom14 { get; set; }
        public decimal FreeDom15 { get; set; }
        public decimal FreeDom16 { get; set; }
        #endregion
        /// <summary>
        /// Columns displayed for the voucher type; they act as the list of columns a formula may
        /// reference.
        /// </summary>
        private List<CMBillColumnInfo> BillColumnInfoList;
        /// <summary>
        /// Formulas for the voucher type with their details attached; null when BillFormula has no
        /// rows, in which case every formula lookup returns null.
        /// </summary>
        private List<CMBillFormula> BillFormulaList;

        /// <summary>
        /// 获取财贸锁显示的自由项
        /// </summary>
        private List<CMBillColumnInfo> GetBillColumnList(IDataBase db, int vchType)
        {
            // DataArea 0 matches the DataArea = 0 filter used for the formula tables in
            // GetCMBillFormulaList.
            db.AddInParam("VchType", vchType);
            db.AddInParam("nDataArea", 0);
            DataTable dtsource = db.GetDataTableByProc("P_XIWA_LoadBillColumnName"); 
            // Having no displayed columns counts as a configuration error; the constructor catches
            // and logs this exception.
            if (dtsource == null || dtsource.Rows == null || dtsource.Rows.Count == 0)
            {
                throw new BusinessException("财贸公式设置项不存在");
            }
            return dtsource.ToEntitiyList<CMBillColumnInfo>();
        }

        /// <summary>
        /// 获取财贸公式
        /// </summary>
        private List<CMBillFormula> GetCMBillFormulaList(IDataBase db, int vchType)
        {
            // vchType is an int, so formatting it into the SQL inserts only digits; the batch
            // returns formulas as the first table and their details as the second.
            var sql = string.Format(@"select * from BillFormula where VchType={0} and DataArea = 0;
                           select * from BillFormulaDetail where VchType={1} and DataArea = 0;", vchType, vchType);//财贸公式
            var cfgdataset = db.GetDataSet(sql);
            if (cfgdataset == null || cfgdataset.Tables == null || cfgdataset.Tables.Count == 0)
            {
                throw new BusinessException("财贸获取公式内容错误");
            }
            //获取公式
            var list = cfgdataset.Tables[0].ToEntitiyList<CMBillFormula>();
            //获取公式明细
            var formulaDetailList = cfgdataset.Tables[1].ToEntitiyList<CMBillFormulaDetail>();
            // Having no formulas is not an error: a null list makes every GetFormulaValue call
            // return null, so the free items become empty strings or zero.
            if (list == null || !list.Any())
            {
                return null;
            }
            if (formulaDetailList != null && formulaDetailList.Any())
            {
                list.ForEach(i =>
                {
                    // A formula with no matching detail gets an empty list, so its formula text is
                    // used without any substitution.
                    i.FormulaDetail = formulaDetailList.Where(j => j.ColumnName == i.ColumnName)?.ToList(); 
                });
            }
            return list;
        }

        /// <summary>
        /// 初始化固定值自由项（公式设置）
        /// </summary> 
        private void InitFieldValue(IDataBase db, RaldalinConfig cfg, Dictionary<int, string> userdefine)
        {
  
            // Each call looks up the formula for that column; a missing formula gives null, which
            // becomes an empty string.
            this.FreeDom01 = GetFormulaValue(db, cfg, "FreeDom01", userdefine)?.ToString() ?? "";
            this.FreeDom02 = GetFormulaValue(db, cfg, "FreeDom02", userdefine)?.ToString() ?? "";
            this.FreeDom03 = GetFormulaValue(db, cfg, "FreeDom03", userdefine)?.ToString() ?? "";
            this.FreeDom04 = GetFormulaValue(db, cfg, "FreeDom04", userdefine)?.ToString() ?? "";
            this.FreeDom05 = GetFormulaValue(db, cfg, "FreeDom05", userdefine)?.ToString() ?? "";
            this.FreeDom06 = GetFormulaValue(db, cfg, "FreeDom06", userdefine)?.ToString() ?? "";
            this.FreeDom07 = GetFormulaValue(db, cfg, "FreeDom07", userdefine)?.ToString() ?? "";
            this.FreeDom08 = GetFormulaValue(db, cfg, "FreeDom08", userdefine)?.ToString() ?? "";
            this.FreeDom09 = GetFormulaValue(db, cfg, "FreeDom09", userdefine)?.ToString() ?? "";
            this.FreeDom10 = GetFormulaValue(db, cfg, "FreeDom10", userdefine)?.ToString() ?? "";

            // Numeric items reuse the same text result and convert it with ToDecimalIfNull.
            var freeDomstr = GetFormulaValue(db, cfg, "FreeDom14", userdefine)?.ToString() ?? "";
            this.FreeDom14 = freeDomstr.ToDecimalIfNull();

            freeDomstr = GetFormulaValue(db, cfg, "FreeDom15", userdefine)?.ToString() ?? "";
            this.FreeDom15 = freeDomstr.ToDecimalIfNull();

            freeDomstr = GetFormulaValue(db, cfg, "FreeDom16", userdefine)?.ToString() ?? "";
            this.FreeDom16 = freeDomstr.ToDecimalIfNull();
        }

        /// <summary>
        /// 获取公式值
        /// </summary>
        /// <param name="columnName">查询的字段名</param>
        /// <returns></returns>
        private object GetFormulaValue(IDataBase db, RaldalinConfig cfg, string columnName, Dictionary<int, string> userdefine)
        {
            if (string.IsNullOrWhiteSpace(columnName) ||
                this.BillFormulaList == null ||
                !this.BillFormulaList.Any())
            {
                return null;
            }
            object result =  null;
            // The match is case-insensitive, so FreeDom01 finds a formula stored as freedom01.
            var formulaInfo = this.BillFormulaList.Find(i => i.ColumnName.ToLower() == columnName.ToLower());
            if (formulaInfo == null)
            {
                return null;
            }
            string formula = string.Empty;
            try
            {
                formula = formulaInfo.Formula;

                // Longer names are replaced first so that a name containing a shorter one stays
                // intact: with details Price and TaxPrice and the formula TaxPrice-Price, TaxPrice
                // becomes 11.3 and then Price becomes 10, giving 11.3-10 rather than Tax10-10.
                var formulaDetail = formulaInfo.FormulaDetail.OrderByDescending(d => d.FormulaColumnName.Length)?.ToList();
                formulaDetail.ForEach(d =>
                {
                    // The value comes from GetFormulaColumnValue, which may call back into
                    // GetFormulaValue when the referenced column is another free item.
                    var val = GetFormulaColumnValue(db, cfg, d.FormulaColumnName, userdefine);
                    formula = formula.Replace(d.FormulaColumnName, val);
                });
                if (formulaInfo.Calc > 0)
                {
                    // Compute evaluates the substituted text as a DataTable expression, so 11.3-10
                    // yields 1.3.
                    result = new DataTable().Compute(formula, "");
                }
                else
                {
                    // In text mode a plus sign joins parts with a space: Standard+Type with the
                    // values 10cm and M becomes "10cm M".
                    formula = formula.Replace("+", " ");
                    result = formula;
                }
            }
            catch (Exception) {
                // Any exception here, including a BusinessException from GetFormulaColumnValue or
                // a failed Compute, is swallowed, and the formula text as substituted so far
                // becomes the value.
                result = formula;
            } 
            return result;
        }

        /// <summary>
        /// Doubles single quotes so the value can sit inside a quoted SQL string literal; null is
        /// returned unchanged.
        /// </summary>
        private static string SqlText(string value)
        {
            return value == null ? null : value.Replace("'", "''");
        }

        /// <summary>
        /// 获取单据对应的自由项的值
        /// </summary>
        /// <param name="columnName"></param>
        /// <returns></returns>
        private string GetFormulaColumnValue(IDataBase db, RaldalinConfig cfg, string columnName, Dictionary<int, string> userdefin)
        {
            // The column must be non-empty and listed among the displayed bill columns (compared
            // case-insensitively); otherwise a BusinessException is thrown, which the calling
            // GetFormulaValue catches.
            if (string.IsNullOrWhiteSpace(columnName))
            {
                throw new BusinessException("自由项字段不能为空");
            }
            if (this.BillColumnInfoList == null || !this.BillColumnInfoList.Any())
            {
                throw new BusinessException("未显示任何自由项");
            }
            if (this.BillColumnInfoList.Find(i => i.ColumnName.ToLower() == columnName.ToLower()) == null)
            {
                throw new BusinessException("公式中的自由项字段【" + columnName + "】未开启");
            }
            string result = "";
            // Cases are matched against the lowercased name. Product attributes come from ptype by
            // Rec = ErpProductID, unit names come from T_Jxc_PtypeUnit, and amounts come from the
            // tax helper.
            switch (columnName.ToLower())
            {
                case "standard":
                    result = db.GetString("select [Standard] from ptype where Rec=" + this.PtypeInfo.ErpProductID);
                    break;
                case "type":
                    result = db.GetString("select [Type] from ptype where Rec=" + this.PtypeInfo.ErpProductID);
                    break;
                case "barcode":
                    result = db.GetString("select barcode from ptype where Rec=" + this.PtypeInfo.ErpProductID);
                    break;
                case "btypeothercode":
                    result = this.ErpCfg.BtypeInfo?.BUserCode;
                    break;
                case "billunit":
                    // The bill unit uses the line's unitId from TaxInfo, while the other unit
                    // cases fix nUnit at 1 for the base unit and at 2 or 3 for the auxiliary
                    // units.
                    result = db.GetString("select UnitName from T_Jxc_PtypeUnit where PtypeId='" + SqlText(this.PtypeInfo.ERPType)
                        + "' and nUnit=" + this.TaxInfo.unitId);
                    break;
                case "baseunit":
                    result = db.GetString("select UnitName from T_Jxc_PtypeUnit where PtypeId='" + SqlText(this.PtypeInfo.ERPType)
                        + "' and nUnit=1");
                    break;
                case "billunitfz":
                    result = db.GetString("select UnitName from T_Jxc_PtypeUnit where PtypeId='" + SqlText(this.PtypeInfo.ERPType)
                        + "' and nUnit=2");
                    break;
                case "billunitfz2":
                    result = db.GetString("select UnitName from T_Jxc_PtypeUnit where PtypeId='" + SqlText(this.PtypeInfo.ERPType)
                        + "' and nUnit=3");
                    break;
                case "unitfz":
                    result = db.GetString("select UnitName from T_Jxc_PtypeUnit where PtypeId='" + SqlText(this.PtypeInfo.ERPType)
                        + "' and nUnit=2");
                    break;
                case "qty":
                    result = (this.TaxInfo.qty).ToString();
                    break;
                case "baseqty":
                    result = (this.TaxInfo.qty).ToString();
                    break;
                case "price":
                    result = (this.TaxInfo.Price).ToString();
                    break;
                case "total":
                    result = (this.TaxInfo.Money).ToString();
                    break;
                case "discount":
                    result = (this.TaxInfo.disCount).ToString();
                    break;
                case "discountprice":
                    result = (this.TaxInfo.disPrice).ToString();
                    break;
                case "discounttotal":
                    result = (this.TaxInfo.disMoney).ToString();
                    break;
                case "tax":
                    result = (this.TaxInfo.tax).ToString();
                    break;
                case "taxprice":
                    result = (this.TaxInfo.TaxedPrice).ToString();
                    break;
                case "taxtotal":
                    result = (this.TaxInfo.TaxMoney).ToString();
                    break;
                case "tax_total":
                    result = (this.TaxInfo.TaxedMoney).ToString();
                    break;
                case "retailprice":
                    result = db.GetString("select preprice4 from ptype where Rec=" + this.PtypeInfo.ErpProductID);
                    break;
                case "titleuserdefined01":
                    // Header user-defined fields are read from the dictionary by keys 1 to 10; a
                    // missing key throws, and the calling GetFormulaValue catches it.
                    result = userdefin[1]; 
                    break;
                case "titleuserdefined02":
                    result = userdefin[2]; 
                    break;
                case "titleuserdefined03":
                    result = userdefin[3];  
                    break;
                case "titleuserdefined04":
                    result = userdefin[4]; 
                    break;
                case "titleuserdefined05":
                    result = userdefin[5]; 
                    break;
                case "titleuserdefined06":
                    result = userdefin[6]; 
                    break;
                case "titleuserdefined07":
                    result = userdefin[7]; 
                    break;
                case "titleuserdefined08":
                    result = userdefin[8]; 
                    break;
                case "titleuserdefined09":
                    result = userdefin[9]; 
                    break;
                case "titleuserdefined10":
                    result = userdefin[10]; 
                    break;
                case "prodate":
                    break;
                case "blockno":
                    break;
                case "FZQty":
                    break;
                case "FZQty2":
                    break;
                case "AssemblageQty":
                    break;
                case "toqty":
                    break;
                case "DetailSign":
                    break;
                case "comment":
                    break;
                default:
                    // A referenced free item is resolved by evaluating its own formula, so one
                    // formula can build on another free item.
                    if (columnName.ToLower().Contains("freedom"))
                    {
                        result  = GetFormulaValue(db, cfg, columnName, userdefin)?.ToString() ?? "";
                    }
                    break;
            }
            // When no value was found, a non-blank ExtInfo entry whose KeyWord equals the column
            // name exactly (case-sensitive, unlike the lookups above) supplies the value.
            if (result.IsNullOrWhiteSpace())
            {
                var ecshopConfig = cfg.ExtInfo.Find(x => x.KeyWord == columnName);
                var val = ecshopConfig?.KeyValue;
                if (!string.IsNullOrWhiteSpace(val))
                {
                    return val;
                }
            }
            return result;
        }

        /// <summary>
        /// Writes the exception as a trace log under the given caption; the constructor uses it for
        /// a BusinessException.
        /// </summary>
        private void writeLog(string title, Exception ex)
        {
            var log = LogHelper.GetLogger();
            log.Caption = title;
            log.WriteTraceLog(ex);
        }
        /// <summary>
        /// Appends the message to the log content and writes it to the file log under the given
        /// caption.
        /// </summary>
        private void writeLog(string title, string msg)
        {
            var log = LogHelper.GetLogger();
            log.Caption = title;
            log.Content.AppendNewLine(msg);

            log.WriteLog(LogType.File);
        }

        /// <summary>
        /// These three fields must be set before InitFieldValue runs, because GetFormulaColumnValue
        /// reads them.
        /// </summary>
        private RaldalinProductRelations PtypeInfo;
        private CMOrderTaxHelper TaxInfo;
        private RaldalinConfigErp ErpCfg;

        /// <summary>
        /// The order matters: formulas and columns load first, the context is stored, formula
        /// values are computed, and then order values are laid over them. Only BusinessException is
        /// caught; any other exception propagates to the caller.
        /// </summary>
        public CMOrderFreeDomHelper(IDataBase db, RaldalinConfig cfg, RaldalinConfigErp erpcfg, int vchType, RaldalinProductRelations ptypeInfo, CMOrderTaxHelper taxInfo, Dictionary<int, string> userdefine, List<OrderCustomizeFieldsResult> ecCustomFieldList, OrderDetailResult detail)
        {
            try
            {
                this.BillFormulaList = GetCMBillFormulaList(db, vchType);
                // GetCMBillFormulaList may return null, but this call still throws when no columns
                // exist, which skips every step after it.
                this.BillColumnInfoList = GetBillColumnList(db,vchType).ToList();
                this.ErpCfg = erpcfg;
                this.PtypeInfo = ptypeInfo;
                this.TaxInfo = taxInfo;
                InitFieldValue(db, cfg, userdefine);
                loadOnlineFieldInfo(db, ecCustomFieldList, cfg, vchType, detail);

            }
            catch (BusinessException ecx)
            {
                writeLog("获取财贸自由项-自定义业务异常", ecx);
            } 
        }
        /// <summary>
        /// 获取自定义单据表体业务配置
        /// </summary>
        private void loadOnlineFieldInfo(IDataBase db, List<OrderCustomizeFieldsResult> customizeFields, RaldalinConfig cfg, int vchType, OrderDetailResult detail)
        {
            // Only relations configured for this voucher type apply; when there are none, the
            // formula values stay as computed.
            List<BillCustomFieldRelation> tmpCfg = cfg.BillBodyCustomFieldRelation?.Where(b => b.billType == vchType.ToString())?.ToList();
            if (tmpCfg == null || tmpCfg.Count == 0)
            {
                return;
            }

            // An empty list still lets GetEcshopValue run, and it then falls back to the formula
            // values.
            if (customizeFields == null || customizeFields.Count == 0)
            {
                customizeFields = new List<OrderCustomizeFieldsResult>();
            }

            // The lowercase codes are compared exactly with erpFieldCode; the current property
            // value serves as the fallback.
            this.FreeDom01 = GetEcshopValue(tmpCfg, customizeFields, this.FreeDom01, "freedom01");
            this.FreeDom02 = GetEcshopValue(tmpCfg, customizeFields, this.FreeDom02, "freedom02");
            this.FreeDom03 = GetEcshopValue(tmpCfg, customizeFields, this.FreeDom03, "freedom03");
            this.FreeDom04 = GetEcshopValue(tmpCfg, customizeFields, this.FreeDom04, "freedom04");
            this.FreeDom05 = GetEcshopValue(tmpCfg, customizeFields, this.FreeDom05, "freedom05");
            this.FreeDom06 = GetEcshopValue(tmpCfg, customizeFields, this.FreeDom06, "freedom06");
            this.FreeDom07 = GetEcshopValue(tmpCfg, customizeFields, this.FreeDom07, "freedom07");
            this.FreeDom08 = GetEcshopValue(tmpCfg, customizeFields, this.FreeDom08, "freedom08");
            this.FreeDom09 = GetEcshopValue(tmpCfg, customizeFields, this.FreeDom09, "freedom09");
            this.FreeDom10 = GetEcshopValue(tmpCfg, customizeFields, this.FreeDom10, "freedom10");

            // Fixed option values are applied last, so for the keys they return they override both
            // the formula values and the custom field values.
            var fixedValue = CustomizeFieldsHelper.GetCustomFieldFixedOptionsValue(db, cfg, detail, tmpCfg);
            foreach (var fixedKey in fixedValue.Keys)
            {
                this.SetFiledValue(fixedKey, fixedValue[fixedKey]);
            }

        }


        /// <summary>
        /// Returns the order field mapped to erpField, or defaultValue when no relation with a
        /// fieldCode exists or the order lacks that field. For example, the relation freedom03 to
        /// fieldCode color, with the order field color = red, gives red. A matched field replaces
        /// the default even when its value is empty.
        /// </summary>
        private string GetEcshopValue(List<BillCustomFieldRelation> tmpCfg, List<OrderCustomizeFieldsResult> info, string defaultValue, string erpField)
        {
            var tmp = tmpCfg.Find(x => x.erpFieldCode == erpField && !string.IsNullOrEmpty(x.fieldCode));
            if (tmp == null)
            {
                return defaultValue;
            }

            var realData = info.Find(x => x.fieldCode == tmp.fieldCode);
            if (realData == null)
            {
                return defaultValue;
            }
            return realData.fieldValue;
        }


    }
}
