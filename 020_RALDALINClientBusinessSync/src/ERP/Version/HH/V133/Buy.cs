/*
 * Adjusts the V132 Buy sync for V133. detailSql supplies the INSERT statement for detail rows in
 * bakdly. addFcBakdly copies a bill's BakDly rows into FcBakdly, but only when the
 * foreign-currency switch in syscon is on. addFcBakdly returns an empty string both on success and
 * when it skips the copy, and returns a message on failure, so callers should treat any non-empty
 * result as an error.
 */
using RALDALIN.Client.Infrastructure.DataBase;
using RALDALIN.Client.Model;

namespace RALDALIN.Client.Business.Sync.ERP.Version.HH.V133
{
    /// <summary>
    /// Everything not overridden here, including the buyBillType value used in the copy's WHERE
    /// clause, comes from the base classes.
    /// </summary>
    public class Buy : V132.Buy
    {
        public override string detailSql
        {
            get
            {
                // The column list and VALUES list are matched only by position, so a column added,
                // removed or moved on one side must be changed at the same spot on the other.
                // redword takes the literal 'F' instead of a parameter, so no row inserted through
                // this statement can get any other redword value. The last four columns, pgholqty,
                // pgholInqty, InPrice and InTotal, are paired with @pgholqty, @dpgholInqty,
                // @InPrice and @InTotal.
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
	                                                                         pgholInqty,
                                                                              InPrice,
	                                                                         InTotal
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
	                                                                         @dpgholInqty,
                                                                             @InPrice,
	                                                                         @InTotal
                                                                        )";
            }
        }
        /// <summary>
        /// 外币
        /// </summary>
        /// <param name="db"></param>
        /// <param name="cfg"></param>
        /// <param name="erpcfg"></param>
        /// <param name="indexId"></param>
        /// <returns></returns>
        public override string addFcBakdly(IDataBase db, RaldalinConfig cfg, RaldalinConfigErp erpcfg, int indexId)
        {
            // The copy runs only if syscon has a row with this exact name and stats = 1. A missing
            // row, or one with any other stats value, means foreign-currency accounting is treated
            // as off.
            var sql = "select* from syscon where NAME = '启用外币核算' and[stats] = 1";
            if (db.GetDataRow(sql) == null)
            {
                // An empty result means no error, so to the caller a skipped copy looks the same
                // as a successful one.
                return "";
            }
            // Copies the BakDly rows whose Vchcode equals indexId and whose Vchtype equals
            // buyBillType into FcBakdly, column for column; for indexId 57 the WHERE reads
            // Vchcode=57. The bill's lines must already be in BakDly, or the INSERT ... SELECT has
            // nothing to copy. fctypeid and fcrate are taken from the BakDly rows themselves, not
            // from erpcfg.
            sql = string.Format(@"
                    insert into FcBakdly (
                    vchcode,atypeid,ptypeid,qty,price,total,discountprice,discounttotal,vchtype,[date],usedtype,
                    taxprice,taxtotal,tax_total,tax,assprice,assdiscountprice,retailprice,
                    costprice,costtotal,feetotal,inprice,intotal,InvoceTotal,fctypeid,fcrate,dlyorder
                    )
                    select 
                    vchcode,atypeid,ptypeid,qty,price,total,discountprice,discounttotal,vchtype,[date],usedtype,
                    taxprice,taxtotal,tax_total,tax,assprice,assdiscountprice,retailprice,
                    costprice,costtotal,feetotal,inprice,intotal,InvoceTotal,fctypeid,fcrate,dlyorder
                    from BakDly  where Vchcode={0} and Vchtype='{1}'",indexId,buyBillType);
            // ExecSQL's boolean result is the only failure signal checked here. False becomes the
            // message below rather than an exception.
            if (!db.ExecSQL(sql))
            {
                // This text is what the caller receives as the failure reason. The copy is a
                // single statement, so no per-line progress is reported.
                return "插入外币失败";
            }
            return "";
        }
    }
}
