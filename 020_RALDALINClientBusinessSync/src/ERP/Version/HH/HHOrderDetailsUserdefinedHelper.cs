/*
 * Builds DicData, a map from a body custom field key to the value to store for one order detail
 * and one bill type. Every underscore is removed from the keys. Values come in priority order:
 * fixed-option values from CustomizeFieldsHelper first, then configured field relations filled
 * from the detail's customizeFields, then body fields the ERP defines, which get empty strings.
 * Later sources add only keys not already present, so earlier ones win.
 */
using RALDALIN.Client.Model;
using System.Data;
using RALDALIN.Client.Infrastructure.DataBase;
using RALDALIN.Client.Business.Sync.ERP.Interface;
using RALDALIN.Client.Model.APIResult;
using System.Collections.Generic;
using RALDALIN.Client.Model.QueryResult;
using System;
using System.Linq;
using RALDALIN.Client.Model.CustomField;

namespace RALDALIN.Client.Business.Sync.ERP.Version.HH
{
    //自定义表体使用
    public class HHOrderDetailsUserdefinedHelper
    {
        public List<BillCustomFieldValue> CustomValues { get; set; } = new List<BillCustomFieldValue>();

        DataTable dt;
        DataTable coldt;
        IDataBase _db;
        OrderDetailResult _detail;
        RaldalinConfig _cfg;
        RaldalinConfigErp _erpcfg;
        /// <summary>
        /// Stays -1 when the parameterless constructor is used.
        /// </summary>
        string _billType = "-1";

        List<string> excludeSysDiys = new List<string>();

        public HHOrderDetailsUserdefinedHelper()
        {
        }

        public HHOrderDetailsUserdefinedHelper(IDataBase db, OrderDetailResult detail, RaldalinConfig cfg, string billType)
        {
            _billType = billType;
            _db = db;
            _cfg = cfg;
            _detail = detail;
            // Only this constructor fills DicData; the other two leave it null.
            loadOnlineFieldInfo(db, detail, cfg);
        }
        public HHOrderDetailsUserdefinedHelper(IDataBase db, string billType)
        {
            _billType = billType;
            _db = db;
        }

        public Dictionary<string, string> DicData { get; set; }
        /// <summary>
        /// 加载上下来的数据信息
        /// </summary>
        /// <param name="detail"></param>
        private void loadOnlineFieldInfo(IDataBase db, OrderDetailResult detail, RaldalinConfig cfg)
        {

            // Relations are filtered by bill type, and a missing list becomes empty so the loops
            // below simply match nothing.
            List<BillCustomFieldRelation> tmpCfg = cfg.BillBodyCustomFieldRelation?.Where(b => b.billType == _billType)?.ToList();
            if (tmpCfg == null || tmpCfg.Count == 0)
            {
                tmpCfg = new List<BillCustomFieldRelation>();
            }
            if (detail.customizeFields == null || detail.customizeFields.Count == 0)
            {
                // Replaces a null or empty list on the caller's detail object, so the caller sees
                // the change.
                detail.customizeFields = new List<OrderCustomizeFieldsResult>();
            }
            DicData = new Dictionary<string, string>();
            Dictionary<string, string> fixedOptions = CustomizeFieldsHelper.GetCustomFieldFixedOptionsValue(db, cfg, detail, tmpCfg);
            foreach (var item in fixedOptions.Keys)
            {
                // Add throws on a repeated key, so two fixed-option keys that differ only by
                // underscores cannot both load.
                DicData.Add(item.Replace("_", ""), fixedOptions[item]);
            }
            List<OrderCustomizeFieldsResult> info = detail.customizeFields;
            List<CustomFieldData> DefFields = SyncFactory.GetConfig(cfg.shopID.ToString()).GetCustomFieldDataBody(db, _billType);
            foreach (BillCustomFieldRelation item in tmpCfg)
            {
                if (!DicData.ContainsKey(item.erpFieldCode.Replace("_", "")))
                {
                    OrderCustomizeFieldsResult info2 = info.Find(x => x.fieldCode == item.fieldCode);
                    // A relation with no matching customize field still gets its key, with an
                    // empty value.
                    DicData.Add(item.erpFieldCode.Replace("_", ""), info2?.fieldValue ?? "");
                }
            }
            foreach (CustomFieldData item in DefFields)
            {
                if (!DicData.ContainsKey(item.DataField.Replace("_", "")))
                {
                    DicData.Add(item.DataField.Replace("_", ""), "");
                }
            }
        }
    }
}
