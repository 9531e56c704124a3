/*
 * Loads an ERP bill into a DataSet, header and detail rows, by building multi-statement SQL text
 * for the bill's type, and writes warehouse feedback back into that bill's remark columns.
 * GetOrderInfo turns the callback's order type into an ERP bill type. It handles purchase and sale
 * orders itself and passes every other type to GetBillDataSet. GetBillDataSet picks the index and
 * detail tables and, for self-made, transfer and other in/out bills, uses the statements from
 * GetSelfMadeSql, GetMoveBillSql or GetStockBillSql instead. Bill numbers go into the SQL as
 * quoted literals after EscapeSqlValue doubles their quotes. UpdateBillRemark depends on the
 * DataSet these readers return: table 0 is the header, table 1 the detail, and table 1's name is
 * the table it updates.
 */
using RALDALIN.Client.Business.Sync.CustomEx;
using RALDALIN.Client.Business.Sync.ERP.Interface;
using RALDALIN.Client.Infrastructure.DataBase;
using RALDALIN.Client.Infrastructure.Extension;
using RALDALIN.Client.Model.APIParam;
using RALDALIN.Client.Model.Enum;
using RALDALIN.SDK.RENMETRA;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;

namespace RALDALIN.Client.Business.Sync.ERP.Version.S3.V65
{
    public partial class WMS : IWMS
    {
        /// <summary>
        /// Returns the bill matching param.ERPBillNo as a DataSet and reports the resolved ERP bill
        /// type through vchType. Purchase and sale orders yield either exactly two tables named
        /// Bill_OrderIndex and Bill_OrderBill or an empty DataSet with no tables. Other types get
        /// whatever GetBillDataSet returns, which can be null.
        /// </summary>
        public override System.Data.DataSet GetOrderInfo(IDataBase db, ParamCallBack param, out string vchType)
        {
            var erpBillNo = param.ERPBillNo;
            // The order type code is upper-cased before ToEnum, so the parse sees the same text
            // whatever case the caller sent; IxsaVanS3Helper then maps the enum to the ERP bill
            // type string.
            var orderType = param.orderTypeCode.ToUpper().ToEnum<EnumUpOrderType>();
            vchType = IxsaVanS3Helper.GetErpBillType(orderType);
            // Only purchase and sale orders are read here, from the shared
            // Bill_OrderIndex/Bill_OrderBill pair; every other bill type goes to GetBillDataSet
            // below.
            if (new[] { BuyOrderBilltype, SaleOrderBilltype }.Contains(vchType))
            {
                var ds = new DataSet();
                // The order header has a single stock column, a.KID, and it is exposed under a
                // direction-specific alias: KInID/KInFullName on purchase orders,
                // KOutID/KOutFullName on sale orders.
                var inField = "KInID"; var inFieldName = "KInFullName";
                if (vchType == SaleOrderBilltype)
                {
                    inField = "KOutID"; inFieldName = "KOutFullName";
                }
                // Two statements run in one batch. The first reads the header, with names joined
                // from the account, unit, employee, stock, department, SType, deal unit, maker and
                // currency tables, plus fixed columns (Draft 1, IsIni 0, AlertDay 9999, empty
                // CheckIndex and MultAType). The second reads the detail rows, with ShowOrder
                // renamed __RowIndex and zero constants for InputCostPrice, IsInputCostPrice,
                // FloatUID and FloatUnit. The detail rows are found through a subquery that gets
                // BillNumberID by code and type.
                string sql = @"select BillNumberId,BillDate,BillCode,BillType,IfMulAccount,AID,
                                                        b.FullName AFullName,DealBID,h.FullName DealBName,a.BID,b.FullName BFullName,a.EID,d.FullName EFullName,a.KID " + inField + @",e.FullName " + inFieldName + @",
                                                        a.DID,f.FullName DFullName,a.SID,g.FullName SFullName,a.CID,j.FullName CFullName,a.Rate,
                                                        Maker,i.FullName MakerName,Discount,Tax,Explain,a.Comment,a.TotalMoney,a.NTotalMoney,TotalInMoney,NTotalInMoney,PreferenceMoney,NPreferenceMoney,TotalQty,
                                                        1 Draft,0 IsIni,PrePriceNum,9999 AlertDay,'' CheckIndex,'' MultAType 
                                                        from Bill_OrderIndex a left join  Ac_Bas_Account b on a.AID = b.Id 
                                                        left join Bas_BType c on a.BID = c.BID 
                                                        left join Bas_Employee d on a.EID = d.EID 
                                                        left join Bas_Stock e on a.KID = e.KID 
                                                        left join Bas_Department f on a.DID = f.DID 
                                                        left join Bas_SType g on a.SID = g.SID 
                                                        left join Bas_BType h on a.DealBID = h.BID 
                                                        left join Bas_Employee i on a.Maker = i.EID 
                                                        left join Ac_Currency j on a.CID = j.CID 
                                                        where a.Billcode = '" + EscapeSqlValue(erpBillNo) + "' and a.Billtype = '" + vchType + @"' ;
                               select a.ShowOrder __RowIndex,BillNumberId,a.PID,CostingMethod,
                                                    b.UserCode as PUserCode,b.FullName as PFullName,b.IfUseGoodsNum,b.EntryCode,a.IsService,Remarks,ID,0 InputCostPrice,GoodsNumber,ProduceDate,ValidDate,GoodsCostPrice,0 IsInputCostPrice,
                                                    a.KID,c.FullName KFullName,a.SID,UID,Qty,Price,NPrice,Total,NTotal,Discount,DiscountPrice,NDiscountPrice,DiscountTotal,NDiscountTotal,Tax,TaxPrice,NTaxPrice,TaxTotal,NTaxTotal,TaxMoney,NTaxMoney,MUID,IsBaseUnitID,MQty,MUnitRate,MUnitMsg,MPrice,NMPrice,MDiscountPrice,NMDiscountPrice,MTaxPrice,NMTaxPrice,
                                                    0 FloatUID,FloatUnitRate,FloatUnitMsg,0 FloatUnit,FloatQty,a.CargoID,d.FullName CargoFullName,ItemID,IsGift,
                                                    1 Draft,0 IsIni,PriceSource 
                                                    from Bill_OrderBill a 
                                                    left join Bas_PType b on a.PID = b.PID 
                                                    left join Bas_Stock c on a.KID = c.KID 
                                                    left join Bas_CargoType d on a.CargoID = d.CargoID
                                                    where a.BillNumberID = (select BillNumberID from Bill_OrderIndex where Billcode = '" + EscapeSqlValue(erpBillNo) + @"' and Billtype = '" + vchType + "') and a.BillType = " + vchType;
                ds = db.GetDataSet(sql);
                // Any result other than exactly two tables, including a null from GetDataSet,
                // becomes an empty DataSet with no tables, which UpdateBillRemark rejects as a
                // missing bill.
                if (ds == null || ds.Tables.Count != 2)
                    return new System.Data.DataSet();
                // The tables are renamed so the detail table's TableName can later serve as the
                // target of UpdateBillRemark's update statements.
                ds.Tables[0].TableName = "Bill_OrderIndex";
                ds.Tables[1].TableName = "Bill_OrderBill";
                return ds;
            }
            else
            {
                // Every bill type other than the two order types is read through the per-type
                // table mapping below.
                return GetBillDataSet(db, param, vchType);
            }
        }

