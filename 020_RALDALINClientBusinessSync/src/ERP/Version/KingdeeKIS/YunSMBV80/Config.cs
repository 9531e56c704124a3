/*
 * Lists the account sets on a database server and reads the warehouse hierarchy for this ERP
 * version, overriding the inherited configuration class. GetAccounting connects to master with the
 * caller's credentials and turns each catalogue row into a ZTModel. GetKtypeInfoListByParID reads
 * class-5 items from t_Item. It reads either the direct children of one parent or the top-level
 * rows whose FParentID is 0.
 */
using RALDALIN.Client.Business.Sync.ERP.Version.KingdeeKIS.YunSMBV90;
using RALDALIN.Client.Business.Sync.MyDBHelper;
using RALDALIN.Client.Infrastructure;
using RALDALIN.Client.Infrastructure.DataBase;
using RALDALIN.Client.Infrastructure.Extension;
using RALDALIN.Client.Model;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;

namespace RALDALIN.Client.Business.Sync.ERP.Version.KingdeeKIS.YunSMBV80
{
    /// <summary>
    /// ERP参数配置数据
    /// </summary>
    public class Config : global::RALDALIN.Client.Business.Sync.ERP.Version.KingdeeKIS.YunV70.Config
    {
        /// <summary>
        /// 获取账套列表
        /// </summary>
        /// <param name="dbServer">连接服务器地址:端口</param>
        /// <param name="dbUser">用户名</param>
        /// <param name="dbPsw">密码</param>
        /// <returns></returns>
        public override List<ZTModel> GetAccounting(string dbServer, string dbUser, string dbPsw)
        {
            // The account tables are named in full with AcctCommerce.dbo, so the query runs
            // correctly from the master connection.
            IDataBase db = DataBaseHelper.GetDataBase(DataBaseHelper.GetConnStr(dbServer, dbUser, dbPsw, "master", 30));
            string sql = @"Select a.FAcctID,a.FAcctName,a.FDBName,d.FDBMSName,d.FVersion as FDBVersion 
                    From AcctCommerce.dbo.T_AD_KDACCOUNT_GL a,AcctCommerce.dbo.t_ad_dbtype d 
                      Where a.FDBType = d.FTypeID";
            DataTable dt = db.GetDataTable(sql);
            List<ZTModel> accountingList = new List<ZTModel>();
            ZTModel accounting;
            // The query returns FAcctID, FDBMSName and FDBVersion, but only FDBName and FAcctName
            // are copied into each model. An empty catalogue returns an empty list.
            for (int i = 0, j = dt.Rows.Count; i < j; i++)
            {
                accounting = new ZTModel();
                accounting.ZT = dt.Rows[i]["FDBName"].ToString();//数据库名
                accounting.ZTName = dt.Rows[i]["FAcctName"].ToString();//账套名称
                accountingList.Add(accounting);
            }
            return accountingList;
        }

        /// <summary>
        /// 根据父类ID获取仓库货位
        /// </summary>
        /// <param name="db"></param>
        /// <param name="parid">默认盘点仓的上级（虚拟库）是0</param>
        /// <returns></returns>
        public override List<KtypeInfo> GetKtypeInfoListByParID(IDataBase db, string parid)
        {
            // "00000" is mapped to empty, so "00000", null, empty and whitespace all take the
            // top-level branch.
            parid = parid == "00000" ? "" : parid;//厂家ID=00000时按默认仓处理：默认仓FParentID=0;
            string sql = "";
            if (!string.IsNullOrWhiteSpace(parid))
            {
                // @parid is registered only here, because only this branch's SQL references it.
                db.AddInParam("parid", parid);
                // The parent must itself be a class-5 item. Otherwise the subquery yields NULL and
                // no rows match. Soncount counts every class-5 child, including deleted ones.
                // ktypeid and Krec both carry FItemID.
                sql = string.Format(@"select 
                            FItemID as ktypeid,
                            FNumber as kusercode,
                            FName as kfullname,
                            (select count(1) from t_Item where FItemClassID={0} and FParentID = a.FItemID) as Soncount,
                            FParentID as parid,
                            FItemID as Krec
                        from t_Item a where FItemClassID={1} and Fdeleted=0 
                        and FParentID=(select top 1 FItemID from t_Item where FItemClassID={2} and FItemID=@parid)",
                5, 5, 5);
            }
            else
            {
                sql = string.Format(@"select 
                            FItemID as ktypeid,
                            FNumber as kusercode,
                            FName as kfullname,
                            (select count(1) from t_Item where FItemClassID={0} and FParentID = a.FItemID) as Soncount,
                            FParentID as parid,
                            FItemID as Krec
                        from t_Item a where FItemClassID={1} and Fdeleted=0 and FParentID=0",
                5, 5);
            }
            // Columns are mapped onto KtypeInfo by their aliases.
            return db.GetEntityList<KtypeInfo>(sql);
        }
    }
}
