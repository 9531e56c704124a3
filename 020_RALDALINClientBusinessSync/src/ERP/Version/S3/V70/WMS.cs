/*
 * Turns a WMS loss or surplus callback into an ERP stock-adjustment bill and records the outcome.
 * AddLossReport and AddReportOverflow share one flow: reject a WMS bill number that already
 * produced bills, require a storage number, build the bill with GetFxERPS3BaoSunBaoYiIndex using
 * OrderType 2 or 1, save it through the SDK V2 client, then write an up-out or up-in log row
 * marked CallBackFinish or Error. The built bill takes its handler, department, warehouse, units
 * and cost prices from ERP tables and the shop's config.
 */
using RALDALIN.Client.Business.Sync.CustomEx;
using RALDALIN.Client.Business.Sync.ERP.Version.S3.V68;
using RALDALIN.Client.Business.Sync.RALDALIN;
using RALDALIN.Client.Infrastructure.DataBase;
using RALDALIN.Client.Infrastructure.Extension;
using RALDALIN.Client.Model;
using RALDALIN.Client.Model.APIParam;
using RALDALIN.Client.Model.Enum;
using RALDALIN.SDK.FxS3;
using RALDALIN.SDK.FxS3.ModelParam;
using RALDALIN.SDK.FxS3.ModelResult;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;

namespace RALDALIN.Client.Business.Sync.ERP.Version.S3.V70
{
    public class WMS : global::RALDALIN.Client.Business.Sync.ERP.Version.S3.V68.WMS
    {
        /// <summary>
        /// Loss path with OrderType 2, logged as an out order. The duplicate and storage checks sit
        /// before the try, so they throw without writing a log row. Inside the try only
        /// WMSException is caught, logged with status Error and rethrown with the same code and
        /// message; any other exception escapes with no log row.
        /// </summary>
        public override string AddLossReport(IDataBase db, int shopID, ParamAddCallBack param)
        {
            // The ERP bill code is derived from the WMS bill number and shop before any check, and
            // serves as BillCode, ErpOrderNo and the return value.
            string erpNumber = OrderImportUtil.getErpNumber(param.WMSBillNo, shopID);

            // A non-empty result lists bills already made from this WMS number; it is thrown with
            // StopCallBack as the code and also passed as the exception's third argument.
            string CheckStr = IsExitByWMSNumber(db, param.WMSBillNo, shopID, 2);
            if (!CheckStr.IsNullOrWhiteSpace())
            {
                throw new WMSException(StopCallBack, "WMS单号：" + param.WMSBillNo + ",已生成相关单据：" + CheckStr, CheckStr);
            }

            if (param.storageNo.IsNullOrEmpty())
            {
                throw new WMSException(-2, "请传入仓库编号");
            }
            RaldalinUpOutOrderDal raldalinRaldalinUpOutOrderDal = new RaldalinUpOutOrderDal();
            RaldalinUpOutOrder raldalinUpOutOrder = new RaldalinUpOutOrder();
            try
            {
                FxERPS3BaoSunBaoYiIndex fxIndex = GetFxERPS3BaoSunBaoYiIndex(db, shopID, erpNumber, param, 2);
                // A bill built as a draft (isDraft exactly "1") is saved with isPass false; any
                // other isDraft value saves it with isPass true.
                FxERPS3APIBaseResult<FxERPS3SaleOrderSuccessResult> r = ToS3APILoseBill(db, shopID, fxIndex, !fxIndex.Draft);

                raldalinUpOutOrder.ErpOrderNo = erpNumber;
                raldalinUpOutOrder.ThirdOrderNo = param.WMSBillNo;
                raldalinUpOutOrder.BillCreateTime = param.billDate.ToDateTimeIfNull();
                raldalinUpOutOrder.BillUpdateTime = param.billDate.ToDateTimeIfNull();
                raldalinUpOutOrder.ErpOrderState = "F";
                raldalinUpOutOrder.ShopId = shopID;
                raldalinUpOutOrder.ErpOrderType = ((int)EnumUpOrderType.LossReport).ToString();
                raldalinUpOutOrder.ErpOrderTypeName = EnumUpOrderType.LossReport.ToDescription();
                raldalinUpOutOrder.OriginalInfo = param.GetJsonByObj();
                // The save counts as failed only when Code is non-zero and at least one error is
                // present; a non-zero Code with an empty Errors list takes the success branch.
                if (r.Code != 0 && r.Errors.Count > 0)
                {
                    raldalinUpOutOrder.IsSync = (int)EnumUpOrderStatus.Error;
                    raldalinUpOutOrder.Message = r.Errors[0].ErrorMessage;
                    raldalinRaldalinUpOutOrderDal.AddRaldalinUpOutOrder(db, raldalinUpOutOrder);
                    throw new WMSException(r.Errors[0].ErrorMessage);
                }
                else
                {
                    // On success the callback fields link the log row to both the WMS number and
                    // the new ERP number.
                    raldalinUpOutOrder.CallBackOrderNo = param.WMSBillNo;
                    raldalinUpOutOrder.CallBackErpNewOrderNo = raldalinUpOutOrder.ErpOrderNo;
                    raldalinUpOutOrder.IsSync = (int)EnumUpOrderStatus.CallBackFinish;

                    raldalinRaldalinUpOutOrderDal.AddRaldalinUpOutOrder(db, raldalinUpOutOrder);
                }
            }
            catch (WMSException ex)
            {
                // If the failure came from building the bill, such as a missing SKU, the fields
                // above were never set, so the row carries only the status and message.
                raldalinUpOutOrder.IsSync = (int)EnumUpOrderStatus.Error;
                raldalinUpOutOrder.Message = ex.Message;
                raldalinRaldalinUpOutOrderDal.AddRaldalinUpOutOrder(db, raldalinUpOutOrder);
                throw new WMSException(ex.ErrorCode, ex.Message);
            }

            return erpNumber;
        }