        /// <summary>
        /// Reads a non-order bill of the given type. The switch chooses the table names and a
        /// generic two-statement query is built. For self-made material, self-made receive,
        /// transfer and other in/out types, that query is then replaced by a specialised one. The
        /// result is returned as GetDataSet gives it, so it may be null or may carry a third
        /// product table.
        /// </summary>
        public DataSet GetBillDataSet(IDataBase db, ParamCallBack param, string billType)
        {
            string indexTable = "";
            string billTable = "";
            string serialTable = "";
            string ioField = "";
            string ioFieldName = "";
            string workshopField = "";
            string sortField = "";
            // Sale and sale-return bills share Bill_SaleIndex, purchase and purchase-return ("6")
            // share Bill_BuyIndex, and transfer and other in/out bills share Bill_StockIndex; only
            // the detail table differs. The self-made material cases also fill serialTable,
            // sortField (their product table), workshopField and ioField, which the
            // three-statement query below splices in.
            switch (billType)
            {
                case WMS.SaleBilltype: indexTable = "Bill_SaleIndex"; billTable = "Bill_SaleBill"; break;
                case WMS.SaleOrderReturnBilltype: indexTable = "Bill_SaleIndex"; billTable = "Bill_SaleBackBill"; break;
                case WMS.BuyBilltype: indexTable = "Bill_BuyIndex"; billTable = "Bill_BuyBill"; break;
                case "6": indexTable = "Bill_BuyIndex"; billTable = "Bill_BuyBackBill"; break;
                case WMS.TransferOrderBilltype: indexTable = "Bill_StockIndex"; billTable = "Bill_MoveBill"; break;
                case WMS.TransferOrderBilltype2: indexTable = "Bill_StockIndex"; billTable = "Bill_MoveBjBill"; break;
                case WMS.SelfMadeMaterial: indexTable = "Bill_SelfMadeIndex"; billTable = "Bill_SelfMadeMaterialBill"; serialTable = "Bill_SelfMadeMaterialBill_Serial"; sortField = "Bill_SelfMadeMaterialBill_Product"; workshopField = "WInId"; ioField = "KOutID"; break;
                case WMS.SelfMadeMaterialBack: indexTable = "Bill_SelfMadeIndex"; billTable = "Bill_SelfMadeMaterialBackBill"; serialTable = "Bill_SelfMadeMaterialBackBill_Serial"; sortField = "Bill_SelfMadeMaterialBackBill_Product"; workshopField = "WOutId"; ioField = "KInID"; break;
                case WMS.SelfMadeReceive: indexTable = "Bill_SelfMadeIndex"; billTable = "Bill_SelfMadeReceiveBill"; sortField = "Bill_SelfMadeReceiveBill_Product"; break;//成品入库
                case WMS.OtherInOrderVchtype: indexTable = "Bill_StockIndex"; billTable = "Bill_OtherInOutBill"; break;//其他入库
                case WMS.OtherOutOrderVchtype: indexTable = "Bill_StockIndex"; billTable = "Bill_OtherInOutBill"; break;//其他出库
            }
            // Generic form: all header columns of the index row with the given type and code, then
            // the detail rows with the product's user code and name added as PUserCode and
            // PFullName, which UpdateBillRemark can match by SKU. The type comparison is written
            // without quotes, so billType is expected to be a number in text form.
            string sql = @"select * from " + indexTable + " where BillType=" + billType + @" and BillCode = '" + EscapeSqlValue(param.ERPBillNo) + @"';
                              select  b.UserCode as PUserCode,b.FullName as PFullName,a.* FROM " + billTable + @" a left join Bas_PType b on  a.PID = b.PID where a.BillNumberID = (select BillNumberId from " + indexTable + " where BillType = " + billType + " and BillCode = '" + EscapeSqlValue(param.ERPBillNo) + @"');";
            // For the two self-made material types, the generic query is replaced by three
            // statements: the header, the material detail, and the product rows from sortField.
            if (new[] { WMS.SelfMadeMaterial, WMS.SelfMadeMaterialBack }.Contains(billType))
            {
                // The header uses inner joins to Bas_SType and to the stock named by ioField, so a
                // header lacking either match returns no header row; the workshop named by
                // workshopField is optional. SelfMadeMaterial reads KOutID and WInId,
                // SelfMadeMaterialBack reads KInID and WOutId, and the stock name is aliased
                // KFullName in both cases.
                sql = @"select BillNumberId,BillDate,BillCode,Draft,IfGetLastMatr ,BillType,a.SID,s.FullName SFullName," + ioField + @",sk.FullName KFullName," + workshopField + @",w.FullName WFullName,a.EID,e.FullName EFullName,
                                a.DID,d.FullName DFullName,Maker,e2.FullName MakerName,TotalMoney,a.ImportType,TotalQty,Explain,a.Comment,Reviser,e3.FullName ReviserName,OtherInOutType
                                from " + indexTable + @" a inner join Bas_SType s on a.SID = s.SID 
                                inner join Bas_Stock sk on a." + ioField + @" = sk.KID 
                                left join Bas_Workshop w on a." + workshopField + @" = w.WID 
                                left join Bas_Employee e on a.EID = e.EID 
                                left join Bas_Department d on a.DID = d.DID 
                                left join Bas_Employee e2 on a.Maker = e2.EID 
                                left join Bas_Employee e3 on a.Reviser = e3.EID 
                            where a.BillType=" + billType + @" and a.BillCode = '" + EscapeSqlValue(param.ERPBillNo) + @"';";
                // Material detail rows are joined to the index on both BillNumberId and BillType.
                // When no task bill row matches, the task quantities default to 0 through isnull.
                // Serial columns come from serialTable. CostPrice is repeated as InputCostPrice
                // with IsInputCostPrice fixed at 1, and MFullName, MUserCode and IsIni are
                // constants.
                sql += @"select a.BillNumberId,a.PID,CostingMethod,p.UserCode,p.FullName,p.IfUseGoodsNum,IsService,a.ID,TaskBillNumberID,TaskBillType,TaskBillID,a.SelfMadeType,a.SID,a.ItemID,
                                    isnull(bpi.ItemTypeID,0) ItemTypeid,bpi.FullName ItemName,
                                    a.GoodsNumber,a.ProduceDate,a.ValidDate,a.UID,u.FullName Unit,a.Qty,a.KID,s.FullName KFullName,bct.FullName CargoFullname,a.CargoId,CostPrice,CostTotal,
                                    bw.FullName WFullName,a.WID,a.CostPrice InputCostPrice,a.MUID,um.FullName MUnit,
                                    1 IsInputCostPrice,pec.EntryCode MunitCode,a.IsBaseUnitID,a.MUnitRate,MUnitMsg,a.MQty,isnull(smb.Qty,0) TaskQty,isnull(smb.FloatQty,0) TaskFloatQty,isnull(smb.MaterialFloatQty,0) AddFloatQty,isnull(smb.MaterialQty,0) AddQty,a.FloatUID,
                                    a.FloatUnitRate,FloatUnitMsg,uf.FullName FloatUnit,a.FloatQty,
                                    a.Draft,a.Remarks,a.Remarks Comment,a.RelativeProductRowID,'' MFullName,'' MUserCode,a.BillType,IfSerial,len(bbs.Serial) SerialLength,bbs.Remarks1,bbs.Remarks2,0 IsIni,
                                     MaterialSource,Serial,bp.UserCode ProcedureUsercode,bp.FullName ProcedureFullname,a.ProcedureID 
                                    from " + billTable + @" a 
                                    inner join " + indexTable + @" m on a.BillNumberId = m.BillNumberId and a.BillType = m.BillType 
                                    inner join Bas_PType p on a.PID = p.PID 
                                    left join Bas_PType_Item bpi on a.ItemID = bpi.ItemID 
                                    left join Bas_CargoType bct on a.CargoID = bct.CargoID 
                                    left join Bas_Stock s on a.KID = s.KID 
                                    left join Bas_Workshop bw on a.WID = bw.WID 
                                    left join " + serialTable + @" bbs on bbs.BillNumberID=a.BillNumberId and bbs.BillDetailID = a.ID 
                                    left join Bas_PType_Unit u on a.UID = u.UId  
                                    left join Bas_PType_Unit um on a.MUID = um.UId 
                                    left join Bas_PType_Unit uf on a.FloatUID = uf.UId 
                                    left join Bas_PType_EntryCode pec on a.UID = pec.UId and a.PID = pec.PID 
                                    left join Bas_Procedure bp on a.ProcedureID = bp.ProcedureID 
                                    left join Bill_SelfMadeTaskBill smb on a.TaskBillID = smb.BillNumberId and a.TaskBillType = smb.BillType 
                              where a.BillType=" + billType + @" and m.BillCode = '" + EscapeSqlValue(param.ERPBillNo) + @"';";
                // Third statement: the bill's product rows from sortField, with the same index
                // join and code filter. GetBillDataSet names only the first two tables, so this
                // one keeps the name GetDataSet gives it.
                sql += @"select a.BillType,a.BillNumberId,ID,a.PID,a.SID,a.ItemID,bpi.FullName ItemName,CostingMethod,p.UserCode UserCode,p.FullName FullName,Qty,a.UID,a.FloatUID,FloatUnitRate,FloatUnitMsg,FloatQty,
                                    IsService,GoodsNumber,ProduceDate,ValidDate,a.CostPrice GoodsCostPrice,TaskBillNumberID,TaskBillType,TaskBillID,uf.FullName FloatUnit,a.Draft,
                                    Remarks,RelativeProductRowID,ProcedureType,SelfMadeType 
                                    from " + sortField + @" a inner join Bas_PType p on a.PID = p.PID 
                                    inner join " + indexTable + @" m on a.BillNumberId = m.BillNumberId and a.BillType = m.BillType 
                                    left join Bas_PType_Unit uf on a.FloatUID = uf.UId  
                                    left join Bas_PType_Item bpi on a.ItemID = bpi.ItemID 
                                 where a.BillType=" + billType + @" and m.BillCode = '" + EscapeSqlValue(param.ERPBillNo) + "';";
            }
            // Self-made receive, transfer and other in/out types discard the query built above and
            // use their dedicated builders. These branches exclude each other because billType
            // equals at most one of the distinct constants in the switch.
            if (billType == WMS.SelfMadeReceive)
            {
                sql = GetSelfMadeSql(param.ERPBillNo);
            }
            if (billType == WMS.TransferOrderBilltype || billType == TransferOrderBilltype2)
            {
                sql = GetMoveBillSql(billType, param.ERPBillNo);
            }
            if (billType == WMS.OtherInOrderVchtype || billType == OtherOutOrderVchtype)
            {
                sql = GetStockBillSql(param.ERPBillNo, billType);
            }
            // The tables are renamed only when two or more come back, so a null or shorter result
            // is returned unchanged and the caller has to check it.
            DataSet ds = db.GetDataSet(sql);
            if (ds != null && ds.Tables.Count >= 2)
            {
                ds.Tables[0].TableName = indexTable;
                ds.Tables[1].TableName = billTable;
            }
            return ds;
        }


