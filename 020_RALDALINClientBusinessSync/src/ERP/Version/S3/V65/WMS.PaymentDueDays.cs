/*
 * Works out how many days a business unit has before a receivable or payable falls due, always as
 * a number from 1 to 9999. One row joining Bas_BType with Bas_BType_Assist is read. The receivable
 * columns are used unless the unit's parid starts with '00002', in which case the payable columns
 * are used. The result is either the days to a fixed day of a later month or the stored limit
 * time.
 */
using System;
using System.Data;
using System.Linq;
using RALDALIN.Client.Infrastructure;
using RALDALIN.Client.Infrastructure.DataBase;
using RALDALIN.Client.Infrastructure.Extension;
using RALDALIN.Client.Business.Sync.CustomEx;
using RALDALIN.Client.Business.Sync.RALDALIN;
using RALDALIN.Client.Model;
using RALDALIN.Client.Model.Enum;
using RALDALIN.Client.Model.APIParam;
using RALDALIN.Client.Model.APIResult;
using RALDALIN.Client.Business.Sync.ERP.Interface;
using RALDALIN.Client.Business.Sync.Utils;

using RALDALIN.SDK.FxS3;
using RALDALIN.SDK.FxS3.ModelParam;

namespace RALDALIN.Client.Business.Sync.ERP.Version.S3.V65
{
    public partial class WMS : global::RALDALIN.Client.Business.Sync.ERP.Interface.IWMS
    {
        public virtual int GetAlertday(IDataBase db, string bId, string date)
        {
            // 9999 is both the fallback result and the upper bound, and num starts equal to it.
            int alertD = 9999;
            int num = alertD;
            try
            {
                db.AddInParam("BID", bId);
                string sql = @"select  case LEFT(b.parid,5) when '00002' then 1 else 0 end as isSupplier,
                                     ba.chkskmonthday,ba.armonth,ba.skmonthday,ba.ARLimitTime,
                                     ba.chkfkmonthday,ba.apmonth,ba.fkmonthday,ba.PaymentLTime
                                from Bas_BType b inner join Bas_BType_Assist ba on b.BID=ba.BID where b.BID=@BID";
                DataTable dt = db.GetDataTable(sql);
                // No unit, or no assist row because the join is inner, gives the fallback.
                if (dt == null || dt.Rows == null || dt.Rows.Count == 0)
                {
                    return alertD;
                }
                DataRow drowBType = dt.Rows[0];
                int LimitTime = 0;
                bool chkByMonth = false;
                int month = 0;
                int monthday = 0;

                //应收
                if (drowBType["isSupplier"].ToInt32IfNull() == 0)
                {
                   
                    // ToDecimalIfNull(0) maps null to 0, and Convert.ToInt32 rounds half to even,
                    // so 2.5 becomes 2.
                    LimitTime = Convert.ToInt32(drowBType["ARLimitTime"].ToDecimalIfNull(0));
                    chkByMonth = drowBType["chkskmonthday"].ToBoolean();
                    month = drowBType["armonth"].ToInt32IfNull();
                    monthday = drowBType["skmonthday"].ToInt32IfNull();
                    
                }
                else
                {
                    LimitTime = Convert.ToInt32(drowBType["PaymentLTime"].ToDecimalIfNull(0));
                    chkByMonth = drowBType["chkfkmonthday"].ToBoolean();
                    month = drowBType["apmonth"].ToInt32IfNull();
                    monthday = drowBType["fkmonthday"].ToInt32IfNull();
                }
                //是否按月 收款
                if (chkByMonth)
                {
                    // The date is cut to midnight, moved on by month months and then set to day
                    // monthday. For example, the 20th of a 30-day month with month 1 and monthday
                    // 10 gives the 10th of the next month, 20 days later. A monthday that does not
                    // exist in that month, such as 0, makes the DateTime constructor throw, and
                    // the catch returns 9999.
                    DateTime getDateTime = date.ToDateTimeIfNull(DateTime.Now);
                    DateTime startDateTime = new DateTime(getDateTime.Year, getDateTime.Month, getDateTime.Day);
                    DateTime limitDateTime = startDateTime.AddMonths(month);
                    int bothdays = (new DateTime(limitDateTime.Year, limitDateTime.Month, monthday) - startDateTime).Days;
                    num = bothdays > 0 ? bothdays : alertD;
                }
                else
                {
                    num = LimitTime;
                }
                // Zero or negative values, including a missing limit time, and anything over 9999
                // collapse to 9999.
                return (num > alertD || num <= 0) ? alertD : num;
            }
            catch (Exception ex)
            {
                var log = LogHelper.GetLogger();
                log.Caption = "获取收款期限失败";
                log.Content.AppendNewLine(ex.Message);
                log.WriteLog(LogType.Error);
                return alertD;
            }

        }
    }
}
