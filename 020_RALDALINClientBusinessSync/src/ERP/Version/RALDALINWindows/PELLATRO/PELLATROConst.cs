/*
 * Holds brand, company and book identifiers as pre-quoted, comma-separated strings for use inside
 * a SQL IN clause.
 */
using System;

namespace RALDALIN.Client.Business.Sync.ERP.Version.RALDALINWindows.PELLATRO
{
    public class PELLATROConst
    {
        public const string BrandId = "'125921474-','126608254-','49-','18916574-','18920054-'";
        public const string CORP = "'5-'";
        public const string CORP_UKID = "'5-02-'";
    }
}
