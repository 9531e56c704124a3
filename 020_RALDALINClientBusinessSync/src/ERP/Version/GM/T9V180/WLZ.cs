/*
 * Reads a business partner's account statement for a date range by running the
 * p_XIWA_ReaccountQuery procedure, then maps the rows to two result shapes. GetList keeps only
 * positive bills. GetSaleAccountList also takes the balance from the 合计 summary row and labels
 * each bill through GetBillTypeName. Both methods escape their text arguments with SqlText before
 * splicing them into the exec string. Both walk the table from the last row to the first, so the
 * output order is the reverse of the procedure's row order.
 */
using RALDALIN.Client.Infrastructure;
using System;
using System.Collections.Generic;
using System.Data;
using RALDALIN.Client.Infrastructure.DataBase;
using RALDALIN.Client.Model;
using RALDALIN.Client.Infrastructure.Extension;
using RALDALIN.Client.Model.QueryParam;

namespace RALDALIN.Client.Business.Sync.ERP.Version.GM.T9V180
{
    public class WLZ : Base.WLZ
    {

        #region 往来帐查询
        /// <summary>
        /// Paging in the result is only echoed back: the exec always asks for PageIndex 0 with
        /// PageSize 100, and pageCount and total come back as 0.
        /// </summary>
        public override PageListModleEntity GetList(IDataBase db, WLZQueryParam model)
        {
            //收入
            //查询收入的sql语句 
            string sqlSR = "exec p_XIWA_ReaccountQuery @IsPaging=1,@PageSize=100,@PageIndex=0,@PageTotal=100,@szBTypeID=N'" + SqlText(model.btypeId) + "',@szBeginDate=N'" + SqlText(model.startTime) + "',@szEndDate=N'" + SqlText(model.endTime) + "',@OperatorID=N'00001',@szshowbill=0";
            DataTable dtSR = db.GetDataTable(sqlSR);

            List<QCTWLZModel> wlzList = new List<QCTWLZModel>();
            // The loop runs backward, so rows A, B, C come out as C, B, A.
            for (int iSR = dtSR.Rows.Count - 1; iSR >= 0; iSR--)
            {
                DataRow drSR = dtSR.Rows[iSR];
                var m = new QCTWLZModel();
                m.BillNo = drSR["number"].ToString();
                m.BillMoney = drSR["total"].ToString().ToDecimalIfNull(0);

                // Drops the 合计 summary row and every row whose total is 0 or below. For example,
                // totals of -30.5 and 0 are skipped, while 120 is kept.
                if (m.BillMoney <= 0 || drSR["vchname"].ToString()=="合计" )
                {
                    continue;
                }
                else
                {
                    // An empty OrderDate gives an empty BillDate. Otherwise the text is parsed,
                    // with the current time as the fallback, and written as yyyy-MM-dd.
                    m.BillDate = string.IsNullOrEmpty(drSR["OrderDate"].ToString()) ? "" : drSR["OrderDate"].ToString().ToDateTimeIfNull(DateTime.Now).ToString("yyyy-MM-dd");
                    m.YYJE = 0;
                    m.WLYE = drSR["NoTotal"].ToString().ToDecimalIfNull(0);
                    wlzList.Add(m);
                }
            }
            
            return new PageListModleEntity()
            {
                list = wlzList,
                pageCount = 0,
                pageSize = model.pageSize,
                pageIndex = model.pageIndex,
                total = 0
            };
        }
        #endregion

        #region 往来账查询分页
        /// <summary>
        /// Unlike GetList, this keeps negative totals; it drops only zero totals and rows whose
        /// vchname is empty.
        /// </summary>
        public override Model.LANMENEX.BTypeWLZByUserApiPageResult<QCTWLZSaleAccountModel> GetSaleAccountList(IDataBase db, WLZQueryParam model)
        {
            //收入
            //查询收入的sql语句 
            string sqlSR = "exec p_XIWA_ReaccountQuery @IsPaging=1,@PageSize=100,@PageIndex=0,@PageTotal=100,@szBTypeID=N'" + SqlText(model.btypeId) + "',@szBeginDate=N'" + SqlText(model.startTime) + "',@szEndDate=N'" + SqlText(model.endTime) + "',@OperatorID=N'00001',@szshowbill=0";
            DataTable dtSR = db.GetDataTable(sqlSR);
            var list = new Model.LANMENEX.BTypeWLZByUserApiPageResult<QCTWLZSaleAccountModel>();
            List<QCTWLZSaleAccountModel> wlzList = new List<QCTWLZSaleAccountModel>();
            for (int iSR = dtSR.Rows.Count - 1; iSR >= 0; iSR--)
            {
                DataRow drSR = dtSR.Rows[iSR];
                var m = new QCTWLZSaleAccountModel();
                m.BillCode = drSR["number"].ToString();
                m.TotalMoney = drSR["total"].ToString().ToDecimalIfNull(0);
                if (drSR["vchname"].ToString()=="合计")
                {
                    // The 合计 row supplies the balance for the whole result, not a bill. Because
                    // the loop runs backward, if several such rows exist, the one nearest the top
                    // of the table is the one kept.
                    list.currentMoney = drSR["NoTotal"].ToDecimalIfNull(0).ToKeepDecimalPlaces(2);
                }
                else
                {
                    if (m.TotalMoney == 0 || drSR["vchname"].ToString() == "")
                    {
                        continue;
                    }
                    else
                    {
                        m.BillDate = string.IsNullOrEmpty(drSR["OrderDate"].ToString()) ? "" : drSR["OrderDate"].ToString().ToDateTimeIfNull(DateTime.Now).ToString("yyyy-MM-dd");
                        // A vchtype code with no entry, such as "34", gets the label stored under
                        // "0".
                        m.billType = GetBillTypeName(drSR["vchtype"].ToString());
                        m.NoCompleteTotal = drSR["NoTotal"].ToString().ToDecimalIfNull(0);
                        wlzList.Add(m);
                    }
                }
                
            }
            list.list = wlzList;
            list.pageCount = 0;
            list.pageSize = model.pageSize;
            list.pageIndex = model.pageIndex;
            list.total = 0;
            return list;
        }

        /// <summary>
        /// Converts the value to text and doubles each single quote, so a'b becomes a''b and stays
        /// inside the N'...' literal it is spliced into.
        /// </summary>
        private static string SqlText(object value)
        {
            return Convert.ToString(value).Replace("'", "''");
        }

        /// <summary>
        /// 业务类型
        /// </summary>
        private static Dictionary<string, string> _BillTypeName;

        public string GetBillTypeName(string key)
        {
            if (BillTypeName.ContainsKey(key))
            {
                return BillTypeName[key];
            }
            else
            {
                return BillTypeName["0"];
            }
        }

        /// <summary>
        /// Built on first read, then shared by all instances through the static field. The keys are
        /// vchtype codes.
        /// </summary>
        public Dictionary<string, string> BillTypeName
        {
            get
            {
                if (_BillTypeName != null)
                {
                    return _BillTypeName;
                }
                else
                {
                    _BillTypeName = new Dictionary<string, string>();
                    _BillTypeName.Add("11", "采购");
                    _BillTypeName.Add("45", "退货");
                    _BillTypeName.Add("0", "其它");
                    return _BillTypeName;
                }
            }
        }
        #endregion
    }
}
