/*
 * Supplies the FZNET97 versions of ERP lookup queries and reuses the rest of the S_II_topPlus88
 * configuration it derives from. Account sets come from a stored procedure run on the master
 * database. Warehouse children come from the stock table, and customer records come from btype.
 * Each query method expects the caller's IDataBase, binds named parameters on it, and then runs
 * the SQL that refers to them.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using RALDALIN.Client.Business.Sync.ERP.Interface;
using RALDALIN.Client.Business.Sync.ERP.Version.FZ.S_II_topPlus88;
using RALDALIN.Client.Model;
using RALDALIN.SDK.BelvaLix;
using RALDALIN.Client.Business.Sync.MyDBHelper;
using RALDALIN.Client.Infrastructure.DataBase;

namespace RALDALIN.Client.Business.Sync.ERP.Version.FZ.FZNET97
{
    public class Config: global::RALDALIN.Client.Business.Sync.ERP.Version.FZ.S_II_topPlus88.Config
    {
        public override List<ZTModel> GetAccounting(string dbServer, string dbUser, string dbPsw)
        {
            // Opens its own connection to master instead of taking a caller's database, because
            // the account-set listing is run there.
            var db = DataBaseHelper.GetDataBase(DataBaseHelper.GetConnStr(dbServer, dbUser, dbPsw, "master", 30));
            string sqlstr = "exec graspcw_getztA_net";
            var dtZT = db.GetDataTable(sqlstr);
            var list = new List<ZTModel>();
            for (var i = 0; i < dtZT.Rows.Count; i++)
            {
                var m = new ZTModel();
                m.ZT = dtZT.Rows[i]["dbname"].ToString();
                m.ZTName = dtZT.Rows[i]["fullname"].ToString();
                // An empty or DBNull fullname (DBNull converts to "") falls back to the database
                // name: dbname "A01" with no fullname gives ZTName "A01".
                m.ZTName = string.IsNullOrEmpty(m.ZTName) ? m.ZT : m.ZTName;
                list.Add(m);
            }
            return list;
        }

        public override List<KtypeInfo> GetKtypeInfoListByParID(IDataBase db, string parid)
        {
            // Bound before either query is chosen, since both branches reference @parid.
            db.AddInParam("parid", parid);
            string sqlStr = "";
            // Both queries return only non-deleted rows whose BranchId starts with '00001'.
            if (parid != "00000")
            {
                sqlStr = "select typeid as ktypeid,usercode as kusercode,fullname as kfullname,sonnum as soncount,parid,rec as Krec from stock where deleted=0 and parid=@parid  and left(BranchId,5)='00001'";
            }
            else
            {
                // The root id "00000" takes this branch, which also excludes rows whose parid is
                // '0'.
                sqlStr = "select typeid as ktypeid,usercode as kusercode,fullname as kfullname,sonnum as soncount,parid,rec as Krec from stock where deleted=0 and parid=@parid  and parid!='0' and left(BranchId,5)='00001'";
            }
            return db.GetEntityList<KtypeInfo>(sqlStr);
        }

        public override BtypeInfo GetBtypeInfoByBTypeID(IDataBase db, string btypeid)
        {
            // Looks up a single customer by its typeid, aliasing columns to the BtypeInfo property
            // names.
            db.AddInParam("btypeid", btypeid);
            string sqlStr = "select typeid as btypeid,usercode as busercode,fullname as bfullname,soncount,parid,rec as Brec from btype where typeid=@btypeid";
            return db.GetEntity<BtypeInfo>(sqlStr);
        }
        /// <summary>
        /// Returns the customer linked to a shop buyer through RaldalinCustomerRelations; top(1)
        /// keeps only one link if the buyer has several.
        /// </summary>
        public override BtypeInfo GetErpBtypeByEcShopUserId(IDataBase db, int shopID, string userId)
        {
            var sql = @"
                select typeid as btypeid,usercode as busercode,fullname as bfullname,soncount,parid,rec as Brec
                from btype where
                Rec in (select top(1) ErpBtypeID from  RaldalinCustomerRelations where EcShopStoreID =@userId and shopID=@shopID ); ";
            // Both parameters must be bound before the query runs, and their names must match
            // @userId and @shopID in the SQL above.
            db.AddInParam("userId", userId);
            db.AddInParam("shopID", shopID);
            return db.GetEntity<BtypeInfo>(sql);
        }
    }
}
