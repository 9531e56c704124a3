/*
 * Holds one row of per-item movement figures as plain settable properties, with no logic, checks
 * or links between fields. Every figure is a decimal, so a new instance reads 0 for each one and
 * an unset figure can't be told apart from a real zero. The only non-decimal members are the
 * string ptypeid, which starts as null, and the int isstop. Most names come in Q and T pairs, such
 * as QBUY and TBUY, and in _IN and _OUT pairs.
 */
using RALDALIN.Client.Model;
using System;

namespace RALDALIN.Client.Business.Sync.ERP.Version.HH.Base
{
    /// <summary>
    /// 获取物料汇总表流水数量返回实体
    /// </summary>
   public class PHHGetPtypeFlowModel
    {
        /// <summary>
        /// Identifies the item the row belongs to; nothing here checks that it is set or unique.
        /// </summary>
        public string ptypeid { get; set; } 
        /// <summary>
        /// The Q-prefixed block runs from here to QCURRENTPERIOD, and each name has a T-prefixed
        /// counterpart further down.
        /// </summary>
        public decimal QBUY{get;set;}
        public decimal QSALEBACK { get; set; }
        public decimal QPRODUCE_IN { get; set; }
        public decimal QGET { get; set; }
        public decimal QALLOT_IN { get; set; }
        public decimal QPRICE_ALLOT_IN { get; set; }
        public decimal QSALESWITCH_IN { get; set; }
        public decimal QBUYSWITCH_IN { get; set; }
        public decimal QCOMMISSIONBACK { get; set; }
        public decimal QRECOMMISSION { get; set; }
        public decimal QGIVEME { get; set; }
        public decimal QCHANGE_IN { get; set; }
        public decimal QBORROW { get; set; }
        public decimal QLEND_BACK { get; set; }
        public decimal QSALE { get; set; }
        public decimal QBUYBACK { get; set; }
        public decimal QPRODUCE_OUT { get; set; }
        public decimal QLOSE { get; set; }
        public decimal QALLOT_OUT { get; set; }
        public decimal QPRICE_ALLOT_OUT { get; set; }
        public decimal QBUYSWITCH_OUT { get; set; }
        public decimal QSALESWITCH_OUT { get; set; }
        public decimal QCOMMISSION { get; set; }
        public decimal QRECOMMISSIONBACK { get; set; }
        public decimal QGIVE { get; set; }
        public decimal QCHANGE_OUT { get; set; }
        /// <summary>
        /// The T counterparts of QBORROW_BACK and QLEND come after the OHT block, not right after
        /// TCHANGE_OUT, so find a field's partner by its name, not by its position.
        /// </summary>
        public decimal QBORROW_BACK { get; set; }
        public decimal QLEND { get; set; }
        /// <summary>
        /// Its partner TCURRENTPERIOD is the last decimal in the class, so the two period figures
        /// sit at opposite ends of the pairs.
        /// </summary>
        public decimal QCURRENTPERIOD { get; set; }
        /// <summary>
        /// The T-prefixed block starts here and is split in two by the OHT fields.
        /// </summary>
        public decimal TBUY { get; set; }
        public decimal TSALEBACK { get; set; }
        public decimal TPRODUCE_IN { get; set; }
        public decimal TGET { get; set; }
        public decimal TALLOT_IN { get; set; }
        public decimal TPRICE_ALLOT_IN { get; set; }
        public decimal TSALESWITCH_IN { get; set; }
        public decimal TBUYSWITCH_IN { get; set; }
        public decimal TCOMMISSIONBACK { get; set; }
        public decimal TRECOMMISSION { get; set; }
        public decimal TGIVEME { get; set; }
        public decimal TCHANGE_IN { get; set; }
        public decimal TBORROW { get; set; }
        public decimal TLEND_BACK { get; set; }
        public decimal TSALE { get; set; }
        public decimal TBUYBACK { get; set; }
        public decimal TPRODUCE_OUT { get; set; }
        public decimal TLOSE { get; set; }
        public decimal TALLOT_OUT { get; set; }
        public decimal TPRICE_ALLOT_OUT { get; set; }
        public decimal TBUYSWITCH_OUT { get; set; }
        public decimal TSALESWITCH_OUT { get; set; }
        public decimal TCOMMISSION { get; set; }
        public decimal TRECOMMISSIONBACK { get; set; }
        public decimal TGIVE { get; set; }
        public decimal TCHANGE_OUT { get; set; }
        /// <summary>
        /// Both the Q and the T fields of the OHT group are listed here, and their order within the
        /// group differs between the two prefixes.
        /// </summary>
        public decimal QOHTDRING_OUT { get; set; }
        public decimal QOHTFINING_BACK { get; set; }
        public decimal QOHTBACK_IN { get; set; }
        public decimal QOHTFINING_IN { get; set; }
        public decimal TOHTDRING_OUT { get; set; }
        public decimal TOHTBACK_IN { get; set; }
        public decimal TOHTFINING_IN { get; set; }
        public decimal TOHTFINING_BACK { get; set; }
        public decimal TBORROW_BACK { get; set; }
        public decimal TLEND { get; set; }
        /// <summary>
        /// The RATION and JMD groups use QTY and TOTAL in the middle of the name rather than Q and
        /// T prefixes, each with IN, OUT, BACK_IN and BACK_OUT forms.
        /// </summary>
        public decimal RATION_QTY_OUT { get; set; }
        public decimal RATION_QTY_IN { get; set; }
        public decimal RATION_QTY_BACK_OUT { get; set; }
        public decimal RATION_QTY_BACK_IN { get; set; }
        public decimal RATION_TOTAL_OUT { get; set; }
        public decimal RATION_TOTAL_IN { get; set; }
        public decimal RATION_TOTAL_BACK_OUT { get; set; }
        public decimal RATION_TOTAL_BACK_IN { get; set; }
        public decimal JMD_QTY_OUT { get; set; }
        public decimal JMD_QTY_BACK_OUT { get; set; }
        public decimal JMD_QTY_IN { get; set; }
        public decimal JMD_QTY_BACK_IN { get; set; }
        public decimal JMD_TOTAL_OUT { get; set; }
        public decimal JMD_TOTAL_BACK_OUT { get; set; }
        public decimal JMD_TOTAL_IN { get; set; }
        public decimal JMD_TOTAL_BACK_IN { get; set; }
        /// <summary>
        /// The Branch group has only IN and OUT forms, with no BACK forms.
        /// </summary>
        public decimal Branch_QTY_OUT { get; set; }
        public decimal Branch_TOTAL_OUT { get; set; }
        public decimal Branch_QTY_IN { get; set; }
        public decimal Branch_TOTAL_IN { get; set; }
        /// <summary>
        /// The Produce group does not pair cleanly. Produce is OUT only, ProduceBack and ProduceFIN
        /// are IN only, and ProduceCost has a TOTAL figure with no QTY partner.
        /// </summary>
        public decimal Produce_QTY_OUT { get; set; }
        public decimal ProduceBack_QTY_IN { get; set; }
        public decimal ProduceFIN_QTY_IN { get; set; }
        public decimal Produce_TOTAL_OUT { get; set; }
        public decimal ProduceBack_TOTAL_IN { get; set; }
        public decimal ProduceFIN_TOTAL_IN { get; set; }
        public decimal ProduceCost_TOTAL_IN { get; set; }
        public decimal TCURRENTPERIOD { get; set; }
        
             /// <summary>
             /// It is an int, not a bool, and nothing here limits it to particular values.
             /// </summary>
             public int isstop { get; set; }
    }
}
