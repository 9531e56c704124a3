/*
 * Builds and runs SQL for one shop's stock sync and its warehouse mapping screens. The queries
 * join ERP tables (StorHouse, product, storage and the a_vw_StorProdStorage view) with the
 * relation, stock and fail tables selected through DataBaseName or the raldalin_sys_data.. prefix.
 * GetAllSkuStock and GetErpDeleteRaldalinStorageRelations build a full statement and execute it
 * directly. Every paged method instead configures the IDataBase passed in, through PageSize,
 * AddSelect, filters, ColumnNames and Group. It calls GetResultToTable only after that setup, so
 * the query that runs is whatever those calls have built up on that object.
 */
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Text;
using RALDALIN.Client.Infrastructure;
using RALDALIN.Client.Infrastructure.DataBase;
using RALDALIN.Client.Infrastructure.Extension;
using RALDALIN.Client.Infrastructure.Log;
using RALDALIN.Client.Model;
using RALDALIN.Client.Model.QueryParam;
using System;
using RALDALIN.Client.Business.Sync.ERP.Interface;

namespace RALDALIN.Client.Business.Sync.ERP.Version.YY.T1
{
    /// <summary>
    /// ERP-side stock and warehouse mapping queries for one shop; relation, stock and fail tables
    /// are reached through the DataBaseName prefix or the raldalin_sys_data database.
    /// </summary>
    public class Stock : IStock
    {
        /// <summary>
        /// This value is placed directly in front of table names in the formatted SQL, as in
        /// {0}RaldalinStock, so it must end where a table name can follow. Several paged queries
        /// below write raldalin_sys_data.. inline instead of using it.
        /// </summary>
        private static readonly string DataBaseName = ConstData.DatabaseName_raldalin_sys_data;

