/*
 * Supplies the V97 purchase-bill detail insert statement and takes every other part of its
 * behaviour from the A8 base Buy class by inheritance.
 */
using oab=RALDALIN.Client.Business.Sync.ERP.Version.A8.Base;
using RALDALIN.Client.Infrastructure;
using RALDALIN.Client.Infrastructure.DataBase;
using RALDALIN.Client.Model;
using RALDALIN.SDK;
using System;

namespace RALDALIN.Client.Business.Sync.ERP.Version.A8.V97 {
    public class Buy :oab.Buy
    {
        public override string detailSql
        {
            get
            {
                // A single INSERT ... VALUES adds exactly one BuyBill detail row per execution.
                // Callers must bind one row's values for every parameter each time. Columns
                // prefixed N and M sit beside their unprefixed price, total, tax, quantity and
                // unit counterparts. The CurM prices form a separate group again, so each group
                // has to be filled consistently with the others.
                return @"INSERT  INTO BuyBill ( BillNumberId,PtypeId,Qty,SalePrice,discount,DiscountPrice,jobnumber,
                                               total,OutFactoryDate,TaxPrice,TaxTotal,comment,TeamNo1,TeamNo,orderid,
                                               IsUnit2,Serial,InputCostPrice,GoodsOrder,BackQty,GoodsNumber,ProduceDate,ValidDate,
                                               GoodsBTypeID,CompleteQTY,GoodsCostPrice,GoodsCostTotal,HandZeroCost,SaleTotal,Tax,KTypeID,Stypeid,
                                               FromBillNumberID,FromBillID,ShareFee,TaxMoney,NSalePrice,NSaleTotal,NDiscountPrice,NTotal,NTaxPrice,NTaxTotal,
                                               NTaxMoney,UnitID,NUnitID,NQty,UnitRate,
                                               MUnitID,MQty,MUnitRate,MSalePrice,MDiscountPrice,MTaxPrice,CurMSalePrice,CurMDiscountPrice,CurMTaxPrice,CargoID,ItemID,
                                               IsCombined,entryCode,InvoiceQty,InvoiceMoney,NInvoiceMoney,IsGift,ShowOrder,LendBillNumberID,LendBillID,CompleteTotal,
                                               NCompleteTotal,AskBillNumberID,AskBillID
                                               )
                                      VALUES (@BillNumberId,@PtypeId,@Qty,@SalePrice,@discount,@DiscountPrice,@jobnumber,
                                               @total,@OutFactoryDate,@TaxPrice,@TaxTotal,@comment,@TeamNo1,@TeamNo,@orderid,
                                               @IsUnit2,@Serial,@InputCostPrice,@GoodsOrder,@BackQty,@GoodsNumber,@ProduceDate,@ValidDate,
                                               @GoodsBTypeID,@CompleteQTY,@GoodsCostPrice,@GoodsCostTotal,@HandZeroCost,@SaleTotal,@Tax,@KTypeID,@Stypeid,
                                               @FromBillNumberID,@FromBillID,@ShareFee,@TaxMoney,@NSalePrice,@NSaleTotal,@NDiscountPrice,@NTotal,@NTaxPrice,@NTaxTotal,
                                               @NTaxMoney,@UnitID,@NUnitID,@NQty,@UnitRate,
                                               @MUnitID,@MQty,@MUnitRate,@MSalePrice,@MDiscountPrice,@MTaxPrice,@CurMSalePrice,@CurMDiscountPrice,@CurMTaxPrice,@CargoID,@ItemID,
                                               @IsCombined,@entryCode,@InvoiceQty,@InvoiceMoney,@NInvoiceMoney,@IsGift,@ShowOrder,@LendBillNumberID,@LendBillID,@CompleteTotal,
                                               @NCompleteTotal,@AskBillNumberID,@AskBillID
                                               )";
            }
        }
    }
}
