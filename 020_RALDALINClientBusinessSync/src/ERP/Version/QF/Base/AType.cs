/*
 * Reads accounting subjects from the ERP's Atype table in two ways. One method returns a paged
 * list of leaf, non-deleted subjects, limited to a fixed set of type IDs. The other fetches a
 * single subject by its Rec. Both build SQL text, add their parameters to the supplied db, and map
 * result columns onto AtypeModel through column aliases.
 */
using RALDALIN.Client.Infrastructure.DataBase;

using System.Text;
using RALDALIN.Client.Model;
using RALDALIN.Client.Business.Sync.ERP.Interface;
using RALDALIN.Client.Infrastructure.Extension;

namespace RALDALIN.Client.Business.Sync.ERP.Version.QF.Base
{
    public class AType : IAType
    {
        /// <summary>
        /// 分页获取科目列表
        /// </summary>
        /// <param name="db"></param>
        /// <param name="raldalinConfig"></param>
        /// <param name="pageIndex">当前页码</param>
        /// <param name="pageSize">每页个数</param>
        /// <returns></returns>
        public override QueryListResult<AtypeModel> GetList(IDataBase db, RaldalinConfig raldalinConfig, int pageIndex, int pageSize)
        {
            StringBuilder strSql = new StringBuilder();

            // The query is wrapped as derived table y so the paging helper can sort by y.atypeid.
            // sonnum = 0 keeps only subjects without children, and the typeId filter accepts two
            // exact IDs plus any ID that starts with one given prefix.
            strSql.Append("( ");
            strSql.Append("SELECT ");
            strSql.Append("a.typeId AS aTypeId,a.Rec AS aRec,a.FullName AS aFullname,a.parid,UserCode AS aUserCode,a.sonnum AS sonnum  ");
            strSql.Append("FROM dbo.Atype AS a  ");
            strSql.Append("WHERE a.sonnum = 0  ");
            strSql.Append("AND  a.deleted = 0  ");
            strSql.Append("and ((typeId = '0000100003') or (typeId = '0000290000') or (left(typeId, len('0000100004')) = '0000100004'))  ");
            strSql.Append(")y");

            db.AddSelect(strSql.ToString(), "y.atypeid");
            int totalcount;
            int pagecount;
            // PageSize is set on db before the paged read. totalcount and pagecount come back
            // through out parameters and are copied into the result along with the requested page
            // values.
            db.PageSize = pageSize;
            var entityList = db.GetResultToTable(pageIndex, out totalcount, out pagecount).ToEntitiyList<AtypeModel>();
            return new QueryListResult<AtypeModel>()
            {
                list = entityList,
                pageindex = pageIndex,
                pagesize = pageSize,
                count = totalcount,
                pagecount = pagecount
            };
        }
        /// <summary>
        /// 获取一个科目资料
        /// </summary>
        /// <param name="db"></param>
        /// <param name="rec"></param>
        /// <returns></returns>
        public override AtypeModel GetAtypeById(IDataBase db, string rec)
        {
            StringBuilder strSql = new StringBuilder();
            strSql.Append("select ");
            // Rec is converted to varchar so the returned arec matches the string rec argument
            // that the method looks up by.
            strSql.Append("a.typeId AS aTypeId, CONVERT(varchar,Rec) as arec,a.FullName as afullname,a.parid,a.UserCode as ausercode, a.sonnum AS sonnum ");
            strSql.Append("FROM ");
            strSql.Append("dbo.Atype a ");
            strSql.Append("WHERE Rec=@Rec");
            db.AddInParam("Rec", rec);
            var entity = db.GetEntity<AtypeModel>(strSql.ToString());
            return entity;
        }
    }
}