        /// <summary>
        /// Builds the adjustment bill from one round trip that returns four result sets in a fixed
        /// order, plus one stored-procedure call for cost prices. OrderType 1 sets bill type "14"
        /// and the inbound warehouse; any other value sets "9" and the outbound warehouse. Handler
        /// and warehouse come from the shop's ERP config resolved from param.storageNo and
        /// param.empNo.
        /// </summary>
        public FxERPS3BaoSunBaoYiIndex GetFxERPS3BaoSunBaoYiIndex(IDataBase db, int shopID, string billCode, ParamAddCallBack param, int OrderType)
        {
            ParamConfig paramConfig = new ParamConfig();
            paramConfig.shopId = shopID;
            paramConfig.storageNo = param.storageNo;
            paramConfig.empNo = param.empNo;
            RaldalinConfig raldalinConfig = new RaldalinDal().GetRaldalinConfig(db, shopID.ToString());
            // configErp supplies the handler and department (EtypeInfo) and the warehouse user
            // code (KtypeInfo) used by every query below.
            RaldalinConfigErp configErp = GetErpConfig(db, paramConfig, raldalinConfig);


            // The SKU numbers are joined once and reused in both the product and the unit queries.
            string skuNos = param.detail.Select(x => x.skuNo).ToList().ToJoinSqlString();
            // Result set 0: the SType row of the handler employee; its first row becomes the
            // bill's SID, so an employee without one throws on Rows[0].
            string sql = "select * from Bas_SType where SID = (select SID from Bas_Employee where EID=" + configErp.EtypeInfo.Erec + ");";
            // Result set 1: products found through the shop's SKU mapping or directly by UserCode;
            // UNION ALL can return the same product twice, and the detail loop takes the first
            // match.
            sql += string.Format("select b.* from RaldalinProductRelations a inner join Bas_PType b on a.ErpProductID = b.PID where  a.shopID = {0} and a.EcShopSkuNo in ({1})\r\n" +
                            "                        union all \r\n" +
                            "                        select a.* from Bas_PType a where UserCode  in ({2});", shopID, skuNos, skuNos);
            // Result set 2: every unit of each product whose UserCode is a sent SKU; the detail
            // loop picks the base unit from it.
            sql += @"select p.PID,b.UId,b.UnitRate,b.IsBaseUnit,u.FullName,u.UserCode from Bas_PType p inner join Bas_PType_Unit_Assist b on p.PID = b.PID inner join Bas_PType_Unit u on b.UId = u.UId  where p.UserCode in (" + skuNos + ");";
            // Result set 3: the configured warehouse with its default cargo; the left join keeps
            // the warehouse when no default cargo exists, and CargoID then reads as an empty
            // string.
            sql += "select a.KID,a.UserCode,a.FullName,b.CargoID,b.FullName CFullName from Bas_Stock a left join Bas_CargoType b on a.KID = b.KID and b.IsDefault = 1  where a.UserCode = '" + (configErp.KtypeInfo.KUserCode ?? "").Replace("'", "''") + "'";
            // The statements are split by position into Tables[0] to Tables[3], so adding or
            // reordering a statement shifts every index below.
            DataSet ds = db.GetDataSet(sql);
            DataTable dt_sType = ds.Tables[0];
            DataTable dt_pType = ds.Tables[1];
            DataTable dtUnit = ds.Tables[2];
            DataTable dt_KType = ds.Tables[3];
            //获取所有的商品

            bool flag = IsSetDate(raldalinConfig.ExtInfo);
            // PIDS starts with "0" so the list sent to the procedure is never empty; products 12
            // and 15 give "0,12,15".
            string PIDS = "0";
            foreach (DataRow dr in dt_pType.Rows)
            {
                PIDS += "," + dr["PID"].ToString();
            }
            // Cost prices come from Web_Stock_TreeList for the configured warehouse, as one page
            // sized to the number of detail lines; a product missing from the result keeps price
            // 0.
            DataTable dt_Cost = db.GetDataTable("exec Web_Stock_TreeList @OperatorId=" + configErp.EtypeInfo.Erec + ",@PID=N'" + PIDS + "',@KId=N'" + dt_KType.Rows[0]["KID"].ToString() + "',@UserCode=N'',@PFullName=N'',@pycode=N'',@EntryCode=N'',@Standard=N'',@Type=N'',@ProducingArea=N'',@PageNo=1,@PageSize=" + param.detail.Count);

            FxERPS3BaoSunBaoYiIndex baoyiIndex = new FxERPS3BaoSunBaoYiIndex();
            baoyiIndex.BillNumberID = "-1";
            baoyiIndex.BillDate = param.billDate;
            baoyiIndex.BillCode = billCode;
            baoyiIndex.BillType = OrderType == 1 ? "14" : "9";
            baoyiIndex.Draft = param.isDraft == "1" ? true : false;

            baoyiIndex.EID = configErp.EtypeInfo.Erec;//经手人
            baoyiIndex.EFullName = configErp.EtypeInfo.EFullName;
            if (OrderType == 1)
            {
                baoyiIndex.KInID = dt_KType.Rows[0]["KID"].ToString();
                baoyiIndex.KInFullName = dt_KType.Rows[0]["FullName"].ToString();
            }
            else
            {
                baoyiIndex.KOutID = dt_KType.Rows[0]["KID"].ToString();
                baoyiIndex.KOutFullName = dt_KType.Rows[0]["FullName"].ToString();
            }

            baoyiIndex.DID = configErp.EtypeInfo.Did;
            baoyiIndex.DFullName = configErp.EtypeInfo.DFullName;
            baoyiIndex.Maker = configErp.EtypeInfo.Erec;
            baoyiIndex.MakerName = configErp.EtypeInfo.EFullName;
            baoyiIndex.SID = dt_sType.Rows[0]["SID"].ToString();
            baoyiIndex.SFullName = dt_sType.Rows[0]["FullName"].ToString();
            baoyiIndex.Explain = "WMS回调生成";
            baoyiIndex.Details = new List<FxERPS3BaoSunBaoYiDetail>();
            // Details are numbered from 0 in the order the callback sent them.
            int __RowIndex = 0;
            foreach (ParamCallBackDetail item in param.detail)
            {
                // Lookup is only by UserCode. A SKU found only through RaldalinProductRelations with
                // a different UserCode is reported as missing.
                DataRow[] drs_pType = dt_pType.Select("UserCode='" + (item.skuNo ?? "").Replace("'", "''") + "'");
                if (drs_pType.Length == 0)
                {
                    throw new WMSException("回写的商品信息【" + item.skuNo + "】不存在");
                }
                DataRow dr_pType = drs_pType[0];
                // The first base unit (IsBaseUnit = 1) of the product is used; a product with no
                // base unit throws IndexOutOfRangeException here.
                DataRow dr_PType_UnitLink = dtUnit.Select(string.Format("PID={0} and IsBaseUnit = 1", dr_pType["PID"]))[0];
                FxERPS3BaoSunBaoYiDetail baoyiDetail = new FxERPS3BaoSunBaoYiDetail();
                baoyiDetail.BillNumberID = "-1";
                baoyiDetail.__RowIndex = __RowIndex.ToString();
                baoyiDetail.PID = dr_pType["PID"].ToString();
                baoyiDetail.UserCode = item.skuNo;
                baoyiDetail.FullName = item.skuName;
                baoyiDetail.CostingMethod = dr_pType["CostingMethod"].ToString(); ;

                // Products with IfUseGoodsNum "1" keep batch number and dates; others drop the
                // batch and keep dates only when IsSetDate on the shop's ExtInfo returned true.
                if (dr_pType["IfUseGoodsNum"].ToString() == "1")
                {
                    baoyiDetail.GoodsNumber = item.batchNumber;
                    baoyiDetail.ProduceDate = item.manufactureDate;
                    baoyiDetail.ValidDate = item.validityDate;
                }
                else
                {
                    baoyiDetail.GoodsNumber = "";
                    baoyiDetail.ProduceDate = flag ? item.manufactureDate : "";
                    baoyiDetail.ValidDate = flag ? item.validityDate : "";
                }
                baoyiDetail.SID = baoyiIndex.SID;
                baoyiDetail.Qty = item.qty.ToDecimalIfNull();
                baoyiDetail.UID = dr_PType_UnitLink["UID"].ToString();//单位
                // Because the base unit is used, the main unit is the same unit at rate 1, so MQty
                // equals Qty.
                baoyiDetail.MUID = baoyiDetail.UID;
                baoyiDetail.MQty = baoyiDetail.Qty;
                baoyiDetail.MUnitRate = "1";
                baoyiDetail.Price = 0;
                baoyiDetail.GoodsCostPrice = "0";

                // The cost row is matched by product id; when absent, Price stays 0 and
                // GoodsCostPrice stays "0".
                DataRow[] costRows = dt_Cost.Select("pid=" + baoyiDetail.PID);
                if (costRows.Length > 0)
                {
                    baoyiDetail.Price = costRows[0]["price"].ToDecimalIfNull();
                    baoyiDetail.GoodsCostPrice = costRows[0]["price"].ToString();
                }
                // Total is price times quantity, e.g. cost 2.5 and qty 4 give 10; without a cost
                // row it is 0.
                baoyiDetail.Total = baoyiDetail.Price * baoyiDetail.Qty;
                // Every detail line takes the configured warehouse and its default cargo, whatever
                // warehouse the callback sent.
                baoyiDetail.KID = dt_KType.Rows[0]["KID"].ToString();
                baoyiDetail.CargoID = dt_KType.Rows[0]["CargoID"].ToString();
                baoyiDetail.SFullName = baoyiIndex.SFullName;
                baoyiDetail.IfSerial = "0";
                baoyiIndex.Details.Add(baoyiDetail);
                __RowIndex++;
            }
            return baoyiIndex;
        }