        /// <summary>
        /// Builds the three-statement batch for a self-made receive bill, fixed to BillType 705:
        /// the header from Bill_SelfMadeIndex, the received detail rows from
        /// Bill_SelfMadeReceiveBill, and the product rows from Bill_SelfMadeReceiveBill_Product.
        /// </summary>
        public string GetSelfMadeSql(string orderNo)
        {
            // The header carries both stock sides (KInID and KOutID), the cargo, people and
            // department names; ImportType and SelfMadeType are fixed at 0, and a null
            // IsNormalCost reads as 0. Every join is a left join, so the header row comes back
            // even when lookups are missing.
            string sql = @"select BillNumberId,BillDate,BillCode,BillType,a.SID,s.FullName SFullName,KInID,kin.FullName KInFullName,KOutID ,
                                    kout.FullName KOutFullName, a.CargoID ,bct.FullName CargoFullName, a.EID,e.FullName EFullName, a.DID,d.FullName DFullName,
                                     Maker, e2.FullName MakerName, Explain, a.Comment Comment, TotalMoney, TotalQty, Draft,0 ImportType ,IfGetLastMatr ,Reviser,
                                    e3.FullName ReviserName, IsAutoGenerateMaterBill, IfAudit, OtherInOutType,isnull(IsNormalCost,0) IsNormalCost,0 SelfMadeType
                                   from Bill_SelfMadeIndex a
                                left join Bas_SType s on a.SID = s.SID
                                left join Bas_Stock kin on a.KInID = kin.KID
                                left join Bas_Stock kout on a.KOutID = kout.KID
                                left join Bas_CargoType bct on a.CargoID = bct.CargoID
                                left join Bas_Employee e on a.EID = e.EID
                                left join Bas_Employee e2 on a.Maker = e2.EID
                                left join Bas_Employee e3 on a.Reviser = e3.EID
                                left join Bas_Department d on a.DID = d.DID
                            where a.BillType = 705 and a.BillCode = '"+ EscapeSqlValue(orderNo) + "';";
            // TaskBillCode is reached in two hops, from the task bill to Bill_SelfMadeOrderIndex,
            // and is null when the row has no task. A null IsBaseUnitID reads as 1. Serial data is
            // left-joined on bill number and detail ID, so a detail row with several serial rows
            // appears once per serial.
            sql += @"select a.BillNumberId,a.BillType,a.ID,a.SID,a.WID,a.PID,a.ItemID,a.Qty,a.MQty,a.MUnitRate,MUnitMsg,a.MUID,a.UID,
                        a.Remarks,isnull(a.IsBaseUnitID,1) IsBaseUnitID,a.FloatUID,a.FloatUnitRate,a.FloatQty,FloatUnitMsg,a.RelativeProductRowID,CostingMethod,
                        p.UserCode UserCode,p.FullName FullName,p.IfUseGoodsNum,TaskBillNumberID,
                        soi.BillCode TaskBillCode,TaskBillType,TaskBillID,CostPrice,CostTotal,a.GoodsNumber,a.ProduceDate,a.ValidDate,Serial,IfSerial,
                         len(bbs.Serial) SerialLength,Remarks1,Remarks2,a.ProcedureID,bp.UserCode ProcedureUsercode,bp.FullName ProcedureFullname  
                        from Bill_SelfMadeReceiveBill a 
                        inner join Bill_SelfMadeIndex m on a.BillNumberId = m.BillNumberId and a.BillType = m.BillType 
                        inner join Bas_PType p on a.PID = p.PID 
                        left join Bas_PType_Item bpi on a.ItemID = bpi.ItemID 
                        left join Bas_Workshop bw on a.WID = bw.WID 
                        left join Bill_SelfMadeReceiveBill_Serial bbs on bbs.BillNumberID=a.BillNumberId and bbs.BillDetailID = a.ID 
                        left join Bas_Procedure bp on a.ProcedureID = bp.ProcedureID 
                        left join Bill_SelfMadeTaskBill smb on a.TaskBillID = smb.BillNumberId and a.TaskBillType = smb.BillType 
                        left join Bill_SelfMadeOrderIndex soi on smb.BillNumberID=soi.BillNumberID and smb.BillType = soi.BillType 
                        where a.BillType=705 and m.BillCode = '"+ EscapeSqlValue(orderNo) + "';";
            // Product rows expose CostPrice and CostTotal as Price and Total, and the task bill
            // quantity fills both TaskQty and ReachQty. The inner joins to the index and to
            // Bas_PType drop any product whose PID has no product record.
            sql += @"select a.BillType,a.BillNumberId,a.ID,a.PID,a.SID,bw.FullName WFullName,a.WID,a.KID,s.FullName KFullName,
                        a.CargoID,bct.CargoID CargoFullName,a.ItemID,bpi.FullName Itemname,a.Qty,smb.Qty TaskQty,smb.Qty ReachQty,a.UID,
                        a.CostPrice Price,a.CostTotal Total,a.Remarks,TaskBillNumberID,soi.BillCode TaskBillCode,TaskBillType,TaskBillID,
                        isnull(IsBaseUnitID,1) IsBaseUnitID,a.FloatUID,a.FloatUnitRate,FloatUnitMsg,a.FloatQty,a.RelativeProductRowID,CostingMethod,
                        p.UserCode,p.FullName FullName,p.IfUseGoodsNum,a.GoodsNumber,a.ProduceDate,a.ValidDate,FinishType,ActualTime,a.SelfMadeType,Serial,
                        IfSerial,len(bbs.Serial) SerialLength,Remarks1,Remarks2,a.OtherFee,ProcedureType,ProductType,a.ShareRate  
                        from Bill_SelfMadeReceiveBill_Product a 
                        inner join Bill_SelfMadeIndex m on a.BillNumberId = m.BillNumberId and a.BillType = m.BillType 
                        inner join Bas_PType p on a.PID = p.PID 
                        left join Bas_Stock s on a.KID = s.KID 
                        left join Bas_CargoType bct on a.CargoID = bct.CargoID 
                        left join Bas_PType_Item bpi on a.ItemID = bpi.ItemID 
                        left join Bas_Workshop bw on a.WID = bw.WID 
                        left join Bill_SelfMadeReceiveBill_Serial bbs on bbs.BillNumberID=a.BillNumberId and bbs.BillDetailID = a.ID 
                        left join Bill_SelfMadeTaskBill smb on a.TaskBillID = smb.BillNumberId and a.TaskBillType = smb.BillType 
                        left join Bill_SelfMadeOrderIndex soi on smb.BillNumberID=soi.BillNumberID and smb.BillType = soi.BillType 
                        where a.BillType=705 and m.BillCode = '"+ EscapeSqlValue(orderNo) + "'";
            return sql;
        }
        /// <summary>
        /// 获取调拨单sql
        /// </summary>
        /// <param name="billType"></param>
        /// <param name="orderNO"></param>
        /// <returns></returns>
        public string GetMoveBillSql(string billType, string orderNO)
        {
            // The transfer header is read from Bill_StockIndex, matched by BillCode alone with no
            // BillType condition; SkipVirtualStock and SkipCostPrice come back as the text 'true'.
            string sql = @"select BillNumberId,BillDate,BillCode,BillType,a.EID,e.FullName EFullName,KInID,kin.FullName KInFullName,KOutID,kout.FullName KOutFullName,a.DID,d.FullName DFullName,
                                        a.SID,s.FullName SFullName, Maker, Maker, TotalMoney, TotalQty, Explain, a.Comment,Draft,PrePriceNum,'true' SkipVirtualStock,'true' SkipCostPrice
                                              from Bill_StockIndex a left join Bas_Employee e on a.EID = e.EID
                                        left join Bas_Stock kin on a.KInID = kin.KID
                                        left join Bas_Stock kout on a.KOutID = kout.KID
                                        left join Bas_Department d on a.DID = d.DID
                                        left join Bas_SType s on a.SID = s.SID
                                        where BillCode = '" + EscapeSqlValue(orderNO) + @"';";
            // TransferOrderBilltype reads Bill_MoveBill; any other value, which GetBillDataSet
            // only passes as TransferOrderBilltype2, reads Bill_MoveBjBill, matching the switch
            // there.
            var billTable = billType == TransferOrderBilltype ? "Bill_MoveBill" : "Bill_MoveBjBill";
            // Detail rows carry both stock sides (KInID/KOutID) and both cargo sides
            // (InCargoID/OutCargoID) with their names, and the product code and name under
            // UserCode and FullName. Serial columns come from Bill_MoveBill_Serial for both detail
            // tables.
            sql += @"select a.ShowOrder,a.BillNumberId,Remarks,a.PID,CostingMethod,p.UserCode,p.FullName,p.IfUseGoodsNum,a.ID,InputCostPrice,GoodsNumber,ProduceDate,ValidDate,GoodsCostPrice,IsInputCostPrice,
                                    a.SID,s.FullName SFullName,Qty,Price,Total,CostPrice,CostTotal,IsBaseUnitID,a.UID,MUID,MQty,MUnitRate,MUnitMsg,MPrice,a.FloatUID,FloatUnitRate,FloatUnitMsg,
                                    uf.FullName FloatUnit,FloatQty,InCargoID,incarg.FullName InCargoFullName,OutCargoID,outcarg.FullName OutCargoFullName,a.ItemID,bpi.FullName ItemName,a.Draft,
                                    a.KInID,kin.FullName KInFullName,a.KOutID,kout.FullName KOutFullName,Serial,Remarks1,Remarks2  
                                    from " + billTable + @" a inner join Bas_PType p on a.PID = p.PID 
                                    inner join Bill_StockIndex m on a.BillNumberId = m.BillNumberId 
                                    left join Bas_SType s on a.SID = s.SID 
                                    left join Bas_PType_Unit uf on a.FloatUID = uf.UId 
                                    left join Bas_Stock kin on a.KInID = kin.KID 
                                    left join Bas_Stock kout on a.KOutID = kout.KID 
                                    left join Bas_CargoType incarg on a.InCargoID = incarg.CargoID 
                                    left join Bas_CargoType outcarg on a.OutCargoID = outcarg.CargoID 
                                    left join Bas_PType_Item bpi on a.ItemID = bpi.ItemID 
                                    left join Bill_MoveBill_Serial ser on a.BillNumberId = ser.BillNumberID and a.ID = ser.BillDetailID 
                                    where m.BillCode = '" + EscapeSqlValue(orderNO)+"'";
            return sql;
        }
        /// <summary>
        /// 获取StockBillsql语句
        /// </summary>
        /// <param name="orderNo"></param>
        /// <param name="billType">201入库 202出库</param>
        /// <returns></returns>
        public string GetStockBillSql(string orderNo,string billType)
        {
            // The other in/out header is read from Bill_StockIndex, matched by BillCode only.
            // MultAType and SkipCostPrice are empty text and SkipVirtualStock is '0', where the
            // transfer header returns 'true'.
            string sql = @"select  a.BillNumberId,a.BillDate,a.BillCode,a.BillType,a.BID,b.FullName BFullName,a.DealBID,deal.FullName DealBName,
                a.EID,e.FullName EFullName,a.KInID,kin.FullName KInFullName,a.KOutID,kout.FullName KOutFullName,a.DID,d.FullName DFullName,a.SID,s.FullName SFullName,
                a.Maker,maker.FullName MakerName,a.TotalMoney,a.TotalQty,a.Explain,a.Comment,a.Draft,a.OtherInOutType,'' MultAType,'0' SkipVirtualStock,'' SkipCostPrice 
                from Bill_StockIndex a left join Bas_BType b on a.BID = b.BID 
                left join Bas_BType deal on a.DealBID = deal.BID 
                left join Bas_SType s on a.SID = s.SID 
                left join Bas_Employee e on a.EID = e.EID 
                left join Bas_Employee maker on a.Maker = maker.EID 
                left join Bas_Department d on a.DID = d.DID 
                left join Bas_Stock kin on a.KInID = kin.KID 
                left join Bas_Stock kout on a.KOutID = kout.KID 
                where a.BillCode = '" + EscapeSqlValue(orderNo) + @"';";            
            // Detail rows from Bill_OtherInOutBill are padded to the column set of the other
            // detail queries: CostingMethod 0, Price repeated as NPrice, MPrice repeated as
            // NMPrice, and empty or zero serial columns because no serial table is joined. The
            // inner join on Bas_Stock drops rows whose KID has no stock record.
            sql += @"select a.BillNumberID,a.PID,0 CostingMethod,p.UserCode UserCode,p.FullName FullName,p.IfUseGoodsNum,a.KID,k.FullName KFullName,a.Remarks,a.ID,a.InputCostPrice,a.GoodsNumber,
                            a.ProduceDate,a.ValidDate,a.GoodsCostPrice,a.IsInputCostPrice,a.SID,a.Qty,a.Price,a.Price NPrice,
                            a.Total,a.IsBaseUnitID,a.UID,a.MUID,a.MQty,a.MUnitRate,a.MUnitMsg,a.MPrice,
                            a.MPrice NMPrice,a.FloatUID,a.FloatUnitRate,a.FloatUnitMsg,f.FullName FloatUnit,a.FloatQty,a.CargoID,cargo.FullName CargoFullName,a.ItemID,
                            a.Draft,a.IsIni,'' Serial,0 IfSerial,0 SerialLength,'' Remarks1,'' Remarks2 
                            from Bill_OtherInOutBill a inner join Bill_StockIndex m on a.BillNumberID = m.BillNumberId 
                            inner join Bas_PType p on a.PID = p.PID 
                            inner join Bas_Stock k on a.KID = k.KID 
                            left join Bas_PType_Unit f on a.FloatUID = f.UId
                            left join Bas_CargoType cargo on a.CargoID=cargo.CargoID 
                            where m.BillCode = '" + EscapeSqlValue(orderNo) + "'";          
            return sql;
        }

