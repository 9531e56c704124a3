/*
 * Extends PtypeInfo with up to three unit names, their two conversion rates (Unit2 pairs with
 * UnitRate1, Unit3 with UnitRate2) and a change ID.
 */
using RALDALIN.Client.Model;
using System;

namespace RALDALIN.Client.Business.Sync.ERP.Version.QF.Common
{
    public class QFPtypeInfo : PtypeInfo
    {
        public string Unit1 { get; set; }

        public string Unit2 { get; set; }

        public decimal UnitRate1 { get; set; }

        public string Unit3 { get; set; }

        public decimal UnitRate2 { get; set; }

        public string ChangeID { get; set; }
    }
}
