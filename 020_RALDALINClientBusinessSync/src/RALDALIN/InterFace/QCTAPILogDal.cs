/*
 * Writes API call records to RaldalinApiLog and deletes old ones. It opens the shop's database
 * through DataBaseHelper.GetDB on each call instead of taking an IDataBase from the caller. Both
 * methods return false without touching any database when shopId is zero or negative.
 */
using System;
using System.Linq;
using RALDALIN.Client.Infrastructure.DataBase;
using RALDALIN.Client.Infrastructure.Extension;
using System.Data.SqlTypes;
using RALDALIN.Client.Business.Sync.MyDBHelper;

namespace RALDALIN.Client.Business.Sync.RALDALIN.InterFace
{
    /// <summary>
    /// QCT对接API日志记录
    /// </summary>
    public abstract class QCTAPILogDal
    {
        protected virtual string DBName { get { return ""; } }

        /// <summary>
        /// 记录API调用日志
        /// </summary> 
        /// <returns></returns> 
        public virtual bool AddAPILog(int shopId, string wmsBillNo, string erpBillNo, string url, string data, string method, string result, string ip,int code)
        {
            if (shopId <= 0) return false;
            // The shop id, turned into a string, is the key that selects which database the row is
            // written to.
            var db = DataBaseHelper.GetDB(shopId.ToString());
            string strSql = "INSERT INTO " + DBName + "RaldalinApiLog (\r\n" +
                                        "ShopId, WMSBillNo, ERPBillNo, \r\n" +
                                        "code, Url, Method, Data, Result, Ip, CreateTime) \r\n" +
                                        "VALUES(\r\n" +
                                        "@ShopId, @WMSBillNo, @ERPBillNo, \r\n" +
                                        "@code, @Url, @Method, @Data, @Result, @Ip, @CreateTime\r\n" +
                                        ")";
            db.AddInParam("ShopId", shopId);
            // An empty or null bill number is stored as the text "null", not as a database NULL.
            db.AddInParam("WMSBillNo", string.IsNullOrEmpty(wmsBillNo) ? "null" : wmsBillNo);
            db.AddInParam("ERPBillNo", string.IsNullOrEmpty(erpBillNo) ? "null" : erpBillNo);
            db.AddInParam("code",code.IsNull()?0:code);
            db.AddInParam("Url", url);
            db.AddInParam("Method", method);
            db.AddInParam("Data", data);
            db.AddInParam("Result", result);
            db.AddInParam("Ip", ip);
            db.AddInParam("CreateTime", DateTime.Now);
            return db.ExecSQL(strSql);
        }

        /// <summary>
        /// 清理多余的日志记录(保留30天以内的日志)
        /// </summary>
        /// <param name="shopId"></param>
        /// <returns></returns>
        public virtual bool ClearAPILog(int shopId)
        {
            if (shopId <= 0) return false;
            var db = DataBaseHelper.GetDB(shopId.ToString());
            // Deletes rows older than 30 days by the database server's clock; the statement has no
            // ShopId condition, so it clears old rows for every shop in that database.
            string strSql = $"delete  from {DBName}RaldalinApiLog where CreateTime<dateadd(DAY,-30,GETDATE())";
            db.AddInParam("ShopId", shopId);
            return db.ExecSQL(strSql);
        }
    }
}
