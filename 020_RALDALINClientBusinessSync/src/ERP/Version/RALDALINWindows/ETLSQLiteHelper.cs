/*
 * Sends batched rows through a SQLite database handle and reads a per-shop setting that says
 * whether the SQLite connection string is encrypted.
 */
using RALDALIN.Client.Infrastructure;
using RALDALIN.Client.Infrastructure.DataBase;
using RALDALIN.Client.Infrastructure.Extension;
using System;
using System.Collections.Generic;

namespace RALDALIN.Client.Business.Sync.ERP.Version.RALDALINWindows
{
    public class ETLSQLiteHelper
    {
        private SQLiteHelper qLiteHelper;
        public ETLSQLiteHelper(IDataBase db)
        {
            // The `as` cast yields null for any other IDataBase, so db must be a SQLiteHelper for
            // SubmitSqliteListDataFast to work.
            qLiteHelper = db as SQLiteHelper;
        }

        public void SubmitSqliteListDataFast(string commandText, List<object[]> args)
        {
            qLiteHelper.SubmitListDataFast(commandText, args);
        }

        #region SQLi专门加密相关
        /// <summary>
        /// 判断SQLite的连接字符串是否加密
        /// </summary>
        public static bool ConnStrIsEncrypt(int shopId)
        {
            // Reads the shop-scoped "dbEncrypt" setting and turns it into a bool.
            string result = WebConfigHelper.GetShopAppSettings(shopId.ToString(), "dbEncrypt");
            return result.ToBoolean();
        }
        #endregion
    }
}