        /// <summary>
        /// Prepares a value for use inside a single-quoted SQL literal by doubling each quote, so
        /// A'B becomes A''B and the literal ends where the query text intends. Null comes back as
        /// null, and string concatenation writes it as nothing.
        /// </summary>
        private static string EscapeSqlValue(string value)
        {
            return value == null ? null : value.Replace("'", "''");
        }

        /// <summary>
        /// Returns the code, BillNumberId and type of bills of the given type whose BillCode or
        /// explain equals the trimmed code, using bound parameters rather than literal text. The
        /// switch picks the index table the same way GetBillDataSet does. billCode must not be
        /// null, because Trim is called on it.
        /// </summary>
        public virtual DataTable ExistsBill(IDataBase db, string billCode, string _billType)
        {
            string tbl = "";
            switch (_billType)
            {
                case BuyBilltype: tbl = "Bill_BuyIndex"; break;
                case SaleBilltype: tbl = "Bill_SaleIndex"; break;
                case TransferOrderBilltype: tbl = "Bill_StockIndex"; break;
                case TransferOrderBilltype2: tbl = "Bill_StockIndex"; break;
                case SaleOrderReturnBilltype: tbl = "Bill_SaleIndex"; break;
                case "6": tbl = "Bill_BuyIndex"; break;
                case OtherInOrderVchtype: tbl = "Bill_StockIndex"; break;
                case OtherOutOrderVchtype: tbl = "Bill_StockIndex"; break;
                case SelfMadeMaterial: tbl = "Bill_SelfMadeIndex"; break;
                case SelfMadeMaterialBack: tbl = "Bill_SelfMadeIndex"; break;
                case WMS.SelfMadeReceive: tbl = "Bill_SelfMadeIndex"; break;
            }
            string sql = @"select billcode,BillNumberId,BillType from " + tbl + @" 
                              where (BillCode=@billcode or explain=@billcode) and BillType=@BillType";
            // The parameters are added to db before GetDataTable runs the query that refers to
            // @billcode and @BillType.
            db.AddInParam("billcode", billCode.Trim());
            db.AddInParam("BillType", _billType);
            return db.GetDataTable(sql);
        }

