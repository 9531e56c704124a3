/*
 * Fills the userdefined01–13 header values for an ERP bill of a given type. The constructor stores
 * its arguments and loads two mapping tables for the bill type. It fills each value from the ERP's
 * default unit, warehouse, employee or department through GetValue and getData. It then lets order
 * data overwrite those values: the order's customize fields via the bill-header field relations,
 * the carrier name and waybill into config-named fields, and the fixed-option values from
 * CustomizeFieldsHelper. The call order matters: init reads the tables that loadErpConfig fills,
 * and the order values must come last so they win. The parameterless constructor skips all of
 * this.
 */
using RALDALIN.Client.Infrastructure.DataBase;
using System;
using System.Collections.Generic;
using System.Data;
using RALDALIN.Client.Infrastructure.Extension;
using System.Linq;
using RALDALIN.Client.Infrastructure;
using RALDALIN.Client.Model;
using RALDALIN.Client.Model.APIResult;
using RALDALIN.Client.Model.QueryResult;

namespace RALDALIN.Client.Business.Sync.ERP.Version.CM
{
    public class CMOrderIndexUserdefinedHelper
    {
        /// <summary>
        /// Holds the relation rows for this bill type, with DestDataType, BasicType and
        /// ReturnTypeName columns. GetValue searches it first.
        /// </summary>
        DataTable dt;
        /// <summary>
        /// Holds the basic-type rows that give the BasicTable and ReturnTypeField for each
        /// BasicType and ReturnTypeName pair.
        /// </summary>
        DataTable coldt;

        IDataBase _db;
        RaldalinConfig _cfg;
        RaldalinConfigErp _erpcfg;

        /// <summary>
        /// Stays -1 when the parameterless constructor is used.
        /// </summary>
        int _billType = -1;

        /// <param name="db"></param>
        /// <param name="index"></param>
        /// <param name="cfg"></param>
        /// <param name="erpcfg"></param>
        /// <param name="billType"></param>
        public CMOrderIndexUserdefinedHelper(IDataBase db, OrderIndexResult index, RaldalinConfig cfg, RaldalinConfigErp erpcfg, int billType)
        {
            _billType = billType;
            _db = db;
            _cfg = cfg;
            _erpcfg = erpcfg;

            // Must run before init, because init reads dt and coldt through GetValue.
            loadErpConfig();
            init();
            // Runs last, so order-level values replace the ERP defaults set by init.
            loadOnlineFieldInfo(db, index, cfg, erpcfg);
        }

        private void loadOnlineFieldInfo(IDataBase db, OrderIndexResult index, RaldalinConfig cfg, RaldalinConfigErp erpcfg)
        {
            //取得自定义配置，没有从自定义配置里取值直接忽略即可
            List<BillCustomFieldRelation> tmpCfg = cfg.BillHeaderCustomFieldRelation?.Where(b => b.billType == _billType.ToString())?.ToList();
            // With no relations for this bill type, the carrier, waybill and fixed-option steps
            // below are skipped too.
            if (tmpCfg == null || tmpCfg.Count == 0)
            {
                return;
            }
            if (index.customizeFields == null || index.customizeFields.Count == 0)
            {
                // When the order has no customize fields, an empty list is assigned back onto the
                // caller's index object. This keeps the lookups below from failing.
                index.customizeFields = new List<OrderCustomizeFieldsResult>();
            }
            List < OrderCustomizeFieldsResult > fieldInfo = index.customizeFields;

            // Only these ten values can come from order fields; 03, 06 and 07 keep what init gave
            // them.
            userdefined01 = GetEcshopValue(tmpCfg,fieldInfo,userdefined01, "userdefined01");
            userdefined02 = GetEcshopValue(tmpCfg,fieldInfo,userdefined02, "userdefined02");
            userdefined04 = GetEcshopValue(tmpCfg,fieldInfo,userdefined04, "userdefined04");
            userdefined05 = GetEcshopValue(tmpCfg,fieldInfo,userdefined05, "userdefined05");
            userdefined08 = GetEcshopValue(tmpCfg,fieldInfo,userdefined08, "userdefined08");
            userdefined09 = GetEcshopValue(tmpCfg,fieldInfo,userdefined09, "userdefined09");
            userdefined10 = GetEcshopValue(tmpCfg, fieldInfo, userdefined10, "userdefined10");
            userdefined11 = GetEcshopValue(tmpCfg, fieldInfo, userdefined11, "userdefined11");
            userdefined12 = GetEcshopValue(tmpCfg, fieldInfo, userdefined12, "userdefined12");
            userdefined13 = GetEcshopValue(tmpCfg, fieldInfo, userdefined13, "userdefined13");

            // An exception in the carrier or waybill step is logged, and the fixed-option step
            // still runs afterwards.
            try
            {
                var dlyCorpDesKey = cfg.ExtInfo.Find(x => x.KeyWord == EnumIdentification.SetDlyCorpFiled.ToString())?.KeyValue;
                // These only run when the order has a carrier name or waybill, which is copied
                // into the target field. The target field name comes from the config value.
                if (!string.IsNullOrEmpty(index.dlyCorpName) && !string.IsNullOrEmpty(dlyCorpDesKey))
                {
                    this.SetFiledValue(dlyCorpDesKey, index.dlyCorpName, true);
                }

                var waybillDesKey = cfg.ExtInfo.Find(x => x.KeyWord == EnumIdentification.SetWaybillFiled.ToString())?.KeyValue;
                if (!string.IsNullOrEmpty(index.waybill) && !string.IsNullOrEmpty(waybillDesKey))
                {
                    this.SetFiledValue(waybillDesKey, index.waybill, true);
                }
            }
            catch (Exception ex)
            {
                new LogHelper().WriteTraceLog(ex);
            }


            // These values go through the same setter after the carrier and waybill, so a key that
            // repeats a target field overwrites the earlier value.
            Dictionary<string, string> keyValues = CustomizeFieldsHelper.GetHeaderCustomFieldFixedOptionsValue(db, cfg, index, tmpCfg);
            foreach (string key in keyValues.Keys)
            {
                this.SetFiledValue(key, keyValues[key], true);
            }
        }

