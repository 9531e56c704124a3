/*
 * Reads leaf, non-deleted account entries from the atype table. GetList pages a filtered list, and
 * GetAtypeById fetches a single entry by Rec. Both alias the columns to AtypeModel property names
 * so rows map onto that model.
 */
using RALDALIN.Client.Business.Sync.ERP.Interface;
using RALDALIN.Client.Infrastructure.DataBase;
using RALDALIN.Client.Infrastructure.Extension;
using RALDALIN.Client.Model;
using System;
using System.Linq;

namespace RALDALIN.Client.Business.Sync.ERP.Version.FZ.FZNET10
{
    public class AType : IAType
    {
        public override QueryListResult<AtypeModel> GetList(IDataBase db, RaldalinConfig raldalinConfig, int pageIndex, int pageSize)
        {
            var sql = $@"select 
                                TypeId as aTypeId, 
                                UserCode as aUserCode, 
                                Rec as aRec,
                                FullName as aFullname,
                                ParID as parid, 
                                SonNum as sonnum 
                            from atype 
                            where sonnum=0 and deleted=0 and BranchID=(select top 1 BranchID from Branch where zongbu=1)
                            and (typeid in ('000040000300004','0000200888') or left(typeid,10)='0000100003' or left(typeid,10)='0000100004')";

            // The query is wrapped as derived table y and keyed on y.atypeid for paging. It
            // returns only leaves of the first head-office branch that have the listed typeid
            // values or prefixes.
            db.AddSelect("(" + sql + ") y", "y.atypeid");

            db.PageSize = pageSize;
            // count and pagecount come back from the paging call and are copied into the result.
            var dt = db.GetResultToTable(pageIndex, out int count, out int pagecount);

            var list = dt.ToEntitiyList<AtypeModel>();
            return new QueryListResult<AtypeModel>()
            {
                list = list,
                pageindex = pageIndex,
                count = count,
                pagesize = pageSize,
                pagecount = pagecount
            };
        }
        /// <summary>
        /// Returns at most one entry, matched by Rec and limited to leaf, non-deleted rows.
        /// </summary>
        public override AtypeModel GetAtypeById(IDataBase db, string rec)
        {
            var sql = @"select top 1 
                                    TypeId as aTypeId, 
                                    UserCode as aUserCode, 
                                    Rec as aRec,
                                    FullName as aFullname,
                                    ParID as parid, 
                                    SonNum as sonnum 
                            from atype a
                            where Rec=@Rec and Deleted=0 and SonNum=0";
            db.AddInParam("Rec", rec);
            return db.GetEntity<AtypeModel>(sql);
        }
    }
}
