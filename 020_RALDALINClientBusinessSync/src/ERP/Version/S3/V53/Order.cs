/*
 * Overrides the V50 order saves so that sale bills and sale returns are posted through
 * IxsaVanS3SDKV2, configured for the shop under "2.0". It also adds a lookup of user-defined
 * fields per ERP bill, driven by the table names in Sys_BillName.
 */
using RALDALIN.Client.Infrastructure;
using RALDALIN.Client.Infrastructure.Extension;
using RALDALIN.Client.Infrastructure.DataBase;
using RALDALIN.Client.Model;
using RALDALIN.Msg.Push;
using RALDALIN.SDK;
using RALDALIN.SDK.SymeVia;
using RALDALIN.SDK.BelvaLix;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using RALDALIN.SDK.FxS3;
using RALDALIN.SDK.FxS3.ModelResult;
using RALDALIN.SDK.FxS3.ModelParam;
using RALDALIN.SDK.RENMETRA;
using RALDALIN.Client.Model.QueryParam;
using LitJson;
using RALDALIN.SDK.AlneRix;
using RALDALIN.SDK.JalveVan;
using RALDALIN.SDK.SELDAZO;
using RALDALIN.SDK.SELDAZO.ModelParam;

namespace RALDALIN.Client.Business.Sync.ERP.Version.S3.V53
{
    public class Order : V50.Order
    {
        /// <summary>
        /// When Alertsalepriceundergoodsstocks(db) returns true, CheckIndex is set to the detail
        /// count (5 lines gives 5); otherwise the incoming value is kept.
        /// </summary>
        protected override FxERPS3APIBaseResult<FxERPS3SaleOrderSuccessResult> toS3API(IDataBase db, RaldalinConfig cfg, FxERPS3OrderIndex fxS3Order)
        {
            if (Alertsalepriceundergoodsstocks(db))
            {
                fxS3Order.CheckIndex = fxS3Order.Details.Count;
            }

            return new IxsaVanS3SDKV2(new IxsaVanS3Helper().GetFxSDKCfgInfo(db, cfg.shopID, "2.0")).SaleBillSave(fxS3Order);
        }

        protected override FxERPS3APIBaseResult<FxERPS3SaleOrderSuccessResult> ToS3APISaleBack(IDataBase db, RaldalinConfig cfg, FxERPS3SaleBackIndex fxs3Index)
        {
            return new IxsaVanS3SDKV2(new IxsaVanS3Helper().GetFxSDKCfgInfo(db, cfg.shopID, "2.0")).SaleBackBillSave(fxs3Index);
        }

        /// <summary>
        /// 获取单据自定义参数
        /// </summary>
        /// <param name="db"></param>
        /// <param name="erpOrders"></param>
        /// <returns></returns>
        public override DataTable GetErpOrderCustomFields(IDataBase db, List<string> erpOrders)
        {
            DataTable dt = new DataTable();

            // Null or empty input returns a DataTable with no columns and no rows, without
            // querying the database.
            if (erpOrders == null || erpOrders.Count == 0)
            {
                return dt;
            }

            var billName = db.GetDataTable("select * from Sys_BillName");

            //零售单订单是根据零售时间（也就是销售时间）拆分的
            string sql = "select '' as BillCode,* from Bill_OrderIndex_UserDefine where 1<> 1 ";
            foreach (var item in erpOrders)
            {
                // Each item must read "billCode|billType": "AB01|11" gives AB01 and 11. A missing
                // '|' or a non-integer type throws, and so does a type absent from Sys_BillName,
                // when [0] is read.
                string[] itemArr = item.Split('|');
                string billCode = itemArr[0].Replace("'", "''");
                int billType = int.Parse(itemArr[1]);

                var billNameRow = billName.Select("BillType=" + billType)[0];

                // Each select is appended by union all to the seed query, whose 1<>1 returns no
                // rows. Each user-defined table must therefore supply columns matching
                // Bill_OrderIndex_UserDefine after the leading BillCode.
                sql += "union all ";

                sql += string.Format("select a.BillCode,b.* from {0} a inner join {1} b on a.BillNumberID = b.BillNumberID where a.BillCode='{2}' and a.BillType={3} ", billNameRow["IndexTable"], billNameRow["UserDefineIndexTable"], billCode, billType);
            }

            dt = db.GetDataTable(sql);

            return dt;
        }
    }
}