        /// <summary>
        /// Builds an SDK V2 client from the shop's API config for version "2.0" on each call and
        /// saves the bill as a loss bill, passing isPass through unchanged.
        /// </summary>
        public FxERPS3APIBaseResult<FxERPS3SaleOrderSuccessResult> ToS3APILoseBill(IDataBase db, int shopID, FxERPS3BaoSunBaoYiIndex fxs3Index, bool isPass)
        {
            IxsaVanS3Helper helper = new IxsaVanS3Helper();
            return new IxsaVanS3SDKV2(helper.GetFxSDKCfgInfo(db, shopID, "2.0")).LoseBillSave(fxs3Index, isPass);
        }

        /// <summary>
        /// Surplus path: OrderType 1, logged as an in order. An API error is logged and thrown, so
        /// erpNumber is returned only when the save succeeded.
        /// </summary>
        public override string AddReportOverflow(IDataBase db, int shopID, ParamAddCallBack param)
        {
            string erpNumber = OrderImportUtil.getErpNumber(param.WMSBillNo, shopID);

            string CheckStr = IsExitByWMSNumber(db, param.WMSBillNo, shopID, 2);
            if (!CheckStr.IsNullOrWhiteSpace())
            {
                throw new WMSException(StopCallBack, "WMS单号：" + param.WMSBillNo + ",已生成相关单据：" + CheckStr, CheckStr);
            }

            if (param.storageNo.IsNullOrEmpty())
            {
                throw new WMSException(-2, "请传入仓库编号");
            }
            RaldalinUpInOrderDal raldalinUpInOrderDal = new RaldalinUpInOrderDal();
            RaldalinUpInOrder raldalinUpInOrder = new RaldalinUpInOrder();
            try
            {
                // OrderType 1 puts the configured warehouse on the inbound side and sets bill type
                // "14".
                FxERPS3BaoSunBaoYiIndex fxIndex = GetFxERPS3BaoSunBaoYiIndex(db, shopID, erpNumber, param, 1);
                FxERPS3APIBaseResult<FxERPS3SaleOrderSuccessResult> r = ToS3APIOverFlowBill(db, shopID, fxIndex, !fxIndex.Draft);

                raldalinUpInOrder.ErpOrderNo = erpNumber;
                raldalinUpInOrder.ThirdOrderNo = param.WMSBillNo;
                raldalinUpInOrder.BillCreateTime = param.billDate.ToDateTimeIfNull();
                raldalinUpInOrder.BillUpdateTime = param.billDate.ToDateTimeIfNull();
                raldalinUpInOrder.ErpOrderState = "F";
                raldalinUpInOrder.ShopId = shopID;
                raldalinUpInOrder.ErpOrderType = ((int)EnumUpOrderType.OverflowReport).ToString();
                raldalinUpInOrder.ErpOrderTypeName = EnumUpOrderType.OverflowReport.ToDescription();
                raldalinUpInOrder.OriginalInfo = param.GetJsonByObj();
                // An API error throws before the add below, so the catch writes the only Error row
                // for this call.
                if (r.Code != 0 && r.Errors.Count > 0)
                {
                    raldalinUpInOrder.IsSync = (int)EnumUpOrderStatus.Error;
                    raldalinUpInOrder.Message = r.Errors[0].ErrorMessage;
                    throw new WMSException(r.Errors[0].ErrorMessage);
                }
                else
                {
                    raldalinUpInOrder.CallBackOrderNo = param.WMSBillNo;
                    raldalinUpInOrder.CallBackErpNewOrderNo = raldalinUpInOrder.ErpOrderNo;
                    raldalinUpInOrder.IsSync = (int)EnumUpOrderStatus.CallBackFinish;
                }

                // Reached only on success, writing the CallBackFinish row.
                raldalinUpInOrderDal.AddRaldalinUpInOrder(db, raldalinUpInOrder);
            }
            catch (WMSException ex)
            {
                raldalinUpInOrder.IsSync = (int)EnumUpOrderStatus.Error;
                raldalinUpInOrder.Message = ex.Message;
                raldalinUpInOrderDal.AddRaldalinUpInOrder(db, raldalinUpInOrder);

                throw new WMSException(ex.ErrorCode, ex.Message);
            }

            return erpNumber;
        }

        /// <summary>
        /// Same client setup as ToS3APILoseBill, but the bill is saved through OverFlowBillSave.
        /// </summary>
        public FxERPS3APIBaseResult<FxERPS3SaleOrderSuccessResult> ToS3APIOverFlowBill(IDataBase db, int shopID, FxERPS3BaoSunBaoYiIndex fxs3Index, bool isPass)
        {
            IxsaVanS3Helper helper = new IxsaVanS3Helper();
            return new IxsaVanS3SDKV2(helper.GetFxSDKCfgInfo(db, shopID, "2.0")).OverFlowBillSave(fxs3Index, isPass);
        }
    }
}
