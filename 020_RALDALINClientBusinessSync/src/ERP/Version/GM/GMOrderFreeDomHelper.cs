/*
 * Computes the ten free fields FreeDom01 to FreeDom10 for one order detail line going into the
 * ERP. The constructor first loads the formula rows from BillFormula and BillFormulaDetail and the
 * visible bill columns for the voucher type. It then evaluates each field's formula, replacing
 * each variable with product, customer, unit or tax data, and computes the result with
 * DataTable.Compute when the formula asks for it. Values mapped from the online order's customized
 * fields then replace those results, and fixed option values are applied last through
 * SetFiledValue. A BusinessException during setup is logged and swallowed, so the fields can stay
 * null.
 */
using System;
using RALDALIN.Client.Infrastructure.DataBase;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using RALDALIN.Client.Infrastructure.Extension;
using RALDALIN.Client.Business.Sync.CustomEx;
using RALDALIN.Client.Model;
using RALDALIN.Client.Infrastructure;
using RALDALIN.Client.Model.APIResult;
using RALDALIN.Client.Model.QueryResult;

namespace RALDALIN.Client.Business.Sync.ERP.Version.GM
{
    /// <summary>
    /// Each instance serves one voucher type, product, tax calculation and detail line, all fixed
    /// in the constructor.
    /// </summary>
    public class GMOrderFreeDomHelper
    {

        /// <summary>
        /// Bill column row loaded by P_IXVERIX_LoadBillColumnName. Only rows with Visible equal to 1
        /// are kept, and those can be used as formula variables.
        /// </summary>
        private class CMBillColumnInfo
        {
            public string FieldName { get; set; }

            public string FieldNameo { get; set; }

            public string ColumnName { get; set; }

            public int CMXwColumnNo { get; set; }


            public int IsColumn { get; set; }

            public int ColumnOrder { get; set; }

            public int Visible { get; set; }
        }
        /// <summary>
        /// One BillFormula row: ColumnName is the target field such as FreeDom03, Formula is the
        /// text that variables are replaced in, and Calc above zero marks it for arithmetic
        /// evaluation.
        /// </summary>
        private class CMBillFormula
        {
            public int VchType { get; set; }

            public int DataArea { get; set; }

            public string ColumnName { get; set; }

            public string FormulaContent { get; set; }

            public string Formula { get; set; }

            public int Calc { get; set; }

            public int FormulaType { get; set; }

            /// <summary>
            /// Filled in GetCMBillFormulaList with the detail rows that share ColumnName; it stays
            /// null when BillFormulaDetail returns no rows for the voucher type.
            /// </summary>
            public List<CMBillFormulaDetail> FormulaDetail { get; set; }
        }

        /// <summary>
        /// One BillFormulaDetail row, naming a variable FormulaColumnName that appears in the
        /// formula of ColumnName.
        /// </summary>
        private class CMBillFormulaDetail
        {
            public int VchType { get; set; }

            public int DataArea { get; set; }

            public string ColumnName { get; set; }

            public string FormulaColumnName { get; set; }
        }


        /// <summary>
        /// Both lists are loaded in the constructor and read by GetFormulaValue and
        /// GetFormulaColumnValue; BillFormulaList is null when no formula exists.
        /// </summary>
        List<CMBillFormula> BillFormulaList;
        List<CMBillColumnInfo> BillColumnInfoList;


        /// <summary>
        /// 获取工贸销售单表头显示列
        /// </summary>
        /// <param name="db"></param>
        /// <param name="vchType"></param>
        /// <returns></returns>
        private List<CMBillColumnInfo> GetBillColumnList(IDataBase db, int vchType)
        {
            // nDataArea 0 matches the DataArea = 0 filter used when loading the formulas.
            db.AddInParam("VchType", vchType);
            db.AddInParam("nDataArea", 0);
            DataTable dt = db.GetDataTableByProc("P_IXVERIX_LoadBillColumnName");
            // An empty result aborts setup through the BusinessException caught in the
            // constructor, leaving every free field unset.
            if (dt == null || dt.Rows == null || dt.Rows.Count == 0)
            {
                throw new BusinessException("财贸公式设置项不存在", -1);
            }
            return dt.ToEntitiyList<CMBillColumnInfo>();
        }