        /// <summary>
        /// Returns the constant "1".
        /// </summary>
        public override string IsErpVchType()
        {
            return "1";
        }

        /// <summary>
        /// Writes the warehouse feedback in param back into the bill already read into dataSet.
        /// Each callback detail line is matched to a detail row and a note is appended to that
        /// row's Remarks, then the header's Comment and Explain are updated. Returns
        /// param.ERPBillNo. Missing data or a failed detail update throws WMSException with code
        /// -2.
        /// </summary>
        public override string UpdateBillRemark(IDataBase db, int shopID, ParamCallBack param, DataSet dataSet, int orderType, EnumUpOrderType upOderType)
        {
            // Table 0 must be the header with at least one row and table 1 the detail; the empty
            // DataSet GetOrderInfo returns on a miss fails here.
            if (dataSet == null || dataSet.Tables == null || dataSet.Tables.Count < 2)
                throw new WMSException(-2, "未找到单据相关信息！");
            var tabBill = dataSet.Tables[0];
            if (tabBill == null || tabBill.Rows.Count <= 0)
                throw new WMSException(-2, "未找到单据明细相关信息！");
            var tabBillDetail = dataSet.Tables[1];//订单明细

            var sqlPart = "";
            int i = 0;
           

            List<ParamCallBackDetail> paramDetail = param.detail;
            List<string> pids = new List<string>();
            // Gathers the PID of each detail row, as text, for the unit lookup below.
            foreach (System.Data.DataRow row in tabBillDetail.Select())
            {
                if (!pids.Contains(row["PID"]))
                {
                    pids.Add(row["PID"].ToString());
                }
            }
            // The PIDs are joined into SQL list text by ToJoinSqlString and sent to the product
            // service for this shop; an empty result stops the write-back before any update runs.
            System.Data.DataTable productUnit = SyncFactory.GetProduct(shopID.ToString()).GetProductUnitByPtypeId(db, pids.ToJoinSqlString());
            if (productUnit == null || productUnit.Rows.Count == 0)
            {
                throw new WMSException(-2, "未找到商品的单位信息");
            }
            string tableName = tabBillDetail.TableName;
            System.Data.DataRow[] rows = null;
            DataRow dataRow = null;
            // Callback lines that match no detail row are skipped without error; only matched
            // lines produce a parameter and an update statement.
            foreach (ParamCallBackDetail detail in paramDetail)
            {
                // A line is matched first by ERP detail ID and, if that finds nothing, by product
                // user code, which the order and generic detail queries expose as PUserCode. Only
                // the first matching row is used.
                rows = tabBillDetail.Select("ID='" + detail.erpdetailId + "'");
                if (rows == null || rows.Count() == 0)
                {
                    rows = tabBillDetail.Select("PUserCode='" + EscapeFilterLiteral(detail.skuNo) + "'");
                }
                if (rows != null && rows.Count() != 0)
                {
                    dataRow = rows[0];
                    // The note is built from the existing Remarks, the write-back marker, in or
                    // out (orderType 1 means in), assQty and assUnit. A non-empty callback remark
                    // is trimmed and inserted only if Remarks doesn't already contain it, so
                    // repeated callbacks don't repeat that remark. The text is passed with a limit
                    // of 255 to OrderImportUtil.SubOrderCommentLength.
                    if (detail.remark.IsNullOrEmpty())
                        db.AddInParam("Comment_" + i, OrderImportUtil.SubOrderCommentLength(string.Format("{0} 第三方回写:{1}{2}{3}", dataRow["Remarks"], (orderType == 1 ? "入库" : "出库"), detail.assQty, detail.assUnit), 255));
                    else
                        db.AddInParam("Comment_" + i, OrderImportUtil.SubOrderCommentLength(string.Format("{0} 第三方回写:{1}{2}{3}{4}", dataRow["Remarks"], dataRow["Remarks"].ToString().Contains(detail.remark.Trim()) ? "" : detail.remark.Trim() + " ", (orderType == 1 ? "入库" : "出库"), detail.assQty, detail.assUnit), 255));
                    // Each update targets the detail table named in dataSet, e.g. Bill_OrderBill
                    // when the data came from GetOrderInfo. It is keyed by PID, ID and
                    // BillNumberId from the matched row, which are written into the text, while
                    // the new remark goes through the Comment_i parameter. All statements
                    // accumulate into one batch.
                    sqlPart += string.Format("update {0} set Remarks=@Comment_{1}  where pid='{2}' and ID={3} and BillNumberId='{4}';", tableName, i, dataRow["PID"], dataRow["ID"], dataRow["BillNumberId"].ToString());
                    // i advances only on a match, so parameter names stay consecutive: two matched
                    // lines give Comment_0 and Comment_1, each referenced by its own update.
                    i++;
                }
            }

            // If no line matched, there is nothing to write and this is treated as an error. A
            // false result from ExecSQL also throws, before the header is touched.
            if (sqlPart.IsNullOrEmpty())
                throw new WMSException(-2, "单据回写明细数据为空");
            if (!db.ExecSQL(sqlPart))
                throw new WMSException(-2, "回写单据明细失败");

            // GetSummaryOrComment computes the header text from the configured mode, strBackRemark
            // followed by the callback remark, and the header's current Comment and Explain. Its
            // "Summary" entry is written to Comment and its "Comment" entry to Explain.
            var dicSummaryComment = GetSummaryOrComment(param.RaldalinConfig.SummaryOrComment, strBackRemark + param.remark,
                tabBill.Rows[0]["Comment"].ToString(), tabBill.Rows[0]["Explain"].ToString());
            db.AddInParam("Comment", dicSummaryComment["Summary"]);
            db.AddInParam("Explain", dicSummaryComment["Comment"]);
            // Updates the header table named in dataSet for the BillNumberId of the first header
            // row.
            db.ExecSQL($"update {tabBill.TableName} set Comment=@Comment,Explain=@Explain where BillNumberId={tabBill.Rows[0]["BillNumberId"]}");

            // Returns the bill number taken from the callback, not one read from the database.
            return param.ERPBillNo;
        }
    }
}
