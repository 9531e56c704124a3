/*
 * Writes one advance-receipt detail row for a payment and returns a message, which is empty on
 * success. addYSPayDetail builds a one-row DataTable and passes it as a TBType_Pre table parameter
 * to GP_InsertPreBillDT. It then reads the procedure's return value; the other members come from
 * V1994.ABill.
 */
using System;
using System.Data;
using RALDALIN.Client.Business.Sync.MyDBHelper;
using RALDALIN.Client.Infrastructure.DataBase;
using RALDALIN.Client.Infrastructure.Extension;
using RALDALIN.Client.Model;
using RALDALIN.Client.Model.APIResult;

namespace RALDALIN.Client.Business.Sync.ERP.Version.V1.V1995
{
    /// <summary>
    /// 收付款单
    /// </summary>
    public class ABill : V1994.ABill
    {
        public override string addYSPayDetail(IDataBase db, RaldalinConfig cfg, RaldalinConfigErp erpcfg, int indexId, PayListItemResult details,DateTime BillDate)
        {
            #region 预收款 收款明细

            // This check runs first for every payment, even when a card payment will use
            // VipCardAType instead.
            if (string.IsNullOrEmpty(erpcfg.AtypeId))
            {
                return "未配置收款科目信息";
            }
            // The columns are passed to the table type by position, so reordering them shifts
            // values into other fields of TBType_Pre.
            DataTable table = new DataTable();
            table.Columns.Add("BillNumberId", typeof(string));
            table.Columns.Add("BillType", typeof(string));
            table.Columns.Add("AtypeId", typeof(string));
            table.Columns.Add("Total", typeof(string));
            table.Columns.Add("Comment", typeof(string));
            table.Columns.Add("STypeID", typeof(string));
            table.Columns.Add("vipcardid", typeof(string));
            table.Columns.Add("ntotal", typeof(string));
            table.Columns.Add("RelevanceBillId", typeof(string));
            table.Columns.Add("ShowOrder", typeof(string));
            table.Columns.Add("BrandarTypeId", typeof(string));
            table.Columns.Add("ContractId", typeof(string));
            // A non-blank cardId marks a member payment. It selects VipCardAType as the account
            // and stores the card id, while other payments use erpcfg.AtypeId and vipcardid "-1".
            bool isMember = !string.IsNullOrWhiteSpace(details.cardId);
            DataRow row = table.NewRow();
            row["BillNumberId"] = indexId;
            row["BillType"] = YSBillType;
            row["AtypeId"] = isMember ? VipCardAType : erpcfg.AtypeId;
            row["Total"] = details.money;
            if (details.bizNo == null || details.bizNo.Count <= 0)
            {
                row["Comment"] = "";
            }
            else
            {
                // Business numbers are joined with '、' behind a label, so A1 and B2 give
                // 业务单号：A1、B2, then passed to SubOrderCommentLength with a limit of 255.
                string compliedBizNoStr = "业务单号：" + details.bizNo.ToJoinString('、');
                row["Comment"] = OrderImportUtil.SubOrderCommentLength(compliedBizNoStr, 255);
            }
            row["STypeID"] = erpcfg.STypeId;
            row["vipcardid"] = isMember ? details.cardId : "-1";
            row["ntotal"] = details.money;
            row["RelevanceBillId"] = 0;
            row["ShowOrder"] = 1;
            // DataRow lookup falls back to a case-insensitive match, so this fills the
            // BrandarTypeId column.
            row["brandartypeid"] = "";
            row["ContractId"]="";
            table.Rows.Add(row);
            db.AddInParam("details", SqlDbType.Structured, "TBType_Pre", table);
            db.AddReturnParam();
            db.ExecProc("GP_InsertPreBillDT");
            // Any non-zero return value from the procedure is reported as a failed insert.
            int intDl = db.GetReturnValue<int>();
            if (intDl != 0)
            {
                return "插入明细失败";
            }
            #endregion

            return "";
        }
    }
}
