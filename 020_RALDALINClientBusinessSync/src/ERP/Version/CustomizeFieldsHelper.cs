/*
 * Builds dictionaries of ERP custom-field values from an order's header or detail line.
 * GetCustomFieldFixedOptions asks the service API for the order custom fields of one category and
 * keeps only those with fieldFixed == 1. The two value methods match each fixed field to a
 * BillCustomFieldRelation by fieldCode. They format a few known codes specially and read any other
 * code from the order object by name. The resulting value is keyed by the relation's erpFieldCode.
 * Each value call makes one API request through GetCustomFieldFixedOptions.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using RALDALIN.Client.Model;
using RALDALIN.Client.Infrastructure.DataBase;
using RALDALIN.Client.Model.QueryResult;
using RALDALIN.SDK;
using RALDALIN.Client.Model.APIResult;
using RALDALIN.Client.Model.CustomField;
using RALDALIN.Client.Infrastructure.Extension;

namespace RALDALIN.Client.Business.Sync.ERP.Version
{
    public class CustomizeFieldsHelper
    {
        /// <summary>
        /// 获取自定义固定单据自定义字段-自定义下拉选中实际值
        /// </summary>
        public static Dictionary<string, string> GetCustomFieldFixedOptionsValue(IDataBase db, RaldalinConfig cfg, OrderDetailResult detail, List<BillCustomFieldRelation> tmpCfg)
        {
            List<CustomFieldData> custmFieldsTmp = GetCustomFieldFixedOptions(db, cfg, APIOrderCustomFieldType.Child); //订单明细

            Dictionary<string, string> dicField = new Dictionary<string, string>();
            foreach (var item in custmFieldsTmp)
            {
                // Relations with an empty fieldCode never match. If tmpCfg is null, this call
                // throws, unlike the header version, which uses ?. and returns an empty
                // dictionary.
                var tmpCfgItem = tmpCfg.Find(x => x.fieldCode == item.DataField && !string.IsNullOrEmpty(x.fieldCode));
                if (tmpCfgItem != null)
                {
                    string value = string.Empty;

                    if (tmpCfgItem.fieldCode == "couponFaceValue") //单品券金|(合计)
                    {
                        // The total is the per-unit face value times the quantity, with missing
                        // values read as 0. For example, a face value of 2.5 and qty 4 gives a
                        // total of 10.
                        decimal totalAmount = detail.couponFaceValue.ToDecimalIfNull(0) * detail.qty.ToDecimalIfNull(0);
                        value = string.Format(" 抵扣:{0}(单品),{1}(合计)", detail.couponFaceValue.ToFormattedDecimal(),
                            totalAmount.ToFormattedDecimal());//格式化金额由string->decimal->string
                    }
                    else if (tmpCfgItem.fieldCode == "pmtFee") //优惠金|(合计)
                    {
                        decimal totalAmount = detail.pmtFee.ToDecimalIfNull(0) * detail.qty.ToDecimalIfNull(0);
                        value = string.Format(" 优惠:{0}(单品),{1}(合计)", detail.pmtFee.ToFormattedDecimal(),
                            totalAmount.ToFormattedDecimal());//格式化金额由string->decimal->string
                    }
                    else if (tmpCfgItem.fieldCode == "discountDesc") //优惠活动
                    {//[双十二:自定义优惠金额：100]
                        // Square brackets are stripped from the description, and a blank
                        // description yields an empty string.
                        value = detail.discountDesc.IsNullOrWhiteSpace() ? "" : " 活动：" + detail.discountDesc.Replace("[", "").Replace("]", "");
                    }
                    else
                    {
                        value = detail.GetFiledValue(tmpCfgItem.fieldCode).ToStringIfNull("");
                    }

                    // Empty values are still added here, unlike the header version. Dictionary.Add
                    // throws if two relations share an erpFieldCode.
                    dicField.Add(tmpCfgItem.erpFieldCode, value);
                }
            }

            return dicField;
        }

        /// <summary>
        /// 获取自定义固定单据自定义字段-基本信息-自定义下拉选中实际值
        /// </summary>
        public static Dictionary<string, string> GetHeaderCustomFieldFixedOptionsValue(IDataBase db, RaldalinConfig cfg, OrderIndexResult index, List<BillCustomFieldRelation> tmpCfg)
        {
            List<CustomFieldData> custmFieldsTmp = GetCustomFieldFixedOptions(db, cfg, APIOrderCustomFieldType.Parent);//订单头

            Dictionary<string, string> dicField = new Dictionary<string, string>();
            foreach (var item in custmFieldsTmp)
            {
                var tmpCfgItem = tmpCfg?.Find(x => x.fieldCode == item.DataField && !string.IsNullOrEmpty(x.fieldCode));
                if (tmpCfgItem != null)
                {
                    string value = string.Empty;
                    if (tmpCfgItem.fieldCode == "address")  //收件省市区
                    {
                        // Address parts are concatenated with no separators, after one leading
                        // space.
                        value = " " + index.addProvince + index.addCity + index.addDistrict + index.addStreet + index.addAddr;
                    }
                    else if (tmpCfgItem.fieldCode == "pmtFee")  //优惠金额
                    {
                        // The header discount shown is pmtFee plus couponFaceValue, with missing
                        // values read as 0. For example, 5 and 3 give "8".
                        value = string.Format("{0}", (index.pmtFee.ToDecimalIfNull(0) + index.couponFaceValue.ToDecimalIfNull(0)));
                    }
                    else if (tmpCfgItem.fieldCode == "contact") //联系人
                    {
                        value = " " + index.addName + index.addMobile + index.addTel;
                    }
                    else
                    {
                        value = index.GetFiledValue(tmpCfgItem.fieldCode).ToStringIfNull("");
                    }

                    // Blank values are dropped, so the ERP field is not sent at all rather than
                    // sent empty.
                    if (!value.IsNullOrWhiteSpace()) //过滤空值
                    {
                        dicField.Add(tmpCfgItem.erpFieldCode, value);
                    }
                }
            }

            return dicField;
        }


        /// <summary>
        /// 获取自定义固定单据自定义字段-下拉选项值
        /// </summary>
        public static List<CustomFieldData> GetCustomFieldFixedOptions(IDataBase db, RaldalinConfig cfg, APIOrderCustomFieldType fieldType)
        {
            // A new API client is created on each call from the config's secret, token and shop
            // id.
            RaldalinServiceAPI svApi = new RaldalinServiceAPI(cfg.appSecret, cfg.AccessToken, cfg.shopID);

            Dictionary<string, string> paramics = new Dictionary<string, string>();
            // The category sent to the API is the integer value of fieldType, so Parent and Child
            // select header or detail fields.
            paramics["category"] = ((int)fieldType).ToString();
            var raldalinRlt = svApi.GetOrderCustomField(paramics);

            // A null response, a null result or an empty result all give an empty list rather than
            // null.
            if (raldalinRlt == null || raldalinRlt.result == null || raldalinRlt.result.Count == 0)
            {
                return new List<CustomFieldData>();
            }

            var orderCustomFields = raldalinRlt.result.Where(i => i.fieldFixed == 1);
            if (orderCustomFields == null)
            {
                return null;
            }

            var resultFields = orderCustomFields.Select(i => new CustomFieldData() { DataField = i.fieldCode, DisplayField = i.fieldName });
            if (resultFields == null)
            {
                return null;
            }

            return resultFields.ToList();
        }
    }
}