        /// <summary>
        /// 获取易掌柜自定义
        /// </summary>
        /// <param name="tmpCfg"></param>
        /// <param name="info"></param>
        /// <param name="defaultValue"></param>
        /// <param name="erpField"></param>
        /// <returns></returns>
        private string GetEcshopValue(List<BillCustomFieldRelation> tmpCfg, List<OrderCustomizeFieldsResult> info, string defaultValue, string erpField)
        {
            // Uses the first relation for erpField that has a non-empty fieldCode, then the first
            // order field with that code. For example, relation {erpFieldCode "userdefined02",
            // fieldCode "F1"} with order field {F1, "abc"} returns "abc"; the returned value may
            // itself be null.
            var tmp = tmpCfg.Find(x => x.erpFieldCode == erpField && !string.IsNullOrEmpty(x.fieldCode));
            if (tmp == null)
            {
                return defaultValue;
            }
            var res = info.Find(x => x.fieldCode == tmp.fieldCode);
            if (res == null)
            {
                return defaultValue;
            }
            return res.fieldValue;
        }

        /// <summary>
        /// Leaves every property at its initializer and loads nothing, so userdefined11–13 stay
        /// null.
        /// </summary>
        public CMOrderIndexUserdefinedHelper()
        {
        }

        /// <summary>
        /// 加载配置
        /// </summary>
        private void loadErpConfig()
        {
            // The batch has two statements. The first returns the bill type's relation rows. The
            // second returns non-grid basic types with an empty Version whose BasicType and
            // ReturnTypeName both appear among those relations. _billType is formatted in three
            // times as an integer.
            string sql = string.Format(@"select * from T_GBL_FreeDomRelationBasic where VchType={0};

                            SELECT bt.BasicType, bt.BasicTable, br.ReturnTypeField, bt.ProcName,
                            br.ReturnTypeName
                            FROM FreeDomBasicType bt  LEFT JOIN FreeDomBasicReturnType br ON
                             bt.BasicType = br.BasicType 
                             WHERE (IsNull(bt.Version, '') = '' ) 
                             AND bt.IsForGrid = 0 AND bt.BasicType in (
                            select BasicType from T_GBL_FreeDomRelationBasic where VchType={1})

                            and br.ReturnTypeName in (
                              select ReturnTypeName from T_GBL_FreeDomRelationBasic where VchType={2}
                            )", _billType, _billType, _billType);

            DataSet ds = _db.GetDataSet(sql);
            // The tables come back in statement order: relations first, basic types second.
            dt = ds.Tables[0];
            coldt = ds.Tables[1];
        }

        private void init()
        {
            // Each argument is matched against the DestDataType column of the relation rows.
            userdefined01 = GetValue(62);
            userdefined02 = GetValue(63);
            userdefined03 = GetValue(64);
            userdefined04 = GetValue(65);
            userdefined05 = GetValue(66);
            userdefined06 = GetValue(67);
            userdefined07 = GetValue(68);
            userdefined08 = GetValue(69);
            userdefined09 = GetValue(70);
            userdefined10 = GetValue(117);
            userdefined11 = GetValue(111);
            userdefined12 = GetValue(112);
            userdefined13 = GetValue(113);
        }

        private string GetValue(int destDataType)
        {
            // When either table is empty, every value becomes "".
            if (dt == null || dt.Rows.Count == 0)
            {
                return "";
            }

            if (coldt == null || coldt.Rows.Count == 0)
            {
                return "";
            }


            // Only the first matching relation row is used, even if several share the
            // DestDataType.
            DataRow[] rows = dt.Select(string.Format(" DestDataType='{0}' ", destDataType));

            if (rows == null || rows.Length < 1)
            {
                return "";
            }

            string returnTypeName = rows[0]["ReturnTypeName"].ToString();
            string basicType = rows[0]["BasicType"].ToString();

            // This filter expression is built from values read out of the relation row.
            DataRow[] basicRows = coldt.Select(" BasicType='" + basicType + "' and ReturnTypeName='" + returnTypeName + "' ");
            if (basicRows == null || basicRows.Length < 1)
            {
                return "";
            }

            string basicTabale = basicRows[0]["BasicTable"].ToString();
            string returnTypeField = basicRows[0]["ReturnTypeField"].ToString();

            return getData(basicTabale, returnTypeField);
        }

        /// <summary>
        /// 取得数据
        /// </summary>
        /// <param name="tableName"></param>
        /// <param name="fieldName"></param>
        /// <returns></returns>
        private string getData(string tableName, string fieldName)
        {
            try
            {
                string itemID = "";
                int returnType = 0;
                // Table names match case-insensitively. Any table other than these four yields "",
                // and the item ID is the matching default taken from the ERP config.
                switch (tableName.ToLower())
                {
                    case "btype":
                        itemID = _erpcfg.BtypeInfo.BtypeID;
                        returnType = 3;
                        break;
                    case "stock":
                        itemID = _erpcfg.KtypeInfo.KtypeID;
                        returnType = 34;
                        break;
                    case "employee":
                        itemID = _erpcfg.EtypeInfo.EtypeID;
                        returnType = 11;
                        break;
                    case "department":
                        itemID = _erpcfg.DtypeInfo.DtypeID;
                        returnType = 13;
                        break;
                    default:
                        return "";
                }

                // EscapeSql doubles single quotes before the values go into the N'...' literals.
                string sql = string.Format("exec P_XIWA_GetFreeDomSelectBaseData {0},N'{1}',N'{2}',N'{3}'", returnType, EscapeSql(tableName), EscapeSql(itemID), EscapeSql(fieldName));
                DataRow row = _db.GetDataRow(sql);
                // A value comes back only when the procedure's row has a column named exactly
                // fieldName; otherwise the result is "".
                if (row != null && row.Table.Columns.Contains(fieldName))
                {
                    return row[fieldName].ToString();
                }
                return "";
            }
            catch (Exception ex)
            {
                return "";
            }
        }

        /// <summary>
        /// Doubles every single quote, so O'Neil becomes O''Neil; null stays null.
        /// </summary>
        private static string EscapeSql(string value)
        {
            return value == null ? null : value.Replace("'", "''");
        }

        #region "特殊画布入库单取值定义"

        /// <summary>
        /// Properties 01–13 are filled by the constructor, while the decimals 14–16 are never
        /// assigned in this class.
        /// </summary>
        public string userdefined01 { get; set; } = "";

        public string userdefined02 { get; set; } = "";

        public string userdefined03 { get; set; } = "";

        public string userdefined04 { get; set; } = "";

        public string userdefined05 { get; set; } = "";

        public string userdefined06 { get; set; } = "";

        public string userdefined07 { get; set; } = "";

        public string userdefined08 { get; set; } = "";

        public string userdefined09 { get; set; } = "";

        /// <summary>
        /// 费用520
        /// </summary>
        public string userdefined10 { get; set; } = "";

        /// <summary>
        /// 操作员 2145
        /// </summary>
        public string userdefined11 { get; set; }

        /// <summary>
        /// 审核人 2145
        /// </summary>
        public string userdefined12 { get; set; }

        /// <summary>
        /// 结算期2500
        /// </summary>
        public string userdefined13 { get; set; }

        /// <summary>
        /// 生产批号
        /// </summary>
        public decimal userdefined14 { get; set; }

        /// <summary>
        /// 有效日期
        /// </summary>
        public decimal userdefined15 { get; set; }

        /// <summary>
        /// 保质期
        /// </summary>
        public decimal userdefined16 { get; set; }

        #endregion
    }
}
