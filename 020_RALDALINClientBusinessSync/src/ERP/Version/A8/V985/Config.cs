/*
 * Overrides two V984 Config lookups, each binding one parameter on the given db and then mapping a
 * single ptype row, by pid or typeid, to PtypeInfo.
 */
using System;
using System.Linq;
using RALDALIN.Client.Infrastructure.DataBase;
using RALDALIN.Client.Model;
using RALDALIN.SDK;
using System.Data.SqlClient;
using RALDALIN.Client.Infrastructure.Log;


namespace RALDALIN.Client.Business.Sync.ERP.Version.A8.V985
{
    public class Config : V984.Config
    {
        public override PtypeInfo GetPtypeInfoByPrec(IDataBase db, string prec)
        {
            db.AddInParam("prec", prec);
            // Tax columns come straight from the row, so a null SaleDefaultRate stays null here.
            string sql = @"select typeid as ptypeid,usercode as pusercode,fullname as pfullname,soncount,parid,pid as prec, 
                SaleDefaultRate as tax,BuyDefaultRate as buytax
                from ptype where pid=@prec";
            return db.GetEntity<PtypeInfo>(sql);
        }
        public override PtypeInfo GetPtypeInfoByPTypeID(IDataBase db, string ptypeid)
        {
            db.AddInParam("ptypeid", ptypeid);
            // A null SaleDefaultRate falls back to the first alltaxrate Userconfig value, and to 0
            // when no such row exists.
            string sql = @"select typeid as Ptypeid,usercode as Pusercode,fullname as Pfullname,sonnum as soncount,parid,pid as Prec, 
             isnull(SaleDefaultRate,isnull((select top 1 isnull(value,0) from Userconfig where ConfigName='alltaxrate'),0)) as tax,
             BuyDefaultRate as buytax
             from Ptype where typeid=@ptypeid";
            return db.GetEntity<PtypeInfo>(sql);
        }
    }
}
