/*
 * Builds header-level custom-field values for an order or return bill and inserts them into
 * Custom_BillIndex. The full constructor filters BillHeaderCustomFieldRelation by bill type and
 * then fills CustomValues in two passes. The first pass formats fixed-option fields from the
 * order's own properties. The second takes header columns (ifindex 1) from Gp_GetDiyDateConfig
 * whose values come from the order's customizeFields. AddOrderIndexCustom writes each value to a
 * column named after its ERP field plus "_head". GetCustomFieldData lists the configured header
 * columns and needs only the database and the bill type.
 */
using System;
using System.Collections.Generic;
using System.Text;
using RALDALIN.Client.Infrastructure.DataBase;
using System.Linq;
using RALDALIN.Client.Model;
using RALDALIN.Client.Infrastructure.Extension;
using System.Data;
using RALDALIN.Client.Model.APIParam;
using RALDALIN.Client.Infrastructure.Log;
using RALDALIN.Client.Model.QueryResult;
using RALDALIN.Client.Model.APIResult;
using RALDALIN.Client.Model.CustomField;

namespace RALDALIN.Client.Business.Sync.ERP.Version.A8
{

    public class A8OrderIndexUserdefinedHelper
    {
        DataTable dt;
        DataTable coldt;
        IDataBase _db;
        RaldalinConfig _cfg;
        RaldalinConfigErp _erpcfg;
        OrderIndexResult order;
        /// <summary>
        /// Stays "-1" when the parameterless constructor is used.
        /// </summary>
        string _billType = "-1";
        /// <summary>
        /// 订单、退单，表头自定义数据
        /// </summary>
        public List<BillCustomFieldValue> CustomValues { get; set; } = new List<BillCustomFieldValue>();

