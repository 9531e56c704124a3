/*
 * Supplies the V127 order-detail insert statement for the HH order sync. It overrides only
 * detailSql of the HH Base Order, so every other step stays inherited. The statement writes one
 * row into table bakdly each time it runs, and the class holds no state, so the property can be
 * read any number of times. Online128 Order derives from this class without changes and uses the
 * same statement, so any column added here affects both editions.
 */
using System;
using RALDALIN.Client.Model;
using RALDALIN.Client.Infrastructure.DataBase;
using RALDALIN.Client.Business.Sync.ERP.Version.HH.Base;

namespace RALDALIN.Client.Business.Sync.ERP.Version.HH.V127
{
    /// <summary>
    /// Only the shape of the detail row is defined here. Whatever code runs detailSql must bind
    /// every parameter the statement names. Adding, removing or renaming a column therefore means
    /// changing that binding as well; otherwise SQL Server rejects the statement because a variable
    /// is not declared. Pairs such as ktypeId and ktypeId2, Qty and SideQty, and TaxTotal and
    /// tax_total are separate parameters. Each must be bound, even with a null value.
    /// </summary>
    public class Order : ERP.Version.HH.Base.Order
    {
        #region 获取添加订单明细的sql
           /// <summary>
        /// 获取添加订单明细的sql
        /// </summary>
        public override string detailSql
        {
            // Each read returns the same constant text and does not touch the database, so reading
            // the property has no side effects. None of the parameter values are set here; the
            // caller must supply them when it executes the statement.
            get
            {
                // Columns and values pair by position: 42 columns against 41 parameters plus one
                // literal. For example, the 34th column, vchtype, takes @vchtype, and the 35th,
                // redword, always takes 'F', so no caller can set it. Several parameter names
                // differ from their column names, such as AssQty from @dAssQty, costmode from
                // @nCostMode, Pstutas from @nPstatus and pgholInqty from @dpgholInqty. The binding
                // must therefore use the parameter names. Adding a column to one list without a
                // value at the same position in the other shifts every later pair.
                return @"INSERT INTO  [bakdly] 
	                                                                ([vchcode],
	                                                                         [atypeId],
	                                                                         [btypeId],
	                                                                         [etypeId],
	                                                                         [ktypeId],
	                                                                         [ktypeId2],
	                                                                         [PtypeId],
	                                                                         [Qty],
	                                                                         SideQty,
	                                                                         [discount],
	                                                                         [discountprice],
	                                                                         [costtotal],
	                                                                         [costPrice],
	                                                                         [blockno],
	                                                                         [goodsno],
	                                                                         [price],
	                                                                         [total],
	                                                                         [Prodate],
	                                                                         [TaxPrice],
	                                                                         [TaxTotal],
	                                                                         [comment],
	                                                                         [date],
	                                                                         [usedtype],
	                                                                         [period],
	                                                                         [tax_total],
	                                                                         [tax],
	                                                                         [discounttotal],
	                                                                         AssQty,
	                                                                         AssPrice,
	                                                                         AssDiscountPrice,
	                                                                         AssTaxPrice,
	                                                                         UnitRate,
	                                                                         [costmode],
	                                                                         [vchtype],
	                                                                         [redword],
	                                                                         [unit],
	                                                                         [Pstutas],
	                                                                         [YearPeriod],
                                                                             pgholqty,
	                                                                         pgholInqty,RetailPrice,UBarCode
                                                                        ) 
 
                                                                        VALUES 
	                                                                        ( @vchcode,
	                                                                         @atypeId,
	                                                                         @btypeId,
	                                                                         @etypeId,
	                                                                         @ktypeId,
	                                                                         @ktypeId2,
	                                                                         @PtypeId,
	                                                                         @Qty,
	                                                                         @SideQty,
	                                                                         @discount,
	                                                                         @discountprice,
	                                                                         @costtotal,
	                                                                         @costprice,
	                                                                         @Blockno,
	                                                                         @goodsno,
	                                                                         @price,
	                                                                         @total,
	                                                                         @ProDate,
	                                                                         @TaxPrice,
	                                                                         @TaxTotal,
	                                                                         @Comment,
	                                                                         @date,
	                                                                         @usedtype,
	                                                                         @period,
	                                                                         @tax_total,
	                                                                         @tax,
	                                                                         @discounttotal,
	                                                                         @dAssQty,
	                                                                         @dAssPrice,
	                                                                         @dAssDiscountPrice,
	                                                                         @dAssTaxPrice,
	                                                                         @dUnitRate,
	                                                                         @nCostMode,
	                                                                         @vchtype,
	                                                                         'F',
	                                                                         @unit,
	                                                                         @nPstatus,
	                                                                         @nYearPeriod,
                                                                             @pgholqty,	
	                                                                         @dpgholInqty,@RetailPrice,@UBarCode
                                                                        )";
            }
        }
        #endregion
    }
}
