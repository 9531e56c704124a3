/*
 * Fills the order header's text fields userdefined01 to userdefined13 in three passes, which the
 * constructor runs in a fixed order. loadErpConfig reads this bill type's relation rows and their
 * basic-type definitions into two tables. init then resolves each field through GetValue and
 * getData to a value looked up from the default ERP records in the config. Last,
 * loadOnlineFieldInfo overwrites selected fields with the order's own customize-field values and
 * passes express company, waybill and fixed option values to SetFiledValue, so later passes take
 * precedence over earlier ones.
 */
using RALDALIN.Client.Infrastructure;
using RALDALIN.Client.Infrastructure.DataBase;
using RALDALIN.Client.Infrastructure.Extension;
using RALDALIN.Client.Model;
using RALDALIN.Client.Model.APIResult;
using RALDALIN.Client.Model.QueryResult;
using RALDALIN.SDK.FxS3;
using RALDALIN.SDK.BelvaLix;
using RALDALIN.SDK.JalveVan;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;

namespace RALDALIN.Client.Business.Sync.ERP.Version.GM
{
    public class GMOrderIndexUserdefinedHelper
    {
        /// <summary>
        /// Relation rows of T_GBL_FreeDomRelationBasic for _billType, from the first result set of
        /// loadErpConfig; GetValue picks a field's row here by DestDataType.
        /// </summary>
        DataTable dt = null;
        /// <summary>
        /// Second result set: basic types joined with their return types, which supplies the
        /// BasicTable and ReturnTypeField that getData needs.
        /// </summary>
        DataTable coldt = null;
        IDataBase _db;
        RaldalinConfig _cfg;
        RaldalinConfigErp _erpcfg;
        /// <summary>
        /// Filters the relation rows in SQL and selects which header custom-field relations apply;
        /// it stays -1 only until the constructor assigns it.
        /// </summary>
        int _billType = -1;
        public GMOrderIndexUserdefinedHelper(IDataBase db, OrderIndexResult index, RaldalinConfig cfg, RaldalinConfigErp erpcfg, int billType)
        {
            _billType = billType;
            _db = db;
            _cfg = cfg;
            _erpcfg = erpcfg;
            // Order matters: init reads dt and coldt, which loadErpConfig fills, and
            // loadOnlineFieldInfo must run last so that order values replace the ERP defaults.
            loadErpConfig();
            init();
            loadOnlineFieldInfo(db, index, cfg, erpcfg);
        }


        void loadOnlineFieldInfo(IDataBase db, OrderIndexResult index, RaldalinConfig cfg, RaldalinConfigErp erpcfg)
        {
            // Only header relations whose billType text equals this bill type apply; the list is
            // null when the config has no relations, and that null is still passed on below.
            List<BillCustomFieldRelation> tmpCfg = (cfg.BillHeaderCustomFieldRelation?.Where(b => b.billType == _billType.ToString()).ToList());
            // Without relations or customize fields, the ERP defaults from init stay in place;
            // fields 03, 06 and 07 are never overridden here.
            if (tmpCfg != null && tmpCfg.Count > 0 && index.customizeFields != null && index.customizeFields.Count > 0)
            {
                List<OrderCustomizeFieldsResult> info = index.customizeFields;

                // Each call keeps the current value when no mapping or matching order field
                // exists; e.g. a relation mapping userdefined04 to field code F1, plus an order
                // field F1 with value abc, makes userdefined04 abc.
                userdefined01 = GetEcshopValue(tmpCfg, info, userdefined01, "userdefined01");
                userdefined02 = GetEcshopValue(tmpCfg, info, userdefined02, "userdefined02");
                userdefined04 = GetEcshopValue(tmpCfg, info, userdefined04, "userdefined04");
                userdefined05 = GetEcshopValue(tmpCfg, info, userdefined05, "userdefined05");
                userdefined08 = GetEcshopValue(tmpCfg, info, userdefined08, "userdefined08");
                userdefined09 = GetEcshopValue(tmpCfg, info, userdefined09, "userdefined09");
                userdefined10 = GetEcshopValue(tmpCfg, info, userdefined10, "userdefined10");
                userdefined11 = GetEcshopValue(tmpCfg, info, userdefined11, "userdefined11");
                userdefined12 = GetEcshopValue(tmpCfg, info, userdefined12, "userdefined12");
                userdefined13 = GetEcshopValue(tmpCfg, info, userdefined13, "userdefined13");

            }
            //物流信息
            try
            {
                //物流公司
                string express_robservemet = cfg.ExtInfo.Find(x => x.KeyWord == EnumIdentification.OrderIndex_ExpressCompany.ToString())?.KeyValue;
                // Both the order's carrier name and the target field name configured in ExtInfo
                // must be present; the lookup yields null when no entry has the express company
                // keyword.
                if (!string.IsNullOrEmpty(index.dlyCorpName) && !string.IsNullOrEmpty(express_robservemet))
                {
                    this.SetFiledValue(express_robservemet, index.dlyCorpName, true);
                }
                //物流单号
                string express_wlorderno = cfg.ExtInfo.Find(x => x.KeyWord == EnumIdentification.OrderIndex_Waybill.ToString())?.KeyValue;
                // Same rule for the waybill number, using the field configured for the waybill
                // keyword.
                if (!string.IsNullOrEmpty(index.waybill) && !string.IsNullOrEmpty(express_wlorderno))
                {
                    this.SetFiledValue(express_wlorderno, index.waybill, true);
                }
            }
            catch (Exception ex)
            {
                // A failure while writing logistics values is only traced, so the fixed option
                // values below are still applied.
                new LogHelper().WriteTraceLog(ex);
            }
            // Fixed option values are passed after the logistics values, so for a shared key they
            // are the last value handed to SetFiledValue.
            Dictionary<string, string> kvs = CustomizeFieldsHelper.GetHeaderCustomFieldFixedOptionsValue(db, cfg, index, tmpCfg);
            foreach (string key in kvs.Keys)
            {
                this.SetFiledValue(key, kvs[key], true);
            }
        }
        /// <summary>
        /// Returns the order's value for the shop field mapped to erpField, or defaultValue when
        /// either lookup finds nothing; the first match wins in both lists, and a found value is
        /// returned as is, even when empty.
        /// </summary>
        private string GetEcshopValue(List<BillCustomFieldRelation> tmpCfg, List<OrderCustomizeFieldsResult> info, string defaultValue, string erpField)
        {
            BillCustomFieldRelation tmp = tmpCfg.Find(x => x.erpFieldCode == erpField && !string.IsNullOrEmpty(x.fieldCode));
            if (null == tmp)
            {
                return defaultValue;
            }
            OrderCustomizeFieldsResult _userdefined01 = info.Find(x => x.fieldCode == tmp.fieldCode);
            if (null == _userdefined01)
            {
                return defaultValue;
            }
            return _userdefined01.fieldValue;
        }


