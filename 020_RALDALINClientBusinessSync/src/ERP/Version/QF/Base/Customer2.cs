/*
 * Pages through the ERP's btype rows under one parent that are not unit types, not deleted and not
 * yet chosen by the shop, and records chosen rows in RaldalinCustomerSelect. The two methods share
 * that table, so a row added for a shop drops out of that shop's later listings.
 */
using RALDALIN.Client.Business.Sync.ERP.Interface;
using RALDALIN.Client.Infrastructure.DataBase;
using RALDALIN.Client.Infrastructure.Extension;
using RALDALIN.Client.Model;

namespace RALDALIN.Client.Business.Sync.ERP.Version.QF.Base
{
    /// <summary>
    /// The customers a QF shop may choose to sync: the ERP's btype rows under a parent ("00000" is the root),
    /// less those already chosen in RaldalinCustomerSelect, which is keyed by typeid as the versions' unmatched
    /// list reads it.
    /// </summary>
    public class Customer2 : ICustomer2
    {
        public override QueryListResult<BtypeInfo> GetBtypeList(IDataBase db, int shopId, int pageIndex, int pageSize, string pareId, string keyword)
        {
            string sql = @"select typeid as BtypeID,usercode as BUserCode,fullname as BFullName,sonnum as Soncount,ParID,rec as Brec from btype a
                where a.ifUnitType<>'1' and a.deleted=0 and a.parid=@parid
                and not exists(select erpCustomerId from RaldalinCustomerSelect where erpCustomerId=a.typeid and shopId=@shopId)";
            // A null or empty parent id falls back to the root "00000".
            db.AddInParam("parid", string.IsNullOrEmpty(pareId) ? "00000" : pareId);
            db.AddInParam("shopId", shopId);
            if (!string.IsNullOrEmpty(keyword))
            {
                // The keyword is bound as a parameter and matched anywhere in fullname.
                sql += " and a.fullname like '%'+@keyword+'%'";
                db.AddInParam("keyword", keyword);
            }
            db.PageSize = pageSize;
            // The query is wrapped as derived table y so paging runs over the filtered rows.
            db.AddSelect("(" + sql + ") y", "y.BtypeID");
            var dt = db.GetResultToTable(pageIndex, out int count, out int pageCount);
            return new QueryListResult<BtypeInfo>
            {
                list = dt.ToEntitiyList<BtypeInfo>(),
                count = count,
                pagecount = pageCount,
                pageindex = pageIndex,
                pagesize = pageSize
            };
        }

        public override bool AddRaldalinSyncCustomer(IDataBase db, int shopId, string bIds)
        {
            db.AddInParam("shopId", shopId);
            db.AddInParam("bIds", bIds ?? "");
            // Wrapping both sides in commas matches whole ids only: bIds "12,3" becomes ",12,3,",
            // which contains ",12," but not ",1,".
            return db.ExecSQL(@"insert into RaldalinCustomerSelect (erpCustomerId, erpCustomerNo, ErpCustomerName, shopId)
                select typeid, usercode, fullname, @shopId from btype where CHARINDEX(',' + typeid + ',', ',' + @bIds + ',') > 0");
        }
    }
}