        /// <summary>
        /// 订单、退单，表头自定义数据
        /// </summary>
        /// <param name="order"></param>
        public A8OrderIndexUserdefinedHelper(IDataBase db, OrderIndexResult index, RaldalinConfig cfg, string billType)
        {
            _billType = billType;
            _db = db;
            _cfg = cfg;
            order = index;
            // Called after order is assigned, because loadOnlineFieldInfo reads the order field
            // rather than its index argument.
            loadOnlineFieldInfo(index, cfg);
        }
        public A8OrderIndexUserdefinedHelper(IDataBase db, string billType)
        {
            _billType = billType;
            _db = db;
        }
        public A8OrderIndexUserdefinedHelper()
        {
        }
        private void loadOnlineFieldInfo(OrderIndexResult index, RaldalinConfig cfg)
        {
            // With no relations for this bill type, CustomValues stays empty and the database is
            // not queried.
            var relations = cfg.BillHeaderCustomFieldRelation?.Where(b => b.billType == _billType)?.ToList();
            #region erp 自定义字段配置
            if (relations == null || relations.Count == 0)
            {
                return;
            }
            CustomValues = new List<BillCustomFieldValue>();
            List<OrderCustomizeFieldsResult> cfields;
            // Each fixed option whose DataField equals a relation's fieldCode yields one value
            // under that relation's erpFieldCode. Options with no relation are skipped.
            foreach (var item in CustomizeFieldsHelper.GetCustomFieldFixedOptions(_db, cfg, APIOrderCustomFieldType.Index))
            {
                var tmp = relations.Find(x => (x.fieldCode == item.DataField) && !String.IsNullOrEmpty(x.fieldCode));
                if (tmp != null)
                {
                    string val = "";
                    if (tmp.fieldCode == "address")
                    {
                        // The address parts are joined after a leading space with no separators;
                        // province "P", city "C" and street "S" with the other parts empty give "
                        // PCS".
                        val = $" {order.addProvince}{order.addCity}{order.addDistrict}{order.addStreet}{order.addAddr}";
                    }
                    else if (tmp.fieldCode == "pmtFee")
                    {
                        //订单金额+优惠金额(发红包时实际总金额已经减去了红包)
                        val = $"{(order.pmtFee.ToDecimalIfNull() + order.couponFaceValue.ToDecimalIfNull())}";
                    }
                    else if (tmp.fieldCode == "contact")
                    {
                        // Name, mobile and telephone are concatenated after a leading space, with
                        // no separators.
                        val = $" {order.addName}{order.addMobile}{order.addTel}";
                    }
                    else
                    {
                        // Any other field code is read from the order by name through
                        // GetFiledValue.
                        val = order.GetFiledValue(tmp.fieldCode, true).ToStringIfNull("");
                    }
                    CustomValues.Add(new BillCustomFieldValue
                    {
                        erpColumnName = tmp.erpFieldCode,
                        erpColumnValue = val
                    });
                }
            }
            #endregion
            // Without order-level custom fields the second pass is skipped, so only the
            // fixed-option values remain.
            if (order.customizeFields == null || order.customizeFields.Count == 0)
            {
                //不做特殊处理
                return;
            }
            cfields = order.customizeFields;
            #region 系统扩展字段
            _db.AddInParam("billtype", _billType);
            _db.AddInParam("InOut", "");
            // ifindex 1 is passed here, where the detail helper passes 0.
            _db.AddInParam("ifindex", 1);
            _db.AddInParam("ifstype", 1);
            var diydtNew = _db.GetDataTableByProc("Gp_GetDiyDateConfig");
            if (diydtNew == null || diydtNew.Rows.Count == 0)
            {
                return;
            }
            foreach (DataRow dr in diydtNew.Select($"isdiycolumn=1 and ColumnType=1"))
            {
                var diy = dr["ColumnName"].ToStringIfNull("");
                if (diy.IsNullOrWhiteSpace())
                {
                    continue;
                }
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

                // Unlike the detail helper, a raw customizeFields value overwrites a fixed-option
                // value already stored under the same ERP column.
                var value = CustomValues.FirstOrDefault(t => t.erpColumnName == tmp.erpFieldCode);
                if (value == null)
                {
                    CustomValues.Add(new BillCustomFieldValue
                    {
                        erpColumnName = tmp.erpFieldCode,
                        erpColumnValue = cf.fieldValue
                    });
                }
                else
                {
                    value.erpColumnValue = cf.fieldValue;
                }
            }
            #endregion
        }
        public bool AddOrderIndexCustom(int indexId)
        {
            var fileds = new StringBuilder();
            var parameters = new StringBuilder();
            foreach (var item in CustomValues)
            {
                // Each ERP column maps to a Custom_BillIndex column and parameter with "_head"
                // appended; "Remark" becomes Remark_head and @Remark_head. The names go into the
                // SQL text, and the values are bound as parameters.
                var col = item.erpColumnName + "_head";
                fileds.Append("," + col);
                parameters.Append(",@" + col);
                _db.AddInParam(col, item.erpColumnValue);
            }
            // An empty CustomValues leaves both builders empty, so no row is inserted and the call
            // returns true.
            if (fileds.Length == 0 || parameters.Length == 0)
            {
                return true;
            }
            // With one value for Remark this gives "insert
            // Custom_BillIndex(BillId,BillType,Remark_head) values
            // (@BillId,@BillType,@Remark_head)".
            string insertSql = $"insert Custom_BillIndex(BillId,BillType{fileds}) values (@BillId,@BillType{parameters})";
            _db.AddInParam("BillId", indexId);
            _db.AddInParam("BillType", _billType);
            return _db.ExecSQL(insertSql);
        }

        /// <summary>
        /// 获取自定义字段数据
        /// </summary>
        /// <returns></returns>
        public List<CustomFieldData> GetCustomFieldData()
        {
            // Lists every custom header column with ColumnType 1 and its label. There is no
            // exclusion list here, and an empty procedure result gives an empty list.
            List<CustomFieldData> customFieldDatas = new List<CustomFieldData>();
            _db.AddInParam("billtype", _billType);
            _db.AddInParam("InOut", "");
            _db.AddInParam("ifindex", 1);
            _db.AddInParam("ifstype", 1);
            var diydtNew = _db.GetDataTableByProc("Gp_GetDiyDateConfig");
            if (diydtNew == null || diydtNew.Rows.Count == 0)
            {
                return customFieldDatas;
            }
            foreach (DataRow dr in diydtNew.Select($"isdiycolumn=1 and ColumnType=1"))
            {
                var diy = dr["ColumnName"].ToStringIfNull("");
                if (diy.IsNullOrWhiteSpace())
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
