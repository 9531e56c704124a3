/*
 * Chooses which database handle callers should use. It returns the nested MultiDb.DB when both it
 * and MultiDb are present, and otherwise returns the handle it was given; a null handle throws
 * ArgumentNullException.
 */
using RALDALIN.Client.Business.Sync.CustomEx;
using RALDALIN.Client.Infrastructure.DataBase;
using System;

namespace RALDALIN.Client.Business.Sync.Utils
{

    public static class DataBaseExtends
    {
        /// <summary>
        /// 获取  有效 IDataBase  哪种数据库 sqlsugar ，ado，自己优化
        /// </summary>
        /// <param name="db"></param>
        /// <returns></returns>
        public static IDataBase GetEffectiveDb(this IDataBase db, bool isRequired = false)
        {
            if (db == null)
            {
                throw new ArgumentNullException("db", "数据库实例不能为空");
            }
            if (db.MultiDb != null && db.MultiDb.DB != null)
            {
                return db.MultiDb.DB;
            }
            // Setting isRequired turns a missing nested database into a BusinessException with
            // code -1 instead of falling back to the outer handle.
            if (isRequired)
            {
                throw new BusinessException("账套信息不能为空", -1);
            }
            return db;
        }
    }
}
