/*
 * Abstract base for importing and deleting purchase bills in an ERP. The import methods and
 * ERP-side deletion throw NotImplementedException unless overridden. callEvent raises
 * importBuyEvent so subscribers learn each order's import result. DeleteBuy looks up the ERP bill
 * number recorded in RALDALINBuyLog for a platform order and then hands it to
 * DeleteBuyByErpBillNo.
 */
using RALDALIN.Client.Business.Sync.RALDALIN;
using RALDALIN.Client.Infrastructure.DataBase;
using RALDALIN.Client.Model;
using RALDALIN.Client.Model.APIResult;
using RALDALIN.Client.Model.RALDALINClientResult;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using RALDALIN.Client.Model.MethodResult;

namespace RALDALIN.Client.Business.Sync.ERP.Interface
{
    public abstract partial class IBuy
    {
        public virtual ImportOrderResult ImportBuy(RaldalinConfig cfg, int JobbatchId, List<BuyIndexResult> buys)
        {
            throw new NotImplementedException();
        }

        /// <summary>
        /// 导入采购单
        /// </summary>
        /// <param name="cfg">商店配置</param>
        public virtual string ImportBuyByLog(RaldalinConfig cfg, int logId)
        {
            throw new NotImplementedException();
        }

        public event writeBuyHandler importBuyEvent;

        public void callEvent(RaldalinConfig cfg, BuyIndexResult order, AddErpBuyBillResult result)
        {
            // The check keeps a raise with no subscribers from throwing.
            if (importBuyEvent != null)
            {
                importBuyEvent.Invoke(cfg, order, result);
            }
        }


        /// <summary>
        /// 平台删除代销采购单（线程内）
        /// </summary>
        public bool DeleteBuy(IDataBase db, string buyOrderId)
        {
            string sql = "select OrderId,ErpOrderId,shopID from RALDALINBuyLog  where OrderId=@orderId";
            // The parameter must be registered before GetDataRow runs the query, because the SQL
            // refers to @orderId.
            db.AddInParam("orderId", buyOrderId);
            DataRow row = db.GetDataRow(sql);
            // An order with no log row has no known ERP bill, so it reports false without touching
            // the ERP.
            if (row == null) { return false; }

            string erpBillNo = row["ErpOrderId"].ToString();
            // With the base DeleteBuyByErpBillNo this throws NotImplementedException, so a found
            // order needs an override to delete.
            return this.DeleteBuyByErpBillNo(db, erpBillNo);

        }
        /// <summary>
        /// 按ERP单号删除进货单；版本不支持时抛出
        /// </summary>
        public virtual bool DeleteBuyByErpBillNo(IDataBase db, string ErpBillNo)
        {
            throw new NotImplementedException();
        }
    }
}
