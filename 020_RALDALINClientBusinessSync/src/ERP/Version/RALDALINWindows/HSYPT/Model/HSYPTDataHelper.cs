/*
 * Reads each kind of record for a shop from the XML export file whose path is the shop's
 * erpFilePath setting. Every public method passes a fixed table code to ReadData, which hands the
 * path and code to XmlHelper. Each call therefore loads and parses the whole file again.
 */
using RALDALIN.Client.Infrastructure;
using System;
using System.Collections.Generic;

namespace RALDALIN.Client.Business.Sync.ERP.Version.RALDALINWindows.HSYPT.Model
{
    public class HSYPTDataHelper
    {
        private static List<T> ReadData<T>(string shopId, string attrValue)
        {
            // 加载XML文档
            string filePath = WebConfigHelper.GetappSettings(shopId, "erpFilePath");
            // The code picks the table element with that code attribute; sales and purchase bills
            // share DmsDataBillItem but come from different tables.
            return XmlHelper.DeserializeXmlNodes<T>(filePath, attrValue);
        }
        /// <summary>
        /// 获取所有门店信息
        /// </summary>
        public static List<DmsDataStore> GetStores(string shopId)
        {
            return ReadData<DmsDataStore>(shopId, "DmsDataStore");
        }

        /// <summary>
        /// 获取销售单据
        /// </summary>
        public static List<DmsDataBillItem> GetSaleList(string shopId)
        {
            return ReadData<DmsDataBillItem>(shopId, "DmsDataSale");
        }

        /// <summary>
        /// 获取采购单据
        /// </summary>
        public static List<DmsDataBillItem> GetBuyList(string shopId)
        {
            return ReadData<DmsDataBillItem>(shopId, "DmsDataPurchase");
        }


        /// <summary>
        /// 获取所有库存信息
        /// </summary>
        public static List<DmsDataStock> GetStock(string shopId)
        {
            return ReadData<DmsDataStock>(shopId, "DmsDataStock");

        }


        /// <summary>
        /// 获取商品信息
        /// </summary>
        public static List<DmsDataProduct> GetProducts(string shopId)
        {
            return ReadData<DmsDataProduct>(shopId, "DmsDataProduct");

        }
    }
}
