/*
 * Resolves units for one order detail line from a product unit table whose first row gives the
 * base unit id and one secondary unit with its rate. The constructor works out the line's quantity
 * in the secondary unit when that unit is usable. GetPtypeUnit returns the base unit by default.
 * It switches to the secondary unit only when the order's maxUnit name and rate both match the
 * table row, and records the match in isMatchedUnit.
 */
using System;
using RALDALIN.Client.Model;
using RALDALIN.Client.Infrastructure.Extension;
using RALDALIN.Client.Model.APIResult;
using RALDALIN.Client.Infrastructure.DataBase;
using System.Data;
using System.Xml.Serialization;
using RALDALIN.Client.Model.MethodResult;

namespace RALDALIN.Client.Business.Sync.ERP.Version
{
    public class KingdeeK3OrderHelper
    {
        public KingdeeK3OrderHelper(OrderDetailResult item, DataTable dtMunit, RaldalinConfig cfg)
        {
            // Only the first row is read, so dtMunit must contain at least one row.
            DataRow drowMunit = dtMunit.Rows[0];

            string _baseUnitId = drowMunit["UnitID"].ToString();
            this.baseUnitId = _baseUnitId;
            this.nUnitID = drowMunit["SecUnitID"].ToInt32IfNull(0);
            this.nUnitRate = drowMunit["Rate"].ToDecimalIfNull(0);
            this.qty = item.qty.ToDecimalIfNull(0);

            // For example, qty 24 with Rate 12 gives nQty 2. A missing secondary unit or a zero
            // rate zeroes all three secondary fields instead of dividing.
            if (this.nUnitID > 0 && this.nUnitRate != 0)
            {
                this.nQty = this.qty / this.nUnitRate;
            }
            else
            {
                this.nUnitID = 0;
                this.nUnitRate = 0M;
                this.nQty = 0M;
            }
        }

        public PtypeUnitAdpterResult GetPtypeUnit(RaldalinConfig cfg, DataTable dtMUnit, string baseUnitId, OrderDetailResult orderDetail)
        {
            // cfg is not used and the call goes straight to the table-based overload.
            return GetPtypeUnit(dtMUnit, baseUnitId, orderDetail);
        }

        public PtypeUnitAdpterResult GetPtypeUnit(DataTable dtMUnit, string baseUnitId, OrderDetailResult orderDetail)
        {
            this.isMatchedUnit = false;
            string pMaxUnit = orderDetail.maxUnit;
            // A null table gives a null row and the base-unit result with an empty unit name. An
            // empty but non-null table would still fail on Rows[0].
            DataRow dr = dtMUnit?.Rows?[0];
            PtypeUnitAdpterResult ptypeUnit = new PtypeUnitAdpterResult()
            {
                unit = dr?["Unit"].ToString() ?? "",
                unitId = baseUnitId,
                Rate = 1,
                qty = orderDetail.qty.ToDecimalIfNull(0),
                baseUnitId = baseUnitId
            };
           
            if (dr==null)
            {
                return ptypeUnit;
            }

            // The name and the rate must both match. A secondary unit with the same name but a
            // different rate keeps the base unit.
            if (dr["SecUnit"].ToString() == pMaxUnit && dr["Rate"].ToDecimalIfNull(0) == orderDetail.maxUnitRate.ToDecimalIfNull(0))
            {
                ptypeUnit.unit = dr["SecUnit"].ToString();
                ptypeUnit.unitId = dr["SecUnitID"].ToString();
                ptypeUnit.Rate = dr["Rate"].ToString().ToDecimalIfNull(0);
                this.isMatchedUnit = true;
                // Only the unit, id and rate change. qty stays the order quantity as given, for
                // example 24 with Rate 12.
                return ptypeUnit;
            }

            return ptypeUnit;
        }


        public string baseUnitId { get; set; }
        public decimal qty { get; set; }
        public decimal unitRate { get; set; }

        public string MUnitID { get; set; }
        public decimal MQty { get; set; }

        public decimal tax { get; set; }

        public decimal Price { get; set; }
        public decimal MPrice { get; set; }
        public decimal Money { get; set; }
        public decimal MMoney { get; set; }
        public decimal disMoney { get; set; }
        public decimal MdisMoney { get; set; }
        public decimal disCount { get; set; }
        public decimal disAmount { get; set; }
        public decimal disPrice { get; set; }
        public decimal MdisPrice { get; set; }

        public decimal TaxMoney { get; set; }
        public decimal TaxedPrice { get; set; }
        public decimal MTaxedPrice { get; set; }
        public decimal TaxedMoney { get; set; }

        public int nUnitID { get; set; }
        public decimal nQty { get; set; }
        public decimal nUnitRate { get; set; }

        public string remark { get; set; }
        public bool isMatchedUnit { get; set; }
    }
}
