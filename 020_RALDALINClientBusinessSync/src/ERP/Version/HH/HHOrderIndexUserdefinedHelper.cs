/*
 * Builds DicData for an order header and one bill type, mapping ERP field codes to the text to
 * store, keyed by erpFieldCode exactly as given. Fixed header options that have a configured
 * relation come first, with special formatting for address, pmtFee and contact and a generic
 * lookup for the rest. Configured relations not yet present then take values from the order's
 * customizeFields. Header fields the ERP defines fill any remaining gaps with empty strings. Each
 * later pass adds only missing keys, and unlike the body helper the keys keep their underscores.
 */
using RALDALIN.Client.Model;
using RALDALIN.Client.Infrastructure.DataBase;
using RALDALIN.Client.Business.Sync.ERP.Interface;
using RALDALIN.Client.Infrastructure.Extension;
using RALDALIN.Client.Model.APIResult;
using RALDALIN.Client.Model.QueryResult;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using RALDALIN.Client.Model.CustomField;
namespace RALDALIN.Client.Business.Sync.ERP.Version.HH
{
    //自定义表头使用

    public class HHOrderIndexUserdefinedHelper
    {
        /// <summary>
        /// Leaves DicData null; only the five-argument constructor loads it.
        /// </summary>
        public HHOrderIndexUserdefinedHelper()
        {

        }
        /// <param name="index">订单信息</param>
        /// <param name="cfg">QCT配置</param>
        /// <param name="erpcfg">ERP配置</param>
        /// <param name="billType">单据类型</param>
        public HHOrderIndexUserdefinedHelper(IDataBase db, OrderIndexResult index, RaldalinConfig cfg, RaldalinConfigErp erpcfg, string billType)
        {
            loadOnlineFieldInfo(db, index, cfg, erpcfg, billType);
        }

        /// <summary>
        /// 加载上下来的数据信息
        /// </summary>
        private void loadOnlineFieldInfo(IDataBase db, OrderIndexResult index, RaldalinConfig cfg, RaldalinConfigErp erpcfg, string billType)
        {
            // A null or empty relation list becomes empty. DicData then holds only the ERP-defined
            // header fields, all with empty values.
            List<BillCustomFieldRelation> tmpCfg = cfg.BillHeaderCustomFieldRelation?.Where(b => b.billType == billType)?.ToList();
            if (tmpCfg == null || tmpCfg.Count == 0)
            {
                tmpCfg = new List<BillCustomFieldRelation>();
            }
            if (index.customizeFields == null || index.customizeFields.Count == 0)
            {
                // Replaces a null or empty list on the caller's index object, so the change is
                // visible to the caller.
                index.customizeFields = new List<OrderCustomizeFieldsResult>();
            }
            List<CustomFieldData> fixedOptions = CustomizeFieldsHelper.GetCustomFieldFixedOptions(db, cfg, APIOrderCustomFieldType.OrderHead);
            DicData = new Dictionary<string, string>();
            foreach (CustomFieldData item in fixedOptions)
            {
                // A relation matches when its fieldCode equals the option's DataField; relations
                // with an empty fieldCode never match.
                BillCustomFieldRelation tmp = tmpCfg.Find(x => x.fieldCode == item.DataField && !string.IsNullOrEmpty(x.fieldCode));
                if (tmp != null)
                {
                    string fieldValue = string.Empty;
                    if (tmp.fieldCode == "address")
                    {
                        // Joins the address parts with no separator, after a single leading space.
                        fieldValue = " " + index.addProvince + index.addCity + index.addDistrict + index.addStreet + index.addAddr;
                    }
                    else if (tmp.fieldCode == "pmtFee")//优惠金额与优惠券面额求和
                    {
                        // Adds the two values as decimals and stores the sum as text; pmtFee 5
                        // with couponFaceValue 3 stores the text of 8.
                        fieldValue = ($"{(index.pmtFee.ToDecimalIfNull() + index.couponFaceValue.ToDecimalIfNull())}");
                    }
                    else if (tmp.fieldCode == "contact")
                    {
                        // Joins addName, addMobile and addTel the same way, after a leading space.
                        fieldValue = " " + index.addName + index.addMobile + index.addTel;
                    }
                    else
                    {

                        // Any other code is read from the order through GetFiledValue, and the
                        // result is converted with ToStringIfNull("").
                        fieldValue = index.GetFiledValue(tmp.fieldCode, true).ToStringIfNull("");
                    }
                    // Add throws if two matched options map to the same erpFieldCode.
                    DicData.Add(tmp.erpFieldCode, fieldValue);
                }
            }

            List<OrderCustomizeFieldsResult> info = index.customizeFields;
            List<CustomFieldData> DefFields = SyncFactory.GetConfig(cfg.shopID.ToString()).GetCustomFieldDataHeader(db, billType);
            foreach (BillCustomFieldRelation item in tmpCfg)
            {
                if (!DicData.ContainsKey(item.erpFieldCode))
                {
                    OrderCustomizeFieldsResult info2 = info.Find(x => x.fieldCode == item.fieldCode);
                    // A relation without a matching customize field still gets its key, with an
                    // empty value.
                    DicData.Add(item.erpFieldCode, info2?.fieldValue ?? "");
                }
            }

            foreach (CustomFieldData item in DefFields)
            {
                if (!DicData.ContainsKey(item.DataField))
                {
                    DicData.Add(item.DataField, "");
                }
            }
        }
        public Dictionary<string, string> DicData { get; set; }

        /// <summary>
        /// Returns the customize field value for the relation whose erpFieldCode is erpField, or an
        /// empty string when either lookup fails. On success it also adds the value to DicData, so
        /// DicData must be non-null and must not already hold erpField.
        /// </summary>
        private string GetEcshopValue(List<BillCustomFieldRelation> tmpCfg, List<OrderCustomizeFieldsResult> info, string erpField)
        {
            BillCustomFieldRelation tmp = tmpCfg.Find(x => x.erpFieldCode == erpField && !string.IsNullOrEmpty(x.fieldCode));
            if (tmp == null)
            {
                return string.Empty;
            }
            OrderCustomizeFieldsResult tmp2 = info.Find(x => x.fieldCode == tmp.fieldCode);
            if (tmp2 == null)
            {
                return string.Empty;
            }
            DicData.Add(erpField, tmp2.fieldValue);
            return tmp2.fieldValue;
        }
    }
}
