/*
 * Gives the JRSPRJ product extractor its queries over jp_item. There is one product row per item,
 * and up to two SKU rows per item: one for the main unit and one for the auxiliary unit.
 */
using System;
using System.Linq;
using RALDALIN.Client.Infrastructure;
using RALDALIN.Client.Model;
using RALDALIN.Client.Business.Sync.MyDBHelper;

namespace RALDALIN.Client.Business.Sync.ERP.Version.MiddleETL.JRSPRJ
{
    public class ExtractProduct : global::RALDALIN.Client.Business.Sync.ERP.Version.MiddleETL.Base.ExtractProduct
    {
        protected override string _dbFullName => "raldalin_sys_data..";

        /// <summary>
        /// cInvCode fills Prec, PtypeID and PUserCode, and every product is a leaf.
        /// </summary>
        protected override string _getProductSql =>
            @"
                                          SELECT a.cInvCode Prec,a.cInvCode PtypeID,a.cInvName PFullName,0 Soncount ,
                                            0 IsGroup,a.cInvCode PUserCode
                                            FROM jp_item a with (nolock)";

        /// <summary>
        /// The first branch takes cUnit at rate 1, and the second takes cAssUnit at rate cUnitRate.
        /// An empty unit name drops that branch. UNION removes exact duplicate rows, so an item
        /// whose two units share a name at rate 1 gives only one row.
        /// </summary>
        protected override string _getProductSkuSql => @"
                        select 
                        a.cInvCode skuId,
                        a.cInvCode skuCode,
                        a.cInvName skuName,
                        a.cUnit skuUnitName,
                        1 skuUnitRate
                        from 
                        jp_item a with (nolock)
                        where a.cUnit<>''
						UNION
						select 
                        a.cInvCode skuId,
                        a.cInvCode skuCode,
                        a.cInvName skuName,
                        a.cAssUnit skuUnitName,
                        A.cUnitRate skuUnitRate
                        from 
                        jp_item a with (nolock)
                        where a.cAssUnit<>''
            ";
    }
}
