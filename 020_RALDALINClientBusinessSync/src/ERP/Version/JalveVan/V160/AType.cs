/*
 * Lists and fetches ERP settlement styles from AA_SettleStyle as AtypeModel rows. GetList pages
 * through styles that are enabled, not virtual and not code '94', and adds any shop-side mapping
 * stored for the configured shop in the relation table. GetAtypeById returns one style by its id,
 * without the mapping columns.
 */
using RALDALIN.Client.Infrastructure.DataBase;
using RALDALIN.Client.Infrastructure.Extension;
using RALDALIN.Client.Model;
using RALDALIN.Client.Model.APIResult;
using RALDALIN.Client.Model.RALDALINClientResult;
using RALDALIN.SDK;
using RALDALIN.SDK.JalveVan;
using System;
using System.Linq;

namespace RALDALIN.Client.Business.Sync.ERP.Version.JalveVan.V160
{
    public class AType : Interface.IAType
    {
        public override QueryListResult<AtypeModel> GetList(IDataBase db, RaldalinConfig raldalinConfig, int pageIndex, int pageSize)
        {
            string table = @"
                ( select  a.idbankaccount atypeid, a.id arec,a.name afullname, '' parid,code ausercode,0  sonnum,
                b.EcShopAID,b.EcShopANo,b.EcShopAName 
                from AA_SettleStyle  a
                left join {0}RaldalinAtypeRelations b on a.id=b.ErpAID and b.ShopId={1}
                where a.disabled=0  and a.VirtualPay=0 and a.code !='94'
               ) y";
            // {0} becomes the database prefix of the relation table and {1} the shop id, so
            // mappings that belong to other shops never join in. The left join keeps styles that
            // have no mapping, and their EcShop columns come back null.
            table = string.Format(table, "raldalin_sys_data..", raldalinConfig.shopID);
            db.AddSelect(table, "y.arec");
            int total = 0;
            int totalPage = 0;
            // Set PageSize and register the select above before calling GetResultToTable. That
            // call returns the overall row count and page count through its out parameters.
            db.PageSize = pageSize;
            var list = db.GetResultToTable(pageIndex, out total, out totalPage).ToEntitiyList<AtypeModel>();
            return new QueryListResult<AtypeModel>
            {
                list = list,
                pageindex = pageIndex,
                count = total,
                pagesize = pageSize,
                pagecount = totalPage
            };
        }

      

        public override AtypeModel GetAtypeById(IDataBase db, string rec)
        {
            string sql = "select a.idbankaccount atypeid, a.id arec,a.name afullname, '' parid,code ausercode,0  sonnum  from AA_SettleStyle a where id=@arec";
            db.AddInParam("arec", rec);
            return db.GetEntity<AtypeModel>(sql);
        }


      
    }
}
