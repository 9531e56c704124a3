using System;
using System.Collections.Generic;
using System.Linq;
using System.Data;
using RALDALIN.Client.Model;
using RALDALIN.Client.Infrastructure.DataBase;
using RALDALIN.Client.Model.APIResult;
using SDKModel = RALDALIN.SDK.Model;
using RALDALIN.Client.Business.Sync.MyDBHelper;
using RestSharp;
using Newtonsoft.Json;
using RALDALIN.Client.Model.Enum;
using RALDALIN.Client.Infrastructure.Extends;
using RALDALIN.Client.Model.CustomField;
using RALDALIN;

namespace RALDALIN.Client.Business.Sync.ERP.Version.JalveVan.V130
{
    /// <summary>
    /// Version 13.0 overrides of the 12.0 configuration: it lists accounting sets and reads custom
    /// voucher field labels.
    /// </summary>
    public class Config : global::RALDALIN.Client.Business.Sync.ERP.Version.JalveVan.V120.Config
    {
        /// <summary>
        /// Returns one entry per visible 13.0 accounting set, ordered by account number; an empty
        /// list when none match.
        /// </summary>
        public override List<ZTModel> GetAccounting(string dbServer, string dbUser, string dbPsw)
        {
            IDataBase db = DataBaseHelper.GetDataBase(DataBaseHelper.GetConnStr(dbServer, dbUser, dbPsw, "master", 30));
            // The system database name differs by installation, so it is looked up and the first
            // match by name is used.
            DataTable dsn = db.GetDataTable("SELECT Name FROM Master..SysDatabases  where name like 'UFTSystem%' ORDER BY Name");
            // If no system database is found, this default name is used, so the next query fails
            // against it if it does not exist.
            string dsn2 = (dsn != null && dsn.Rows.Count > 0 ? dsn.Rows[0]["name"].ToString() : "UFTSystem1300Std");

            // Adding 1000000 and keeping the right six digits zero-pads the number, for example 23
            // becomes [000023] before the set name.
            string sql = " \r\n            select N'[' + right( cast(1000000 + a.cAcc_Num as varchar(7)),6) +  N']' + a.cAcc_Name \r\n            as AccountName,DsName,* \r\n            from " + dsn2 + ".dbo.EAP_Account a where  a.isHide=0  and left(a.VersionNo,4)='13.0'  order by a.cAcc_Num  ";
            DataTable dt = db.GetDataTable(sql);
            List<ZTModel> zts = new List<ZTModel>();
            ZTModel zt = null;
            for (int i = 0; i < dt.Rows.Count; i++)
            {
                zt = new ZTModel();
                zt.ZT = dt.Rows[i]["dsName"].ToString();
                zt.ZTName = dt.Rows[i]["AccountName"].ToString();
                zts.Add(zt);
            }
            return zts;
        }

        /// <summary>
        /// 柚柚畅捷13.0的自定义的默认设置不一样
        /// </summary>
        /// <param name="db"></param>
        /// <param name="billType"></param>
        /// <returns></returns>
        public override List<CustomFieldData> GetCustomFieldData(IDataBase db, string billType)
        {
            string voucherId = "";
            string maintab = "TabHead1";
            // Unknown bill types leave voucherId empty, so the query normally returns no rows.
            switch (billType)
            {
                case "SaleDelivery15":
                case "SaleDelivery16":
                    voucherId = "SaleDelivery";
                    break;
                case "Inventory":
                    voucherId = "Inventory";
                    // Inventory keeps its header fields on a different tab from the other
                    // vouchers.
                    maintab = "TabHeadA";
                    break;
                case "PurchaseArrival01":
                case "PurchaseArrival02":
                    voucherId = "PuArrival";
                    break;
                case "TransVoucher":
                    voucherId = "TransVoucher";//内部交易订单
                    break;
            }
            // Only visible header fields named priuserde... are returned, with their screen titles
            // as labels.
            List<CustomFieldData> list = db.GetEntityList<CustomFieldData>("SELECT a.Name AS DataField,a.Title AS Label FROM eap_VoucherControls a inner join  eap_Voucher b on  a.VoucherID=b.ID where Visible = 1 and TabPageName = '" + maintab + "' and a.Name like 'priuserde%' and b.name='" + voucherId + "'");
            return list;
        }

    }
}
