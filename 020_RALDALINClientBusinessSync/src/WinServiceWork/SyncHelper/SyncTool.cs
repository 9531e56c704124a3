/*
 * Builds the identifier and display strings used when syncing products: external IDs from ERP
 * product, colour and size IDs or from a product ID plus attribute values, specification text from
 * a name/value list, a SKU or a raw string, and a product name shaped by a configured format.
 * Every method is static and reads only its arguments, so callers can use them in any order.
 */
using RALDALIN.Client.Infrastructure.Extension;
using RALDALIN.Client.Model;
using System;
using System.Collections.Generic;
using System.Linq;

namespace RALDALIN.Client.Business.Sync.WinServiceWork.SyncHelper
{
    /// <summary>
    /// 同步工具类
    /// </summary>
    public class SyncTool
    {
        /// <summary>
        /// 获取方正外部ID字段
        /// </summary>
        /// <param name="item"></param>
        /// <returns></returns>
        public static string GetProductFZOutID(RaldalinProductRelationsDetail item)
        {
            // The three IDs are joined with underscores, e.g. product 100, colour 3, size 7 gives
            // "100_3_7".
            string outID=string.Format("{0}_{1}_{2}", item.ErpProductID, item.ErpColorId, item.ErpSizeId);
            return outID;
        }

        /// <summary>
        /// 获取电商普通商品外部ID字段
        /// </summary>
        /// <param name="item"></param>
        /// <returns></returns>
        public static string GetProductNormalOutID(RaldalinProductRelationsDetail item)
        {
            string outID = item.ErpProductID.ToString();
            // Each attribute value ID is appended with an underscore, e.g. product 100 with
            // attribute values 5 and 9 gives "100_5_9"; an empty attribute list leaves just "100".
            foreach (var attr in item.attr)
            {
                outID = outID + "_" + attr.attrValId;
            }
            return outID;
        }

        /// <summary>
        /// 获取电商规格组合
        /// </summary>
        /// <param name="spec"></param>
        /// <returns></returns>
        public static string GetEcShopSpecification(List<global::RALDALIN.Client.Model.APIParam.ParamSpecValue> spec)
        {
            string attrdetailValue = "";
            foreach (var attr in spec)
            {
                // Every pair ends with a semicolon, e.g. Color/Red and Size/L give
                // "Color:Red;Size:L;", and an empty list gives "".
                attrdetailValue = attrdetailValue + string.Format("{0}:{1};", attr.Name, attr.Value);
            }
            return attrdetailValue;
        }

        /// <summary>
        /// 获取电商规格组合
        /// </summary>
        /// <param name="sku"></param>
        /// <returns></returns>
        public static string GetEcShopSpecification(global::RALDALIN.Client.Model.APIResult.SkuModel sku)
        {
            string attrdetailValue = "";
            // A null specification, or one without a colon, returns an empty string.
            if (sku.specification != null && sku.specification.Contains(":"))
            {
                string[] array = sku.specification.Split(new char[] { ':' });
                // With four or more colon-separated parts only the third and fourth are kept, e.g.
                // "A:B:C:D" gives "(C:D)".
                if (array.Length >= 4)
                {
                    attrdetailValue = "(" + array[2] + ":" + array[3] + ")";
                }
                else
                {
                    // With fewer parts the first semicolon-separated segment is kept, e.g.
                    // "Color:Red;Size:L" gives "Color:Red".
                    array = sku.specification.Split(new char[] { ';' });
                    attrdetailValue = array[0];
                }

            }
            return attrdetailValue;
        }

        /// <summary>
        /// Follows the same rules as the SKU overload on a plain string, but a whitespace-only
        /// input also returns an empty string.
        /// </summary>
        public static string GetEcShopSpecification(string spec)
        {
             
            string attrdetailValue = "";
            if (!string.IsNullOrWhiteSpace(spec) && spec.Contains(":"))
            {
                string[] array = spec.Split(new char[] { ':' });
                if (array.Length >= 4)
                {
                    attrdetailValue = "(" + array[2] + ":" + array[3] + ")";
                }
                else
                {
                    array = spec.Split(new char[] { ';' });
                    attrdetailValue = array[0];
                }

            }
            return attrdetailValue;
        }

        /// <summary>
        /// 获取货品名称
        /// </summary>
        /// <param name="product"></param>
        /// <param name="qctconfig"></param>
        /// <returns></returns>
        public static string GetFormatProductName(RaldalinProductRelations product, RaldalinConfig qctconfig)
        {
            // A missing ProductNameFormat entry or an empty value keeps the Name format, and Name
            // is also passed to ToEnum as the fallback.
            RaldalinExtConfig ext = qctconfig.ExtInfo.Find(x => x.KeyWord == EnumIdentification.ProductNameFormat.ToString());
            ProductNameFormatEnum nameFormat = ProductNameFormatEnum.Name;
            if (ext != null && !string.IsNullOrEmpty(ext.KeyValue))
            {
                nameFormat = ext.KeyValue.ToEnum<ProductNameFormatEnum>(ProductNameFormatEnum.Name);
            }
            switch (nameFormat)
            {
                case ProductNameFormatEnum.NameFactory:
                    // Each suffix is added with a hyphen only when it is not blank, e.g. name
                    // "Shirt", package "Box" and a blank model type under NamePackageModelType
                    // give "Shirt-Box".
                    return product.ErpProductName + (string.IsNullOrWhiteSpace(product.Factory) ? "" : "-" + product.Factory);
                case ProductNameFormatEnum.NamePackage:
                    return product.ErpProductName + (string.IsNullOrWhiteSpace(product.package) ? "" : "-" + product.package);
                case ProductNameFormatEnum.NameModelType:
                    return product.ErpProductName + (string.IsNullOrWhiteSpace(product.modelType) ? "" : "-" + product.modelType);
                case ProductNameFormatEnum.NamePackageModelType:
                    return product.ErpProductName + (string.IsNullOrWhiteSpace(product.package) ? "" : "-" + product.package) + (string.IsNullOrWhiteSpace(product.modelType) ? "" : "-" + product.modelType);
                default://default to Name
                    return product.ErpProductName;
            }

        }
    }
}