        #region 加载配置信息 
        void loadErpConfig()
        {
            // Two statements give two result sets: the bill type's relation rows, then the
            // non-grid basic types with an empty Version whose BasicType and ReturnTypeName both
            // appear among those relations; _billType fills all three placeholders.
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
            // Table indexes follow the statement order above, and GetValue relies on that order.
            dt = ds.Tables[0];
            coldt = ds.Tables[1];
        }
        void init()
        {
            // Each field reads the relation row with its own DestDataType code; a code with no row
            // leaves the field as an empty string.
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
        /// <summary>
        /// Chains two in-memory lookups: the first relation row with this DestDataType gives
        /// BasicType and ReturnTypeName, and the first coldt row matching both gives the table and
        /// column that getData reads; any failed step yields an empty string.
        /// </summary>
        string GetValue(int destDataType)
        {
            if (dt == null || dt.Rows.Count == 0) return "";
            if (coldt == null || coldt.Rows.Count == 0) return "";
            DataRow[] drs = dt.Select(string.Format(" DestDataType='{0}' ", destDataType));
            if (drs == null || drs.Length < 1) return "";
            string ReturnTypeName = drs[0]["ReturnTypeName"].ToString();
            string BasicType = drs[0]["BasicType"].ToString();
            DataRow[] cols = coldt.Select(" BasicType='" + BasicType + "' and ReturnTypeName='" + ReturnTypeName + "' ");
            if (cols == null || cols.Length < 1) return "";
            string tableName = cols[0]["BasicTable"].ToString();
            string fieldName = cols[0]["ReturnTypeField"].ToString();
            return getData(tableName, fieldName);
        }
        string getData(string tableName, string fieldName)
        {
            string code = "";
            // Four basic tables are supported, each tied to a default ID from the ERP config; any
            // other table returns an empty string without querying.
            switch (tableName.ToLower())
            {
                case "btype":
                    code = _erpcfg.BtypeInfo.BtypeID;
                    break;
                case "stock":
                    code = _erpcfg.KtypeInfo.KtypeID;
                    break;
                case "employee":
                    code = _erpcfg.EtypeInfo.EtypeID;
                    break;
                case "department":
                    code = _erpcfg.DtypeInfo.DtypeID;
                    break;
                default:
                    return "";
            }
            // Every text argument passes through SqlText, so single quotes are doubled inside the
            // N'...' literals.
            string sql = "exec P_IXVERIX_GetFreeDomSelectBaseData 3,N'" + SqlText(tableName) + "',N'" + SqlText(code) + "',N'" + SqlText(fieldName) + "'";
            DataRow dr = _db.GetDataRow(sql);
            // The value is read only when the returned row has a column named like the return
            // field.
            if (dr != null && dr.Table.Columns.Contains(fieldName))
            {
                return dr[fieldName].ToString();
            }
            return "";
        }
        static string SqlText(string value)
        {
            // Null becomes empty text, and a'b becomes a''b.
            return value == null ? "" : value.Replace("'", "''");
        }
        #endregion

        public string userdefined01 { get; set; }
        public string userdefined02 { get; set; }
        public string userdefined03 { get; set; }

        public string userdefined04 { get; set; }
        public string userdefined05 { get; set; }
        public string userdefined06 { get; set; }
        public string userdefined07 { get; set; }
        public string userdefined08 { get; set; }
        public string userdefined09 { get; set; }
        public string userdefined10 { get; set; }
        public string userdefined11 { get; set; }
        public string userdefined12 { get; set; }
        public string userdefined13 { get; set; }
        public decimal userdefined14 { get; set; }
        public decimal userdefined15 { get; set; }
        public decimal userdefined16 { get; set; }
    }
}
