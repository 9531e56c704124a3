/*
 * Writes the header record of a sales-outbound bill by calling the stored procedure
 * Z_Insertdlyndx. AddDlyNdx reads only the first row of the supplied table. It maps that row's
 * columns, together with the bill number, the voucher type and the callback bill date, onto named
 * input parameters of the database object. It then registers a return parameter, executes the
 * procedure and returns the procedure's return value as an int. Parameters collect on db, so every
 * input must be added before ExecProc runs.
 */
using System;
using System.Linq;
using System.Data;
using System.Data.Common;
using RALDALIN.Client.Business.Sync.ERP.Interface;
using RALDALIN.Client.Infrastructure.DataBase;
using RALDALIN.Client.Infrastructure.Log;
using RALDALIN.Client.Model;
using RALDALIN.Client.Infrastructure.Extension;
using System.Data.SqlTypes;

namespace RALDALIN.Client.Business.Sync.ERP.Version.HH.V130
{
    public partial class WMS : IWMS
    {
        /// <summary>
        /// 插入销售出库主表
        /// </summary>
        /// <param name="db"></param>
        /// <param name="number"></param>
        /// <param name="addDataParam"></param>
        /// <param name="dlyNdx"></param>
        /// <returns></returns>
        public virtual int AddDlyNdx(IDataBase db, string number, AddDataParam addDataParam, DataTable dlyNdx)
        {
            // Only the first row is used. An empty table throws IndexOutOfRangeException here, and
            // any further rows are ignored.
            DataRow dr = dlyNdx.Rows[0];
            // The same object collects parameters as IQuery and runs the procedure as IDataBase. A
            // db that does not implement IQuery fails here with InvalidCastException.
            var dbquery = (IQuery)db;
                dbquery.AddInParam("Date", addDataParam.ParamCallBack.billDate.ToDateTimeStr(DateTime.Now).ToString("yyyy-MM-dd", "", 0));
                dbquery.AddInParam("Number", number);
                dbquery.AddInParam("VchType", addDataParam.ErpVchType);
                // Columns read directly with dr[...] must exist in the table, or the indexer
                // throws ArgumentException. Optional columns are read through GetRowValue with a
                // fallback value instead.
                dbquery.AddInParam("summary", dr["Summary"]);
                dbquery.AddInParam("Comment", dr["Comment"]);
                dbquery.AddInParam("btypeid", dr["btypeid"].ToStringIfNull());
                dbquery.AddInParam("gatherbtypeid", GetRowValue(dr, "gatherbtypeid", ""));
                dbquery.AddInParam("zctypeid", "");
                dbquery.AddInParam("etypeid", dr["etypeid"]);
                dbquery.AddInParam("ktypeid", dr["ktypeid"]);
                dbquery.AddInParam("ktypeid2", dr["ktypeid2"]);
                dbquery.AddInParam("Atypeid", GetRowValue(dr, "Atypeid", ""));
                dbquery.AddInParam("ifcheck", dr["ifcheck"]);
                dbquery.AddInParam("checke", "");
                dbquery.AddInParam("Period", dr["Period"]);
                dbquery.AddInParam("accounte", dr["accounte"]);
                dbquery.AddInParam("inputno", dr["inputno"]);
                dbquery.AddInParam("inputno1", dr["inputno1"]);
                // Several parameter names differ from their source columns. For example, column
                // PostNo feeds szPostNo and falls back to "00000".
                dbquery.AddInParam("szPostNo", GetRowValue(dr, "PostNo", "00000"));
                dbquery.AddInParam("draft", 1);
                dbquery.AddInParam("redword", "F");
                dbquery.AddInParam("nAttach", dr["Attach"]);
                dbquery.AddInParam("nBillType", dr["BillType"]);
                // GatheringDate is optional. Without that column, the gathering date is the same
                // yyyy-MM-dd bill date that is sent as Date.
                if (dlyNdx.Columns.Contains("GatheringDate"))
                {
                    dbquery.AddInParam("szGatheringDate", dr["GatheringDate"]);
                }
                else
                {
                    dbquery.AddInParam("szGatheringDate", addDataParam.ParamCallBack.billDate.ToDateTimeStr(DateTime.Now).ToString("yyyy-MM-dd", "", 0));
                }
                // The DeptID column is sent as szProjectid.
                dbquery.AddInParam("szProjectid", dr["DeptID"]);
                dbquery.AddInParam("PRTypeid", "");
                dbquery.AddInParam("VchtypeState", dr["VchtypeState"]);
                dbquery.AddInParam("VIPCardID",GetRowValue(dr,"VIPCardID",0));
                dbquery.AddInParam("VIPDisCount", GetRowValue(dr, "VIPDisCount", 0));
                dbquery.AddInParam("DefDiscount", dr["DefDiscount"]);
                dbquery.AddInParam("nTotal", dr["Total"]);
                dbquery.AddInParam("nInvoceTag", dr["InvoceTag"]);
                dbquery.AddInParam("nlsRetail", GetRowValue(dr, "lsRetail", 0));
                dbquery.AddInParam("nlsfull", GetRowValue(dr, "lsfull", 0));
                dbquery.AddInParam("nFromOrderCode", GetRowValue(dr, "FromOrderCode", 0));
                dbquery.AddInParam("FeeType",-1);
                dbquery.AddInParam("nFeeTotal", GetRowValue(dr, "FeeTotal", 0));
                dbquery.AddInParam("FeeBtypeid", GetRowValue(dr, "FeeBtypeid",""));
                dbquery.AddInParam("SaveCardID", GetRowValue(dr, "SaveCardID", 0));
                // A fresh GUID is generated on every call, so repeating the call for the same bill
                // sends a different guid.
                dbquery.AddInParam("guid", Guid.NewGuid().ToString());
                dbquery.AddInParam("IsPOS", GetRowValue(dr, "IsPOS", 0));
                dbquery.AddInParam("savemenid",GetRowValue(dr, "savemenid", 0));
                dbquery.AddInParam("mdtypeid",GetRowValue(dr,"mdtypeid", 0));
                dbquery.AddInParam("isAccept", GetRowValue(dr, "isAccept", 0));
                dbquery.AddInParam("DataSource", GetRowValue(dr, "DataSource", ""));
                dbquery.AddInParam("MenID", GetRowValue(dr, "MenID", 0));
                dbquery.AddInParam("noinvoice", GetRowValue(dr, "noinvoice", 0));
                dbquery.AddInParam("fctypeid", dr["fctypeid"]);
                dbquery.AddInParam("fcrate", dr["fcrate"]);
                dbquery.AddInParam("isFcAuto", GetRowValue(dr, "isFcAuto", 0));
                dbquery.AddInParam("wtypeid", GetRowValue(dr, "wtypeid", ""));
                dbquery.AddInParam("wgtypeid", GetRowValue(dr, "wgtypeid", ""));
                dbquery.AddInParam("chkPBomItem", 1);
                dbquery.AddInParam("bomptypeid", GetRowValue(dr, "bomptypeid", ""));

                // The return parameter is registered after all inputs and before ExecProc, so its
                // value can be read once the procedure completes.
                db.AddReturnParam();
                db.ExecProc("Z_Insertdlyndx");
                // The return value is read as a string and converted to an int, with 0 passed as
                // the fallback.
                return db.GetReturnValue<string>().ToInt32IfNull(0);
        }
    }
}
