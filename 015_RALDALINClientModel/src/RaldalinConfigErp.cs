/*
 * Carries the ERP record identifiers and info objects used for one sync, with a secondary slot
 * beside several of them. EtypeId2, EtypeInfo2, BTypeId2 and BtypeInfo2 fall back to their primary
 * values on read and store that fallback in their backing field. Once a secondary holds a value,
 * later changes to the primary are not seen through it. KTypeId2 instead falls back to
 * KtypeInfo2.KtypeID on each read without storing it.
 */
using System;

namespace RALDALIN.Client.Model
{
    [Serializable]
    public class RaldalinConfigErp
    {
        public string ETypeId { get; set; }
        public EtypeInfo EtypeInfo { get; set; }
        public string _etypId2;
        public string EtypeId2 { get {

                // If ETypeId is also empty, the field stays empty and the fallback is tried again
                // on the next read. Setting EtypeId2 to null or empty restores the fallback.
                if (string.IsNullOrEmpty(_etypId2))
                {
                    _etypId2 = ETypeId;
                }
                return _etypId2;
            }
            set { _etypId2 = value; } }
        private EtypeInfo _etypeInfo2 = null;

        public EtypeInfo EtypeInfo2
        {
            get
            {
                // Example: with EtypeInfo set to A, the first read returns A and stores it.
                // Setting EtypeInfo to B afterwards still returns A, until EtypeInfo2 is set to
                // null.
                if (_etypeInfo2 == null)
                {
                    _etypeInfo2 = EtypeInfo;
                }
                return _etypeInfo2;
            }
            set
            {
                _etypeInfo2 = value;
            }
        }

        public string BTypeId { get; set; }
        public BtypeInfo BtypeInfo { get; set; }
        /// <summary>
        /// An auto-property used as the backing store for BTypeId2, with the same fallback and
        /// storing rule as EtypeId2.
        /// </summary>
        private string _BTypeId2 { get; set; }
        public string BTypeId2 {
            get {

                if (string.IsNullOrEmpty(_BTypeId2))
                {
                    _BTypeId2 = BTypeId;
                }
                return _BTypeId2;
            }
            set { _BTypeId2 = value; } }
        private BtypeInfo _btypeInfo2 = null;

        public BtypeInfo BtypeInfo2
        {
            get
            {
                if (_btypeInfo2 == null)
                {
                    _btypeInfo2 = BtypeInfo;
                }
                return _btypeInfo2;
            }
            set
            {
                _btypeInfo2 = value;
            }
        }

        public string BTypeId3 { get; set; }

        public int VipCardID { get; set; }


        public string KTypeId { get; set; }

        public KtypeInfo KtypeInfo { get; set; }
        private string _ktypeid2 = null;
        public string KTypeId2 {
            get
            {
                // Whitespace-only ids count as unset here, while EtypeId2 and BTypeId2 check only
                // for null or empty. When KtypeInfo2 is null, the stored value is returned as is,
                // even if it is blank.
                if (string.IsNullOrWhiteSpace(_ktypeid2) && KtypeInfo2 != null)
                {
                    return KtypeInfo2.KtypeID;
                }
                return _ktypeid2;
            }
            set { _ktypeid2 = value; }
        }
        public KtypeInfo KtypeInfo2 { get; set; }


        public string DTypeId { get; set; }
        public DtypeInfo DtypeInfo { get; set; }
        public string STypeId { get; set; }
        public string AtypeId { get; set; }
        public string CargoID { get; set; }
        public string DlyFeePTypeId { get; set; }

        /// <summary>
        /// 结算方式0:现结,1:记账
        /// </summary>
        public int SettlementModes { get; set; }
    }
}
