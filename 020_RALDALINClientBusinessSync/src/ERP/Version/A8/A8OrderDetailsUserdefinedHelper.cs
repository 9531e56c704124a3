/*
 * Builds custom-field values for bill detail lines and inserts them into Custom_BillDetails. The
 * full constructor filters the body field relations by bill type and queries Gp_GetDiyDateConfig
 * for custom columns with ifindex 0. It then fills CustomValues, first with values
 * CustomizeFieldsHelper resolves from fixed options and then with raw customizeFields values for
 * the remaining mapped columns. AddOrderDetailCustom turns CustomValues into one parameterized
 * insert per detail row, so it relies on the loading constructor or on CustomValues set by the
 * caller. GetCustomFieldData lists the configured columns with labels and needs only the database
 * and the bill type.
 */
using System;
using System.Collections.Generic;
using System.Text;
using RALDALIN.Client.Infrastructure.DataBase;
using System.Linq;
using RALDALIN.Client.Infrastructure.Extension;
using RALDALIN.Client.Model;
using System.Data;
using RALDALIN.Client.Model.APIParam;
using RALDALIN.Client.Infrastructure.Log;
using RALDALIN.Client.Model.QueryResult;
using RALDALIN.Client.Model.APIResult;
using RALDALIN.Client.Model.CustomField;

namespace RALDALIN.Client.Business.Sync.ERP.Version.A8
{

    public class A8OrderDetailsUserdefinedHelper
    {

        DataTable dt;
        DataTable coldt;
        IDataBase _db;
        OrderDetailResult _detail;
        RaldalinConfig _cfg;
        RaldalinConfigErp _erpcfg;
        /// <summary>
        /// Stays "-1" when the parameterless constructor is used.
        /// </summary>
        string _billType = "-1";
        /// <summary>
        /// 排除不需传送的系统字段
        /// </summary>
        List<string> excludeSysDiys = new List<string>();
        /// <summary>
        /// 系统处理的扩展字段
        /// </summary>
        public List<BillCustomFieldValue> CustomValues { get; set; } = new List<BillCustomFieldValue>();


        /// <summary>
        /// 订单、退单，明细自定义数据
        /// </summary>
        /// <param name="detail"></param>
        public A8OrderDetailsUserdefinedHelper(IDataBase db, OrderDetailResult detail, RaldalinConfig cfg, string billType)
        {
            _billType = billType;
            _db = db;
            _cfg = cfg;
            _detail = detail;
            // Runs last because loadOnlineFieldInfo reads _billType and _db, which are set above.
            loadOnlineFieldInfo(detail, cfg);
        }

        /// <summary>
        /// 订单、退单，明细自定义数据
        /// </summary>
        /// <param name="detail"></param>
        public A8OrderDetailsUserdefinedHelper(IDataBase db, string billType)
        {
            _billType = billType;
            _db = db;
        }
        public A8OrderDetailsUserdefinedHelper()
        {
        }
        private void loadOnlineFieldInfo(OrderDetailResult detail, RaldalinConfig cfg)
        {
            // Only relations whose billType equals this helper's bill type are used. With none,
            // CustomValues keeps its empty initial list and no query runs.
            var relations = cfg.BillBodyCustomFieldRelation?.Where(b => b.billType == _billType)?.ToList();
            #region erp 自定义字段配置
            if (relations == null || relations.Count == 0)
            {
                return;
            }
            // An empty list is put on the caller's detail object so the Find calls below never run
            // on null.
            if (detail.customizeFields == null || detail.customizeFields.Count == 0)
            {
                detail.customizeFields = new List<OrderCustomizeFieldsResult>();
            }
            var cfields = detail.customizeFields;

            #endregion
            #region 系统扩展字段
            // The parameters are queued on the shared IDataBase and consumed by the next procedure
            // call. ifindex is 0 here, where the header helper passes 1.
            _db.AddInParam("billtype", _billType);
            _db.AddInParam("InOut", "");
            _db.AddInParam("ifindex", 0);
            _db.AddInParam("ifstype", 1);
            DataTable diydtNew = _db.GetDataTableByProc("Gp_GetDiyDateConfig");

            if (diydtNew == null || diydtNew.Rows.Count == 0)
            {
                return;
            }
            // Only rows flagged as custom columns with ColumnType 1 are mapped.
            DataRow[] drs = diydtNew.Select("isdiycolumn=1 and ColumnType=1");
            // Reset so that a repeated load does not keep earlier values.
            CustomValues = new List<BillCustomFieldValue>();
            //最终传给ERP的数据处理-处理自定义字段中需特殊解析的字段
            Dictionary<string, string> customValueDict = CustomizeFieldsHelper.GetCustomFieldFixedOptionsValue(_db, cfg, detail, relations);
            foreach (var erpCustomField in customValueDict.Keys)
            {
                CustomValues.Add(new BillCustomFieldValue
                {
                    erpColumnName = erpCustomField,
                    erpColumnValue = customValueDict[erpCustomField]
                });
            }
            #region 在线自定义字段设置
            // Fixed-option values win: a column already in CustomValues is skipped, so a raw value
            // never replaces it. Columns with no relation, or whose fieldCode has no entry in the
            // detail's customizeFields, are left out. For example, column C1 mapped to fieldCode
            // "color" on a detail with color = "red" adds C1 = "red".
            foreach (var dr in drs)
            {
                string diy = dr["ColumnName"].ToStringIfNull("");
                if (!CustomValues.Any(c => c.erpColumnName == diy) && !diy.IsNullOrWhiteSpace() && !excludeSysDiys.Contains(diy))
                {
                    var tmp = relations.Find(x => (x.erpFieldCode == diy) && !String.IsNullOrEmpty(x.fieldCode));
                    if (tmp == null)
                    {
                        continue;
                    }
                    var cf = cfields.Find(x => x.fieldCode == tmp.fieldCode);
                    if (cf == null)
                    {
                        continue;
                    }
                    CustomValues.Add(new BillCustomFieldValue
                    {
                        erpColumnName = tmp.erpFieldCode,
                        erpColumnValue = cf.fieldValue
                    });
                }
            }
            #endregion
            #endregion
        }

