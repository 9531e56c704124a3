/*
 * Reads account records for this ERP version. GetList pages through leaf accounts returned by
 * F_AllTreeA('00001'), and GetAtypeById fetches a single account from Ac_Items by its id. Both
 * methods alias nid as atypeId and arec, and both keep only undeleted rows with SonNum = 0.
 */
using System;
using System.Linq;
using RALDALIN.Client.Model;
using RALDALIN.Client.Business.Sync.MyDBHelper;
using RALDALIN.Client.Infrastructure.Extension;
using RALDALIN.Client.Infrastructure.DataBase;
using RALDALIN.Client.Infrastructure;
using RALDALIN.Client.Business.Sync.ERP.Interface;
using RALDALIN.Client.Model.MethodResult;
using RALDALIN.Client.Business.Sync.ERP.Version.A8.Base;

namespace RALDALIN.Client.Business.Sync.ERP.Version.D9.V62
{
    public class AType : IAType
    {

        public override QueryListResult<AtypeModel> GetList(IDataBase db, RaldalinConfig raldalinConfig, int pageIndex, int pageSize)
        {

            // The derived table y is handed to AddSelect with y.atypeid. cidfullname is the same
            // currency name on every row, taken from Ac_Currency where CId = 1.
            string reuseSql = @"(

               SELECT
			    a.nid  as atypeId,
			    a.nid  as arec,
			    nParid as Parid,
			    SonNum sonnum,
			    SonCount,
			    UserCode aUserCode,
			    FullName afullname,
			    Name,
			    CreateBank,
			    BankType,
			    IsBank,
			    PyCode,
			    Deleted,
			    TypeName,
			    XiWaMaxNumber,
			    Sysrow,
			    IsModify,
			    (select top 1 FullName from Ac_Currency where CId=1) as cidfullname
		    FROM	F_AllTreeA('00001') a
		    where Deleted = 0 AND a.nTypeid <> '00000'
			and a.nid<>'27'
			AND SonNum = 0
              ) y";
            db.AddSelect(reuseSql, "y.atypeid");

            int totalCount = 0;
            int pagecoount = 0;
            // PageSize must be set before GetResultToTable, which returns the page rows plus the
            // total row and page counts through out parameters.
            db.PageSize = pageSize;
            var atypeList = db.GetResultToTable(pageIndex, out totalCount, out pagecoount).ToEntitiyList<AtypeModel>();
            return new QueryListResult<AtypeModel>()
            {
                list = atypeList,
                pageindex = pageIndex,
                count = totalCount,
                pagesize = pageSize,
                pagecount = pagecoount
            };
        }


        public override AtypeModel GetAtypeById(IDataBase db, string rec)
        {

            // nid is converted to varchar so that atypeId and arec map as strings. The filters
            // match GetList, so only leaf, undeleted accounts are found.
            string sql = @" select top 1 convert(varchar,nid) as atypeId, convert(varchar,nid) as arec,FullName as Afullname,nParid as ParId, SonNum as sonnum from Ac_Items a
                where nid= @arec and Deleted = 0 and SonNum = 0";

            db.AddInParam("arec", rec);
            return db.GetEntity<AtypeModel>(sql);
        }
    }
}