        /// <summary>
        /// 获得配置编号下所有商品对应的库存
        /// </summary>
        /// <param name="db"></param>
        /// <param name="shopID">配置编号</param>
        /// <returns></returns>
        public override List<UpdateStockParam> GetAllSkuStock(IDataBase db, int shopID, string StorageTime, int top = 0)
        {
            // An empty TopSql leaves both SELECTs unlimited. With top = 100, each half of the
            // union gets "top 100", so up to 200 rows can come back.
            string TopSql = "";
            if (top != 0)
            {
                TopSql = "top " + top.ToString();
            }

            // The first half sums the view per storage and product. It keeps the pairs whose
            // product and storage are both mapped for this shop and whose last recorded
            // RaldalinStock Qty differs or is missing; these are tagged type 1. For example, if
            // the ERP total is 5 and the recorded Qty is 3, the pair returns Qty 5; if the
            // recorded Qty is also 5, the pair is left out. The second half takes recorded pairs
            // that have no row left in the storage table and a non-zero Qty. It reports them as
            // Qty 0, type 3, and groups them so each mapped SKU and storage appears once.
            // Positional arguments {2}, {4}, {6}, {10} and {12} all carry shopID.
            string sql = string.Format(@"select {0} 
            qp.EcShopSkuID,qs.EcShopStorageID,qp.OwnerID,gs.prod_Number1 as Qty,1 as type
            from (SELECT stor_ID,Prod_ID,SUM(av.prod_Number1) AS prod_Number1 FROM a_vw_StorProdStorage av GROUP BY stor_ID,Prod_ID) gs
            LEFT JOIN product p on p.s_ID=gs.Prod_ID 
            LEFT JOIN StorHouse s on s.s_ID=gs.stor_ID
            LEFT JOIN {1}RaldalinProductRelations qp on qp.ErpProductID=p.s_ID and qp.shopID={2}
            LEFT JOIN {3}RaldalinStorageRelations qs on qs.ErpStorageID=s.s_ID and qs.shopID={4}
            LEFT join {5}RaldalinStock gsk  on gsk.ErpProductID=gs.Prod_ID and gs.Stor_ID=gsk.ErpStorageID and gsk.shopID={6}
            where 
            (gsk.Qty!=gs.Prod_Number1 or gsk.qty is null)
            and qp.EcShopSkuID is not NULL
            and qs.EcShopStorageID is not NULL
            UNION ALL
            SELECT {7} qp.EcShopSkuID,qs.EcShopStorageID,qp.OwnerID,0 as Qty,3 as type FROM {8}RaldalinStock gsk 
            LEFT JOIN Product p on p.s_ID=gsk.ErpProductID 
            LEFT JOIN StorHouse s on s.s_ID=gsk.ErpStorageID
            LEFT JOIN {9}RaldalinProductRelations qp on qp.ErpProductID=p.s_ID and qp.shopID={10}
            LEFT JOIN {11}RaldalinStorageRelations qs on qs.ErpStorageID=s.s_ID and qs.shopID={12}
            LEFT JOIN storage gs on gs.Prod_ID=p.s_ID and gs.stor_ID=s.s_ID
            where qp.EcShopSkuID is not NULL
            and qs.EcShopStorageID is not NULL
            and gs.Prod_ID is NULL
            and gsk.qty!=0
            GROUP BY qp.EcShopSkuID,qs.EcShopStorageID,qp.OwnerID", TopSql, DataBaseName, shopID, DataBaseName, shopID, DataBaseName, shopID, TopSql, DataBaseName, DataBaseName, shopID, DataBaseName, shopID);
            // The type column lets the caller tell changed quantities (1) apart from pairs to be
            // cleared to zero (3).
            return db.GetEntityList<UpdateStockParam>(sql);
        }

        /// <summary>
        /// 获得删除的erp仓库已经不存在
        /// </summary>
        /// <param name="db"></param>
        /// <param name="shopId"></param>
        public override void GetErpDeleteRaldalinStorageRelations(IDataBase db, int shopId)
        {
            // This removes, rather than reads, relation rows whose ERP storage has s_Syb = -1 or
            // no longer exists in StorHouse. The subquery spans every shop, so only the outer
            // shopId condition limits the delete to this shop.
            string sql = string.Format(@"delete {0}RaldalinStorageRelations where ID in 
                                         (select qs.ID from {1}RaldalinStorageRelations qs left join StorHouse s on s.s_ID=qs.ErpStorageID
                                          where (s.s_Syb=-1 or s.s_ID is null)) and shopId={2}", DataBaseName, DataBaseName, shopId);
            db.ExecSQL(sql);
        }

        #region 查询库存及仓库配置

        //获得jiake仓库资料
        public override List<RaldalinStorageRelations> GetRaldalinStorageRelations(IDataBase db, string EcShopStorageNo, string EcShopStorageName, string RelationsType, string stypeType, int shopID, int pageCurrent, int pageSize, out int rowCount)
        {
            List<RaldalinStorageRelations> entities = new List<RaldalinStorageRelations>();
            db.PageSize = pageSize;
            // The shop condition sits in the ON clause rather than in a filter. Storages with no
            // relation for this shop therefore still appear, with null qs columns, which is what
            // the "2" branch relies on.
            db.AddSelect("StorHouse s LEFT JOIN raldalin_sys_data..RaldalinStorageRelations qs on s.s_ID=qs.ErpStorageID and qs.shopID=" + shopID, "s.s_ID");
            // Storages with s_Syb = -1 are left out here. GetErpDeleteRaldalinStorageRelations
            // treats that value the same way as a missing storage.
            db.AddFilter("s.s_Syb!=-1");
            db.AddFilter("s.s_SonCount=0");
            // "1" keeps only mapped storages and "2" keeps only unmapped ones. Any other value,
            // including null, adds no relation filter and lists both.
            if (RelationsType == "1")//成功配置 关系表有资料
            {
                db.AddFilter("qs.ID is not null");
            }
            else if (RelationsType == "2") //未配置成功
            {
                db.AddFilter("qs.ID is null");
            }
            // The ERP columns are aliased onto the ErpStorage properties. The qs columns stay null
            // for storages without a relation.
            db.ColumnNames = @"qs.ID,qs.EcShopStorageID,qs.EcShopStorageNo,qs.EcShopStorageName,qs.IsEcDelete,s.s_ID as ErpStorageID,
s.u_Code as ErpStorageNo,s.u_Name as ErpStorageName,qs.CreateTime";
            // Both text filters match the ERP code and name (s.u_Code, s.u_Name), whatever the
            // parameter names say.
            db.AddWhereByTextBox("s.u_Code", EcShopStorageNo, QueryOperator.FuzzyQuery);
            db.AddWhereByTextBox("s.u_Name", EcShopStorageName, QueryOperator.FuzzyQuery);

            int pages;
            // The total row count across all pages comes back through rowCount. The page count is
            // read but not returned.
            DataTable dt = db.GetResultToTable(pageCurrent, out rowCount, out pages);


            return dt.ToEntitiyList<RaldalinStorageRelations>();
        }

        //获得jiake已经配置的仓库资料
        public override List<RaldalinStorageRelations> GetStorageCan(IDataBase db, string ErpStorageNo, string ErpStorageName, int shopID
            , int pageCurrent, int pageSize, out int rowCount)
        {
            List<RaldalinStorageRelations> entities = new List<RaldalinStorageRelations>();
            db.PageSize = pageSize;
            // The shop condition is in the ON clause, so relation rows belonging to other shops
            // join no StorHouse row. The s.s_ID is not null filter then removes them, leaving this
            // shop's mapped storages that still exist.
            db.AddSelect("raldalin_sys_data..RaldalinStorageRelations qs LEFT JOIN StorHouse s on s.s_ID=qs.ErpStorageID and qs.shopID=" + shopID, "qs.ErpStorageID");
            db.AddFilter("s.s_ID is not null");
            db.ColumnNames = @"s.s_ID as ErpStorageID,s.u_Code as ErpStorageNo,s.u_Name as ErpStorageName ";
            db.AddWhereByTextBox("s.u_Code", ErpStorageNo, QueryOperator.FuzzyQuery);
            db.AddWhereByTextBox("s.u_Name", ErpStorageName, QueryOperator.FuzzyQuery);
            db.AddFilter("s.s_Syb!=-1");
            // This applies the same s_SonCount = 0 condition that other queries add through
            // AddFilter.
            db.AddInWhere("s.s_SonCount", "0");

            int pages;
            DataTable dt = db.GetResultToTable(pageCurrent, out rowCount, out pages);


            return dt.ToEntitiyList<RaldalinStorageRelations>();
        }

        //获得jiake不能配置的仓库资料
        public override List<RaldalinStorageRelations> GetStorageCanNot(IDataBase db, string ErpStorageNo, string ErpStorageName, string ReasonType, int shopID
            , int pageCurrent, int pageSize, out int rowCount)
        {
            // ReasonType is a comma list of sections, and a "0" or empty entry selects all of
            // them. For example, "1,3" builds only the sections for new and deleted storages,
            // while "" splits to one empty entry and builds all of them. Null ReasonType throws at
            // Split.
            string[] ws = ReasonType.Split(',');
            bool all = ws.Length == 0 || ws.Contains("0") || ws.Contains(""); //是否全查

            StringBuilder sbSql = new StringBuilder();
            // Reason 1 lists leaf storages with no relation for this shop and no fail row whose
            // code and name are both unique. g1 and g2 join only when a code or name occurs more
            // than once among s_Syb = 1 leaf storages. For example, two storages sharing code A01
            // both drop out here and are reported under reason 4.
            if (all || ws.Contains("1"))
            {
                //新增
                sbSql.Append(string.Format(@"
                   select s.s_ID as ErpStorageID,s.u_Code as ErpStorageNo,s.u_Name as ErpStorageName,1 as Reason,qs.EcShopStorageID,'新增' as message
                from StorHouse s LEFT JOIN {0}RaldalinStorageRelations qs on qs.ErpStorageID=s.s_ID and qs.shopID={1}
                left join {2}RaldalinStorageFail qpf on qpf.ErpStorageID=s.s_ID and qpf.shopID={3} 
                left join (select u_Code,count(0) as num from StorHouse s where s.s_Syb=1 and s.s_SonCount=0 GROUP BY s.u_Code) g1 on g1.u_Code=s.u_Code and g1.num>1
                left join (select u_Name,count(0) as num from StorHouse s where s.s_Syb=1 and s.s_SonCount=0 GROUP BY s.u_Name) g2 on g2.u_Name=s.u_Name and g2.num>1
                where s.s_Syb!=-1 and s.s_SonCount=0 and qs.ErpStorageID is NULL  and qpf.ErpStorageID is null
                and g1.u_Code is null and g2.u_Name is null
               ", DataBaseName, shopID, DataBaseName, shopID));
            }

            // Reason 2 lists mapped storages whose current ERP name or code no longer matches the
            // name or code saved in the relation, with the same fail-table and duplicate
            // exclusions as reason 1.
            if (all || ws.Contains("2"))
            {
                //修改
                if (sbSql.Length > 0)
                    sbSql.AppendLine(" union ALL ");
                sbSql.Append(string.Format(@" 
                --修改
                 select s.s_ID as ErpStorageID,s.u_Code as ErpStorageNo,s.u_Name as ErpStorageName,2 as Reason,qs.EcShopStorageID,'修改' as message
                from StorHouse s 
                LEFT JOIN {0}RaldalinStorageRelations qs on qs.ErpStorageID=s.s_ID and qs.shopID={1}
                left join {2}RaldalinStorageFail qpf on qpf.ErpStorageID=s.s_ID and qpf.shopID={3} 
                left join (select u_Code,count(0) as num from StorHouse s where s.s_Syb=1 and s.s_SonCount=0 GROUP BY s.u_Code) g1 on g1.u_Code=s.u_Code and g1.num>1
                left join (select u_Name,count(0) as num from StorHouse s where s.s_Syb=1 and s.s_SonCount=0 GROUP BY s.u_Name) g2 on g2.u_Name=s.u_Name and g2.num>1
                where s.s_Syb!=-1 and s.s_SonCount=0 and qs.ErpStorageID is not NULL   and qpf.ErpStorageID is null
                and (s.u_Name!=qs.ErpStorageName or s.u_Code!=qs.ErpStorageNo) 
                and g1.u_Code is null and g2.u_Name is null
                ", DataBaseName, shopID, DataBaseName, shopID));
            }

            if (all || ws.Contains("3"))
            {
                //删除
                if (sbSql.Length > 0)
                    sbSql.AppendLine(" union ALL ");
                // Reason 3 lists relation rows whose storage is gone or has s_Syb = -1. Both
                // conditions sit in the ON clause, so a null s.s_ID covers either case. Code and
                // name come from the relation because the ERP row may not exist.
                sbSql.Append(string.Format(@" 
                --删除
                 select qs.ErpStorageID,qs.ErpStorageNo,qs.ErpStorageName,3 as Reason,qs.EcShopStorageID,'删除' as message
                from {0}RaldalinStorageRelations qs LEFT JOIN StorHouse s on qs.ErpStorageID=s.s_ID and qs.shopID={1} and s.s_Syb!=-1 
                left join {2}RaldalinStorageFail qpf on qpf.ErpStorageID=qs.ErpStorageID and qpf.shopID={3}
                where s.s_ID is NULL and qs.shopID={4}  and qpf.ErpStorageID is null
                ", DataBaseName, shopID, DataBaseName, shopID, shopID));
            }

            if (all || ws.Contains("4"))
            {
                //编号重复
                if (sbSql.Length > 0)
                    sbSql.AppendLine(" union ALL ");
                // Reason 4 ignores the shop and reports one row per code, and one per name, shared
                // by more than one live leaf storage. For example, code A01 used three times gives
                // a single row. Its ID and name come from a top 1 lookup over all of StorHouse,
                // not only live leaf storages.
                sbSql.Append(@" 
               --编号重复
                select (select top 1 s1.S_ID from StorHouse s1 where s1.u_Code=s.u_Code) as ErpStorageID,
                s.u_Code as ErpStorageNo,
                (select top 1 s1.u_Name from StorHouse s1 where s1.u_Code=s.u_Code) as ErpStorageName,
                4 as Reason,'0' as EcShopStorageID,'编号重复' as message
                 from StorHouse s 
                where s.s_Syb!=-1 and s.s_SonCount=0 GROUP BY s.u_Code HAVING count(1)>1
                UNION all--名称重复
                select (select top 1 s1.S_ID from StorHouse s1 where s1.u_Name=s.u_Name) as ErpStorageID,
                (select top 1 s1.u_Code from StorHouse s1 where s1.u_Name=s.u_Name) as ErpStorageNo,
                s.u_Name as ErpStorageName,
                4 as Reason,'0' as EcShopStorageID,'名称重复' as message
                 from StorHouse s 
                where s.s_Syb!=-1 and s.s_SonCount=0 GROUP BY s.u_Name HAVING count(1)>1 ");
            }

            if (all || ws.Contains("5"))
            {

                if (sbSql.Length > 0)
                    sbSql.AppendLine(" union ALL ");

                // Reason 5 returns every fail-table row for the shop, with its stored message.
                sbSql.Append(string.Format(@"
                 ---失败列表
                 select qs.ErpStorageID,s.u_Code as ErpStorageNo,s.u_Name as ErpStorageName,5 as Reason,0 as EcShopStorageID,message
                from {0}RaldalinStorageFail qs 
                LEFT JOIN StorHouse s on qs.ErpStorageID=s.s_ID and qs.shopID={1}
                where   qs.shopID={2}
                ", DataBaseName, shopID, shopID));
            }

            // When ReasonType selects no section, for example "6", this returns null rather than
            // an empty list, with rowCount 0.
            if (string.IsNullOrEmpty(sbSql.ToString()))
            {
                rowCount = 0;
                return null;
            }
            List<RaldalinStorageRelations> entities = new List<RaldalinStorageRelations>();
            db.PageSize = pageSize;

            // The union is wrapped as the derived table y, so paging and the code and name search
            // apply the same way to every section.
            db.AddSelect(string.Format(@"
                ({0}) y", sbSql.ToString()), "y.ErpStorageID");

            db.AddWhereByTextBox("y.ErpStorageNo", ErpStorageNo, QueryOperator.FuzzyQuery);
            db.AddWhereByTextBox("y.ErpStorageName", ErpStorageName, QueryOperator.FuzzyQuery);

            int pages;
            DataTable dt = db.GetResultToTable(pageCurrent, out rowCount, out pages);


            return dt.ToEntitiyList<RaldalinStorageRelations>();
        }

        //2.获得已配置的库存
        public override List<StockInfo> GetStockAlready(IDataBase db, string ErpProductNo, string ErpProductName
            , string ErpStorageNo, string ErpStorageName, int shopID, int pageCurrent, int pageSize, out int rowCount)
        {
            List<StockInfo> entities = new List<StockInfo>();
            db.PageSize = pageSize;
            // Recorded stock rows for the shop are joined to the relations of the same shop. The
            // filters then keep only pairs whose product and storage are both still mapped.
            db.AddSelect(@"raldalin_sys_data..RaldalinStock qsk
            LEFT JOIN raldalin_sys_data..RaldalinProductRelations qp on qsk.ErpProductID=qp.ErpProductID and qsk.ShopID=qp.shopid
            LEFT JOIN raldalin_sys_data..RaldalinStorageRelations qs on qsk.ErpStorageID=qs.ErpStorageID and qsk.ShopID=qs.shopid
            LEFT JOIN product p on p.s_ID = qsk.ErpProductID
            LEFT JOIN StorHouse s on s.s_ID = qsk.ErpStorageID ", "qsk.id");
            db.AddFilter("qp.EcShopSkuID is not NULL");
            db.AddFilter("qs.EcShopStorageID is not NULL");
            db.AddWhere("qsk.shopid", shopID);
            // The ERP product and storage IDs are exposed under the aliases prec and krec.
            db.ColumnNames = @"p.s_ID as prec ,p.u_Code as ErpProductNo,p.u_Name as ErpProductName,s.s_ID as krec,
            s.u_Code as ErpStorageNo,s.u_Name as ErpStorageName,qsk.qty as Qty,qsk.createtime,qsk.updatetime";
            db.AddWhereByTextBox("p.u_Code", ErpProductNo, QueryOperator.FuzzyQuery);
            db.AddWhereByTextBox("p.u_Name", ErpProductName, QueryOperator.FuzzyQuery);
            db.AddWhereByTextBox("s.u_Code", ErpStorageNo, QueryOperator.FuzzyQuery);
            db.AddWhereByTextBox("s.u_Name", ErpStorageName, QueryOperator.FuzzyQuery);

            int pages;
            DataTable dt = db.GetResultToTable(pageCurrent, out rowCount, out pages);

            return dt.ToEntitiyList<StockInfo>();
        }

        //3.获得可以配置的 库存
        public override List<StockInfo> GetStockCan(IDataBase db, string ErpProductNo, string ErpProductName
            , string ErpStorageNo, string ErpStorageName, string StorageTime, int shopID, int pageCurrent, int pageSize, out int rowCount)
        {

            List<StockInfo> entities = new List<StockInfo>();

            int pages;
            // Same two-part union as GetAllSkuStock, with display columns added. {2} is the
            // database prefix. {0} is the shop; StorageTime is passed to Format but never used in
            // the text.
            string str = @"(select 
            qp.EcShopSkuID,p.u_Code as ErpProductNo,p.u_Name as ErpProductName,qp.OwnerID,
            qs.EcShopStorageID,s.u_Code as ErpStorageNo,s.u_Name as ErpStorageName,gs.prod_Number1 as Qty,1 as type 
            from (SELECT stor_ID,Prod_ID,SUM(av.prod_Number1) AS prod_Number1 FROM a_vw_StorProdStorage av GROUP BY stor_ID,Prod_ID) gs
            LEFT JOIN product p on p.s_ID=gs.Prod_ID 
            LEFT JOIN StorHouse s on s.s_ID=gs.stor_ID
            LEFT JOIN {2}RaldalinProductRelations qp on qp.ErpProductID=p.s_ID and qp.shopID={0}
            LEFT JOIN {2}RaldalinStorageRelations qs on qs.ErpStorageID=s.s_ID and qs.shopID={0}
            LEFT join {2}RaldalinStock gsk  on gsk.ErpProductID=gs.Prod_ID and gs.Stor_ID=gsk.ErpStorageID and qs.shopID={0} and gsk.shopId={0}
            where 
            (gsk.Qty!=gs.Prod_Number1 or gsk.qty is null)
            and qp.EcShopSkuID is not NULL
            and qs.EcShopStorageID is not NULL
            UNION ALL
            SELECT qp.EcShopSkuID,p.u_Code as ErpProductNo,p.u_Name as ErpProductName,qp.OwnerID,
            qs.EcShopStorageID,s.u_Code as ErpStorageNo,s.u_Name as ErpStorageName,0 as Qty,3 as type
             FROM {2}RaldalinStock gsk 
            LEFT JOIN Product p on p.s_ID=gsk.ErpProductID and gsk.shopID={0}
            LEFT JOIN StorHouse s on s.s_ID=gsk.ErpStorageID and gsk.shopID={0}
            LEFT JOIN {2}RaldalinProductRelations qp on qp.ErpProductID=p.s_ID and qp.shopID={0}
            LEFT JOIN {2}RaldalinStorageRelations qs on qs.ErpStorageID=s.s_ID and qs.shopID={0}
            LEFT JOIN storage gs on gs.Prod_ID=p.s_ID and gs.stor_ID=s.s_ID
            where qp.EcShopSkuID is not NULL
            and qs.EcShopStorageID is not NULL
            and gs.Prod_ID is NULL
            and gsk.qty!=0
            GROUP BY qp.EcShopSkuID,p.u_Code,p.u_Name,qs.EcShopStorageID,s.u_Code,s.u_Name,qp.OwnerID) y";


            db.PageSize = pageSize;
            // The placeholders are filled as {0} = shopID and {2} = DataBaseName. The whole union
            // becomes the derived table y, paged on y.EcShopSkuID.
            db.AddSelect(string.Format(str, shopID, StorageTime, DataBaseName), "y.EcShopSkuID");
            db.AddWhereByTextBox("y.ErpProductNo", ErpProductNo, QueryOperator.FuzzyQuery);
            db.AddWhereByTextBox("y.ErpProductName", ErpProductName, QueryOperator.FuzzyQuery);
            db.AddWhereByTextBox("y.ErpStorageNo", ErpStorageNo, QueryOperator.FuzzyQuery);
            db.AddWhereByTextBox("y.ErpStorageName", ErpStorageName, QueryOperator.FuzzyQuery);

            DataTable dt = db.GetResultToTable(pageCurrent, out rowCount, out pages);


            return dt.ToEntitiyList<StockInfo>();
        }

        public override PageResult<List<StockInfo>> GetVirtualStockCan(IDataBase db, QueryStockCanParam param)
        {
            // endIndex is pageCurrent * pageSize, so page 3 of size 20 gives 60. The start comes
            // from pageHelper.getStart.
            int startIndex = pageHelper.getStart(param.pageCurrent, param.pageSize);
            int endIndex = param.pageCurrent * param.pageSize;
            // The per-shop "dbname" setting is passed to the procedure quoted, as its third
            // argument.
            string dbDTS = WebConfigHelper.GetappSettings(param.shopID.ToString(), "dbname");
            string sql = string.Format(@"Exec {0}P_QueryRetrunProdGuessNumber {1},{2},'{3}',{4}", DataBaseName, startIndex, endIndex, dbDTS, param.shopID);

            // The procedure must return two tables: the page rows first, then a single cell with
            // the total count. int.Parse throws if that cell is not numeric.
            var ds = db.GetDataSet(sql);
            var rows = ds.Tables[0].ToEntitiyList<StockInfo>();
            var rowCount = int.Parse(ds.Tables[1].Rows[0][0].ToString());
            return new PageResult<List<StockInfo>>
            {
                data = rows,
                pageSize = param.pageSize,
                rowCount = rowCount,
                pageCount = pageHelper.getPageCount(rowCount, param.pageSize)
            };
        }

        //4.获得不能配置的库存
        public override List<StockInfo> GetStockCanNot(IDataBase db, string ErpProductNo, string ErpProductName
            , string ErpStorageNo, string ErpStorageName, int shopID, int pageCurrent, int pageSize, out int rowCount)
        {
            List<StockInfo> entities = new List<StockInfo>();
            db.PageSize = pageSize;

            // The shop conditions are in the ON clauses, so any ERP stock row whose product or
            // storage lacks a relation for this shop survives the filter below.
            db.AddSelect(@"storage gs 
            LEFT JOIN product p on p.s_ID = gs.Prod_ID
            LEFT JOIN StorHouse s on s.s_ID = gs.stor_ID
            LEFT JOIN raldalin_sys_data..RaldalinProductRelations qp on qp.ErpProductID = p.s_ID and qp.shopID=" + shopID + @"
            LEFT JOIN raldalin_sys_data..RaldalinStorageRelations qs on qs.ErpStorageID = s.s_ID and qs.shopID=" + shopID, "p.s_ID");
            db.AddFilter("(qp.EcShopSkuID is NULL or qs.EcShopStorageID is NULL)");
            // Grouping by product and storage lets sum(gs.prod_Number1) total the quantity per
            // pair. Every non-aggregated column in ColumnNames must appear in this list.
            db.Group = "p.s_ID,p.u_Code,p.u_Name,s.s_ID,s.u_Code,s.u_Name";
            db.ColumnNames = @"p.s_ID as prec,p.u_Code as ErpProductNo,p.u_Name as ErpProductName,s.s_ID as krec,
            s.u_Code as ErpStorageNo,s.u_Name as ErpStorageName,sum(gs.prod_Number1) as Qty";
            db.AddWhereByTextBox("p.u_Code", ErpProductNo, QueryOperator.FuzzyQuery);
            db.AddWhereByTextBox("p.u_Name", ErpProductName, QueryOperator.FuzzyQuery);
            db.AddWhereByTextBox("s.u_Code", ErpStorageNo, QueryOperator.FuzzyQuery);
            db.AddWhereByTextBox("s.u_Name", ErpStorageName, QueryOperator.FuzzyQuery);

            int pages;
            DataTable dt = db.GetResultToTable(pageCurrent, out rowCount, out pages);

            return dt.ToEntitiyList<StockInfo>();
        }
        #endregion
    }
}
