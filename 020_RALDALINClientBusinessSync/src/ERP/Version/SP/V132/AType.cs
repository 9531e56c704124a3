/*
 * Reads account types from the ERP database for selection, either as a paged list or as a single
 * record looked up by arec.
 */
using RALDALIN.Client.Infrastructure;
using RALDALIN.Client.Infrastructure.DataBase;
using RALDALIN.Client.Infrastructure.Extension;
using RALDALIN.Client.Model;
using RALDALIN.Client.Model.LANMENEX;
using System;
using System.Collections.Generic;
using System.Linq;

namespace RALDALIN.Client.Business.Sync.ERP.Version.SP.V132
{
    public class AType : Interface.IAType
    {
        public override QueryListResult<AtypeModel>GetList(IDataBase db,RaldalinConfig raldalinConfig, int pageIndex, int pageSize)
        {
            // The derived table keeps only leaf rows (asonnum = 0) that are not deleted and that
            // appear in the fn_Atype result, limited to the listed id prefixes and single id.
            var builder = @"
                ( select atypeid, arec,afullname,parid,ausercode,asonnum AS sonnum 
                from (SELECT a.* FROM dbo.atype a,dbo.fn_Atype('N','00000',-1) Tright WHERE a.atypeid = Tright.atypeid) temp1
                where asonnum = 0 and deleted = 0 and ((atypeid like '0000100003%') or (atypeid = '0000200005') or (left(atypeid, len('0000100004')) = '0000100004'))  
               ) y";
            // Paging is keyed on atypeid; pageIndex and PageSize drive GetResultToTable, which
            // also reports the total rows and pages.
            db.AddSelect(builder, "y.atypeid");
            int rowCount = 0, pageCount = 0;
            db.PageSize = pageSize ;
            var dtTemp = db.GetResultToTable(pageIndex, out rowCount, out pageCount);
            List<AtypeModel> list = dtTemp.ToEntitiyList<AtypeModel>();

            var result = new QueryListResult<AtypeModel>()
            {
                list = list,
                pageindex = pageIndex,
                count = rowCount,
                pagesize = pageSize,
                pagecount = pageCount
            };
                       return result;
        }
        
        public override AtypeModel GetAtypeById(IDataBase db, String rec)
        {
            // arec is converted to varchar so it comes back as text, and the lookup matches arec,
            // not atypeid.
            var sqlComm = "select atypeid, CONVERT(varchar,arec) as arec,afullname,parid,ausercode,asonnum AS sonnum  from atype where arec=@arec";
            db.AddInParam("arec", rec);
            return db.GetEntity<AtypeModel>(sqlComm);
        }
    }
}