        /// <summary>
        /// 获取工贸公式计算项
        /// </summary>
        /// <param name="db"></param>
        /// <param name="vchType"></param>
        /// <returns></returns>
        private List<CMBillFormula> GetCMBillFormulaList(IDataBase db, int vchType)
        {
            // Both statements run in one batch and return two tables: table 0 holds the formulas
            // and table 1 holds their variables.
            string sql = string.Format(@"select * from BillFormula where VchType={0} and DataArea = 0;
                           select * from BillFormulaDetail where VchType={1} and DataArea = 0;", vchType, vchType);
            DataSet ds = db.GetDataSet(sql);
            if (ds == null || ds.Tables == null || ds.Tables.Count == 0)
            {
                throw new BusinessException("财贸获取公式内容错误", -1);
            }
            List<CMBillFormula> resultList = ds.Tables[0].ToEntitiyList<CMBillFormula>();
            List<CMBillFormulaDetail> formulaDetailList = ds.Tables[1].ToEntitiyList<CMBillFormulaDetail>();
            // Null means there are no formulas; GetFormulaValue then returns null for every column
            // and InitFieldValue stores empty strings.
            if (resultList == null || !resultList.Any())
            {
                return null;
            }

            if (formulaDetailList != null && formulaDetailList.Any())
            {
                // Matching is by exact, case-sensitive ColumnName, and a formula without matching
                // detail rows gets an empty list.
                resultList.ForEach(i =>
                {
                    i.FormulaDetail = formulaDetailList.Where(j => j.ColumnName == i.ColumnName)?.ToList();
                });
            }
            return resultList;
        }

        /// <summary>
        /// Read by the caller after construction; each field ends as a formula result, an empty
        /// string, or a value from the online order's customized fields.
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

        /// <summary>
        /// Context that GetFormulaColumnValue needs: ErpCfg for the customer code, PtypeInfo for
        /// product ids and unit rates, and TaxInfo for quantities, prices and the line's unit.
        /// </summary>
        RaldalinConfigErp ErpCfg;
        RaldalinProductRelations PtypeInfo;
        GMOrderTaxHelper TaxInfo;

        public GMOrderFreeDomHelper(IDataBase db, RaldalinConfig cfg, RaldalinConfigErp erpcfg, int vchType, RaldalinProductRelations ptypeInfo, GMOrderTaxHelper taxInfo, OrderDetailResult detail)
        {
            try
            {
                // The formulas load before the column list, so an error in either leaves ErpCfg,
                // PtypeInfo and TaxInfo unassigned and skips both value passes.
                BillFormulaList = GetCMBillFormulaList(db, vchType);
                BillColumnInfoList = GetBillColumnList(db, vchType)?.Where(i => i.Visible == 1)?.ToList();
                ErpCfg = erpcfg;
                PtypeInfo = ptypeInfo;
                TaxInfo = taxInfo;
                //获取自由项设置的默认值
                InitFieldValue(db);
                // This runs after InitFieldValue, so mapped online values replace formula results;
                // fields without a mapping keep their formula value.
                loadOnlineFieldInfo(db, detail, cfg, vchType);
            }
            catch (BusinessException bEx)
            {
                writeLog("获取工贸自由项-自定义业务异常", bEx);
            }
        }

        /// <summary>
        /// 初始化自由项字段默认值
        /// </summary>
        /// <param name="db"></param>
        private void InitFieldValue(IDataBase db)
        {
            // Each field is evaluated on its own, and a formula that is absent or fails yields an
            // empty string.
            FreeDom01 = GetFormulaValue(db, "FreeDom01")?.ToString() ?? "";
            FreeDom02 = GetFormulaValue(db, "FreeDom02")?.ToString() ?? "";
            FreeDom03 = GetFormulaValue(db, "FreeDom03")?.ToString() ?? "";
            FreeDom04 = GetFormulaValue(db, "FreeDom04")?.ToString() ?? "";
            FreeDom05 = GetFormulaValue(db, "FreeDom05")?.ToString() ?? "";
            FreeDom06 = GetFormulaValue(db, "FreeDom06")?.ToString() ?? "";
            FreeDom07 = GetFormulaValue(db, "FreeDom07")?.ToString() ?? "";
            FreeDom08 = GetFormulaValue(db, "FreeDom08")?.ToString() ?? "";
            FreeDom09 = GetFormulaValue(db, "FreeDom09")?.ToString() ?? "";
            FreeDom10 = GetFormulaValue(db, "FreeDom10")?.ToString() ?? "";
        }


        /// <summary>
        /// 获取公式值
        /// </summary>
        /// <param name="db"></param>
        /// <param name="columnName"></param>
        /// <returns></returns>
        private object GetFormulaValue(IDataBase db, string columnName)
        {
            // Returns null when there is nothing to evaluate; callers turn that into an empty
            // string.
            if (string.IsNullOrWhiteSpace(columnName) || this.BillFormulaList == null || !this.BillFormulaList.Any())
            {
                return null;
            }
            object result = null;
            // The lookup ignores case, so a variable written as freedom01 finds the FreeDom01
            // formula; the first match wins.
            CMBillFormula formula = this.BillFormulaList.Find(i => i.ColumnName.ToLower() == columnName.ToLower());
            if (formula == null)
            {
                return null;
            }
            try
            {
                string formulaNew = formula.Formula;
                // Replaces the longest variable names first so a short name never overwrites part
                // of a longer one that contains it, e.g. a "tax" replacement must not break
                // "taxprice" or "tax_total". A formula whose column has no detail rows is used
                // without substitution.
                (formula.FormulaDetail ?? new List<CMBillFormulaDetail>()).OrderByDescending(d => d.FormulaColumnName.Length).ToList().ForEach(d =>
                {
                    // A BusinessException while resolving a variable, such as a hidden column,
                    // reaches the catch below, so the whole field evaluates to null.
                    string value = GetFormulaColumnValue(db, d.FormulaColumnName);
                    formulaNew = formulaNew.Replace(d.FormulaColumnName, value);
                });

                // With Calc above zero the substituted text is evaluated as an expression: for
                // example, a formula price*qty with price 2.5 and qty 4 becomes 2.5*4, which
                // computes to 10 and is formatted with 0.## as "10".
                if (formula.Calc > 0)
                {
                    DataTable dt = new DataTable();
                    result = dt.Compute(formulaNew, "");
                    result = result.ToDecimalIfNull(decimal.Zero).ToString("0.##");
                }
                else
                {
                    // Otherwise the substituted text itself is the value; for example, a formula
                    // of standard becomes the product's Standard value from ptype.
                    result = formulaNew;
                }
            }
            catch (Exception ex)
            {
                // The failure is logged and not rethrown, so the method returns whatever result
                // held, normally null.
                writeLog("获取财贸自由项-自定义业务异常", ex);
            }
            return result;
        }
        /// <summary>
        /// 获取自由项公式变量字段值
        /// </summary>
        /// <param name="db"></param>
        /// <param name="columnName"></param>
        /// <returns></returns>
        private string GetFormulaColumnValue(IDataBase db, string columnName)
        {
            // Resolves one formula variable to text, and only accepts variables that are visible
            // bill columns.
            if (string.IsNullOrWhiteSpace(columnName))
            {
                throw new BusinessException("自由项字段不能为空", -1);
            }
            if (this.BillColumnInfoList == null || !this.BillColumnInfoList.Any())
            {
                throw new BusinessException("未显示任何自由项", -1);
            }
            // The comparison ignores case, matching the lower-cased switch below.
            if (this.BillColumnInfoList.Find(i => i.ColumnName.ToLower() == columnName.ToLower()) == null)
            {
                throw new BusinessException($"公式中的自由项字段【{columnName}】未开启", -1);
            }
            // Names that no case sets, and the cases with an empty body, resolve to an empty
            // string, which Replace then removes from the formula.
            string result = "";
            switch (columnName.ToLower())
            {
                #region 物料字段
                case "standard":
                    // Product fields are read from ptype by PtypeInfo.ErpProductID, and the
                    // parameter is added just before each query.
                    db.AddInParam("rec", PtypeInfo.ErpProductID);
                    result = db.GetString("select [Standard] from ptype where Rec=@rec");
                    break;
                case "type":
                    db.AddInParam("rec", PtypeInfo.ErpProductID);
                    result = db.GetString("select [Type] from ptype where Rec=@rec");
                    break;
                case "barcode":
                    db.AddInParam("rec", PtypeInfo.ErpProductID);
                    result = db.GetString("select barcode from ptype where Rec=@rec");
                    break;
                #endregion

                #region 客户字段
                case "btypeothercode":
                    // This is null when no customer info is present; a null replacement removes
                    // the variable text from the formula.
                    result = ErpCfg.BtypeInfo?.BUserCode;
                    break;
                #endregion

                #region 条码单位
                case "billunit":
                    // Unit names come from T_Jxc_PtypeUnit by PtypeInfo.ERPType; billunit uses the
                    // line's own unit TaxInfo.unitId, while the other cases use fixed unit numbers
                    // 1 to 3.
                    db.AddInParam("ptypeId", PtypeInfo.ERPType);
                    db.AddInParam("unitId", TaxInfo.unitId);
                    result = db.GetString("select UnitName from T_Jxc_PtypeUnit where PtypeId=@ptypeId and nUnit=@unitId");
                    break;
                case "baseunit"://基本单位
                    db.AddInParam("ptypeId", PtypeInfo.ERPType);
                    result = db.GetString("select UnitName from T_Jxc_PtypeUnit where PtypeId=@ptypeId and nUnit=1");
                    break;
                case "billunitfz":
                    db.AddInParam("ptypeId", PtypeInfo.ERPType);
                    result = db.GetString("select UnitName from T_Jxc_PtypeUnit where PtypeId=@ptypeId and nUnit=2");
                    break;
                case "billunitfz2":
                    db.AddInParam("ptypeId", PtypeInfo.ERPType);
                    result = db.GetString("select UnitName from T_Jxc_PtypeUnit where PtypeId=@ptypeId and nUnit=3");
                    break;
                case "unitfz":
                    db.AddInParam("ptypeId", PtypeInfo.ERPType);
                    result = db.GetString("select UnitName from T_Jxc_PtypeUnit where PtypeId=@ptypeId and nUnit=2");
                    break;
                #endregion


                #region 单据体字段计算
                case "qty":
                    // qty takes TaxInfo.MQty, while baseqty takes TaxInfo.qty.
                    result = TaxInfo.MQty.ToString();//数量
                    break;
                case "baseqty":
                    result = TaxInfo.qty.ToString();
                    break;
                case "price":
                    result = TaxInfo.Price.ToString();
                    break;
                case "total":
                    result = TaxInfo.Money.ToString();
                    break;
                case "taxprice":
                    result = TaxInfo.TaxedPrice.ToString();
                    break;
                case "taxtotal":
                    result = TaxInfo.TaxMoney.ToString();
                    break;
                case "tax_total":
                    result = TaxInfo.TaxedMoney.ToString();
                    break;

                case "discount":
                    result = TaxInfo.disCount.ToString();
                    break;
                case "discountprice":
                    result = TaxInfo.disPrice.ToString();
                    break;
                case "discounttotal":
                    result = TaxInfo.disMoney.ToString();
                    break;
                case "tax":
                    result = TaxInfo.tax.ToString();
                    break;
                 
                case "retailprice":
                    db.AddInParam("rec", PtypeInfo.ErpProductID);
                    result = db.GetString("select preprice4 from ptype where Rec=@rec");
                    // The retail price is stored per base unit. For unit 2 it is scaled by
                    // UnitRate1 and for unit 3 by UnitRate2, for example 10 * 12 = "120".
                    if (TaxInfo.unitId == 2)
                    {
                        result = (result.ToDecimalIfNull(decimal.Zero) * PtypeInfo.UnitRate1).ToString("0.##");
                    }
                    else if (TaxInfo.unitId == 3)
                    {
                        result = (result.ToDecimalIfNull(decimal.Zero) * PtypeInfo.UnitRate2).ToString("0.##");
                    }
                    break;
                // These variables are accepted when visible but always give an empty string.
                case "prodate":
                case "blockno":
                case "fzqty":
                case "fzqty2":
                case "assemblageqty":
                case "toqty":
                case "detailsign":
                case "comment":
                    break;
                #endregion
                default:
                    // A variable naming another free field evaluates that field's own formula, so
                    // FreeDom02 can build on FreeDom01.
                    if (columnName.ToLower().Contains("freedom"))
                    {
                        result = GetFormulaValue(db, columnName)?.ToString() ?? "";
                    }
                    break;
            }
            return result;
        }

        /// <summary>
        /// Writes the exception's trace under the given caption.
        /// </summary>
        private void writeLog(string title, Exception ex)
        {
            ILog logger = LogHelper.GetLogger();
            logger.Caption = title;
            logger.WriteTraceLog(ex);
        }
        private void writeLog(string title, string msg)
        {
            ILog logger = LogHelper.GetLogger();
            logger.Caption = title;
            logger.Content.AppendNewLine(msg);
            logger.WriteLog(LogType.FileLog);
        }

        /// <summary>
        /// 加载扩展单据保存前的扩展属性
        /// </summary>
        /// <param name="detail"></param>
        private void loadOnlineFieldInfo(IDataBase db, OrderDetailResult detail, RaldalinConfig cfg, int vchType)
        {
            // Only relations whose billType equals the voucher type as text apply; without any,
            // the formula values stay as they are.
            var tmpCfg = cfg.BillBodyCustomFieldRelation?.Where(b => b.billType == vchType.ToString())?.ToList();
            if (tmpCfg == null || tmpCfg.Count == 0) return;
            if (detail.customizeFields == null || detail.customizeFields.Count == 0)
                detail.customizeFields = new List<OrderCustomizeFieldsResult>();
            var info = detail.customizeFields;

            FreeDom01 = GetEcshopValue(tmpCfg, info, FreeDom01, "freedom01");
            FreeDom02 = GetEcshopValue(tmpCfg, info, FreeDom02, "freedom02");
            FreeDom03 = GetEcshopValue(tmpCfg, info, FreeDom03, "freedom03");
            FreeDom04 = GetEcshopValue(tmpCfg, info, FreeDom04, "freedom04");
            FreeDom05 = GetEcshopValue(tmpCfg, info, FreeDom05, "freedom05");
            FreeDom06 = GetEcshopValue(tmpCfg, info, FreeDom06, "freedom06");
            FreeDom07 = GetEcshopValue(tmpCfg, info, FreeDom07, "freedom07");
            FreeDom08 = GetEcshopValue(tmpCfg, info, FreeDom08, "freedom08");
            FreeDom09 = GetEcshopValue(tmpCfg, info, FreeDom09, "freedom09");
            FreeDom10 = GetEcshopValue(tmpCfg, info, FreeDom10, "freedom10");
            #region 获取自定义扩展属性单据体可选项的值
            // Fixed option values are applied last, after the mapped values; each key and value
            // goes to SetFiledValue with true as the third argument.
            Dictionary<string, string> result = CustomizeFieldsHelper.GetCustomFieldFixedOptionsValue(db, cfg, detail, tmpCfg);
            foreach (var key in result.Keys)
            {
                this.SetFiledValue(key, result[key], true);
            }
            #endregion

        }            
        private string GetEcshopValue(List<BillCustomFieldRelation> tmpCfg, List<OrderCustomizeFieldsResult> info, string defaultValue, string erpField)
        {
            // erpFieldCode must equal the lowercase name exactly, and a relation without fieldCode
            // is ignored.
            var tmp = tmpCfg.Find(x => x.erpFieldCode == erpField && !string.IsNullOrEmpty(x.fieldCode));
            if (tmp == null) return defaultValue;
            var f = info.Find(x => x.fieldCode == tmp.fieldCode);
            if (f == null) return defaultValue;

            // A matched field returns its value even when that value is null or empty, replacing
            // the formula result.
            return f.fieldValue;
        }
    }
}