        /// <summary>
        /// 更新明细自定义字段
        /// </summary>
        /// <param name="indexId"></param>
        /// <param name="detailId"></param>
        /// <returns></returns>
        public bool AddOrderDetailCustom(int indexId, int detailId)
        {
            // With nothing to write, no row is inserted and the call counts as success.
            if (CustomValues == null || CustomValues.Count == 0)
            {
                return true;
            }
            var fileds = new StringBuilder();
            var parameters = new StringBuilder();
            // Each ERP column name becomes both an insert column and a parameter of the same name;
            // values for A and B give ",A,B" and ",@A,@B". The column names go into the SQL text,
            // and only the values are bound as parameters.
            foreach (var item in CustomValues)
            {
                var col = item.erpColumnName;
                fileds.Append("," + col);
                parameters.Append(",@" + col);
                _db.AddInParam(col, item.erpColumnValue);
            }
            if (fileds.Length == 0 || parameters.Length == 0)
            {
                return true;
            }
            // The leading commas join onto BillType, giving for example "insert
            // Custom_BillDetails(BillId,Detailid,BillType,A,B) values
            // (@BillId,@Detailid,@BillType,@A,@B)".
            string insertSql = $"insert Custom_BillDetails(BillId,Detailid,BillType{fileds}) values (@BillId,@Detailid,@BillType{parameters})";
            _db.AddInParam("BillId", indexId);
            _db.AddInParam("Detailid", detailId);
            _db.AddInParam("BillType", _billType);
            return _db.ExecSQL(insertSql);
        }


        /// <summary>
        /// 获取自定义字段数据
        /// </summary>
        /// <returns></returns>
        public List<CustomFieldData> GetCustomFieldData()
        {
            // An empty procedure result gives an empty list. Unlike the header version, names
            // listed in excludeSysDiys are skipped.
            List<CustomFieldData> customFieldDatas = new List<CustomFieldData>();
            _db.AddInParam("billtype", _billType);
            _db.AddInParam("InOut", "");
            _db.AddInParam("ifindex", 0);
            _db.AddInParam("ifstype", 1);
            var diydtNew = _db.GetDataTableByProc("Gp_GetDiyDateConfig");
            if (diydtNew == null || diydtNew.Rows.Count == 0)
            {
                return customFieldDatas;
            }
            foreach (DataRow dr in diydtNew.Select($"isdiycolumn=1 and ColumnType=1"))
            {
                var diy = dr["ColumnName"].ToStringIfNull("");
                if (diy.IsNullOrWhiteSpace() || excludeSysDiys.Contains(diy))
                {
                    continue;
                }
                customFieldDatas.Add(new CustomFieldData
                {
                    DataField = diy,
                    Label = dr["Label"].ToStringIfNull(""),
                    TypeName = _billType
                });
            }
            return customFieldDatas;
        }


    }
}
