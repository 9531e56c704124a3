/*
 * Builds SQL against the ERP product table and the sync database to serve one shop's product sync
 * screens. It pages through products not yet synced, categories still open for selection, and a
 * combined list of pending and failed changes tagged with a reason code, and it records chosen
 * categories. Each query method formats SQL text, sets PageSize, hands the text to the IDataBase
 * builder through AddSelect, reads one page with GetResultToTable and maps the rows to entities.
 * Price columns come from the PriceType map, keyed by the price type numbers in the shop config.
 */
using RALDALIN.Client.Business.Sync.ERP.Interface;
using RALDALIN.Client.Infrastructure;
using RALDALIN.Client.Infrastructure.DataBase;
using RALDALIN.Client.Infrastructure.Extension;
using RALDALIN.Client.Model;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
namespace RALDALIN.Client.Business.Sync.ERP.Version.YY.T1
{
    public class Product2 : IProduct2
    {
        /// <summary>
        /// Cache behind PriceType; stays null until the property is first read.
        /// </summary>
        private Dictionary<int, string> _priceType;

        protected Dictionary<int, string> PriceType
        {
            get
            {
                // Built on first access and then reused for the life of this instance.
                if (_priceType == null)
                {
                    // Maps a config price type number to a product column name, which is pasted
                    // into SQL as p.{0}; a number missing from the map throws KeyNotFoundException
                    // at the PriceType[...] lookups below.
                    _priceType = new Product().PriceTypeTest;
                }
                return _priceType;
            }
        }

        #region 获取没同部的商品
        /// <summary>
        /// 获取没同部的商品
        /// </summary>
        public override QueryListResult<RaldalinProductRelations> GetAddProduct(IDataBase db, RaldalinConfig raldalinConfig, int pageIndex, int pageSize)
        {
            int shopId = raldalinConfig.shopID;
            // The first condition drops any leaf product whose u_Code is shared by another leaf
            // product with a different s_ID. The second keeps only products inside a selected
            // category: the selected id equals the product's full id or is a prefix of its parent
            // id. For example, a selected "00001" matches parent "0000100002" because LEFT(parent,
            // 5) is "00001".
            string where = string.Format(@" and not EXISTS( select u_Code from product p1 where p1.s_Syb=1 and p1.s_SonCount=0  and p.u_Code=p1.u_code and p.s_ID!=p1.s_ID )
                                 and exists(
                                 select ID from {0}qctproductSelect where ( erpProductId=p.s_FullID or erpProductId=LEFT(p.s_ParentID,len(erpProductId)) ) and shopId={1}
                                )"
                                    , ConstData.DatabaseName_raldalin_sys_data, shopId);
            // Only leaf products (s_Syb=1, s_SonCount=0) with a non-empty code, no relation row
            // and no state 1 fail row for this shop. The unit columns read the productPrice rows
            // with serialNum 1 and 2. mktPrice is fixed at -1.00, and Reason '1' matches the add
            // code used in GetProductCanNot.
            string sqldish = string.Format(@"select  p.s_ID as ErpProductID,p.u_Code as ErpProductNo,p.u_Name as ErpProductName,p.BarCode as barCode,
                (SELECT c.u_Name FROM CommonInfo c where c.s_ID=p.prodDW) as unit,
                (select top 1 c.u_Name from productPrice pp LEFT JOIN CommonInfo c on c.s_ID=pp.prod_DW where serialNum=1 and pp.prod_ID=p.s_ID) as bigUnit1,
                (select top 1 pp.ACourseOfEexchange FROM productPrice pp where serialNum=1 and pp.prod_ID=p.s_ID) as UnitRate1,
                (select top 1 c.u_Name from productPrice pp LEFT JOIN CommonInfo c on c.s_ID=pp.prod_DW where serialNum=2 and pp.prod_ID=p.s_ID) as bigUnit2,
                (select top 1 pp.ACourseOfEexchange FROM productPrice pp where serialNum=2 and pp.prod_ID=p.s_ID) as UnitRate2,
                p.{0} as Price,p.{1} as CostPrice,-1.00 as mktPrice,'1' as Reason
                from product p 
                LEFT JOIN {2}RaldalinProductRelations qp on qp.ErpProductID=p.s_ID and qp.shopID={3}
                left join {4}RaldalinProductFail qpf on qpf.ErpProductID=p.s_ID and qpf.shopID={5} and qpf.state=1
                where p.s_Syb=1 and p.s_SonCount=0 and qp.ErpProductID is NULL  and qpf.ErpProductID is null
                and p.u_code!=''
                {6}
                "
                                     , PriceType[raldalinConfig.PriceType]
                                     , PriceType[raldalinConfig.CostPriceType]
                                     , ConstData.DatabaseName_raldalin_sys_data
                                     , shopId
                                     , ConstData.DatabaseName_raldalin_sys_data
                                     , shopId, where);
            int count = 0;
            int pagecount = 0;
            // PageSize is set before the query runs so GetResultToTable splits by the caller's
            // size; the SQL is wrapped as derived table y with y.ErpProductID passed as the second
            // argument.
            db.PageSize = pageSize;
            db.AddSelect("(" + sqldish + ")y", "y.ErpProductID");
            // The out parameters return the total row count and the page count, which are copied
            // into the result.
            DataTable dish_list = db.GetResultToTable(pageIndex, out count, out pagecount);
            return new QueryListResult<RaldalinProductRelations>()
            {
                list = dish_list.ToEntitiyList<RaldalinProductRelations>(),
                count = count,
                pagecount = pagecount,
                pageindex = pageIndex,
                pagesize = pageSize
            };
        }
        #endregion

        #region 获取品类列表
        /// <summary>
        /// 获取品类列表
        /// </summary>
        public override QueryListResult<PtypeInfo> GetPtypeList(IDataBase db, int shopId, int pageIndex, int pageSize, string pareId, string keyword)
        {
            string where = "";
            // A null or empty parent falls back to "00000", so the first call lists the rows whose
            // parent is "00000".
            if (pareId.IsNullOrEmpty())
            {
                pareId = "00000";
            }
            where = string.Format(@" and s_ParentID = '{0}'   ", pareId.Replace("'", "''"));
            if (!keyword.IsNullOrEmpty())
            {
                where += string.Format(@" and u_Name like '%{0}%'", keyword.Replace("'", "''"));
            }
            // Rows already in RaldalinProductSelect for this shop are left out, so a chosen
            // category drops off this list. There is no s_SonCount filter, so leaves appear too;
            // Soncount is returned so the caller can tell them apart.
            string sql = string.Format(@"select S_FullID as PtypeID,s_ParentID as ParID,s_SonCount as Soncount,u_Name as PFullName,u_Code as PUserCode 
                                            from Product a where 
                                            not exists(select erpproductid from {0}RaldalinProductSelect where a.s_FullID = erpProductId and shopId = {1}) 
                                            and a.s_Syb=1
                                            {2} "
                                     , ConstData.DatabaseName_raldalin_sys_data
                                     , shopId, where);
            int count = 0;
            int pagecount = 0;
            db.PageSize = pageSize;
            db.AddSelect("(" + sql + ")y", "y.PtypeID");
            DataTable dis_list = db.GetResultToTable(pageIndex, out count, out pagecount);
            return new QueryListResult<PtypeInfo>()
            {
                list = dis_list.ToEntitiyList<PtypeInfo>(),
                count = count,
                pagecount = pagecount,
                pageindex = pageIndex,
                pagesize = pageSize
            };
        }
        #endregion

        #region 同步失败列表
        /// <summary>
        /// 同步失败列表
        /// </summary>
        public override QueryListResult<RaldalinProductRelations> GetProductCanNot(IDataBase db, RaldalinConfig raldalinConfig, string ErpProductNo, string ErpProductName, string ReasonType, int pageCurrent, int pageSize)
        {
            int shopId = raldalinConfig.shopID;
            // The same duplicate-code filter as in GetAddProduct. It is applied to the add and
            // modify branches; the category filter in where2 applies only to the add branch.
            string where = @" and not EXISTS( select u_Code from product p1 where p1.s_Syb=1 and p1.s_SonCount=0  and p.u_Code=p1.u_code and p.s_ID!=p1.s_ID )";
            string where2 = string.Format(@"and exists(
                                 select ID from  {0}qctproductSelect where ( erpProductId=p.s_FullID or erpProductId=LEFT(p.s_ParentID,len(erpProductId)) ) and shopId={1}
                                )", ConstData.DatabaseName_raldalin_sys_data, shopId);
            // Eight branches are unioned, each tagged with a Reason: 1 add, 2 modify, 3 delete, 4
            // duplicate code, 6/7/8 failed add/modify/delete (fail state 1/2/3), 9 empty code.
            // Branches 1–3 skip products that already have a fail row of the matching state, so a
            // product appears as pending or as failed for that action, not both. Modify compares
            // code, name, barcode (null taken as '') and both price columns against the relation
            // row. Delete lists relation rows whose product no longer exists with s_Syb=1.
            // Duplicate groups leaf products by code and takes the id and name of the top 1 match.
            string sqldish = string.Format(@"
                              (--新增
            select p.s_ID as ErpProductID,p.u_Code as ErpProductNo,p.u_Name as ErpProductName,1 as Reason,'新增' as message
            from product p LEFT JOIN {0}RaldalinProductRelations qp on qp.ErpProductID=p.s_ID and qp.shopID={1}
            left join {2}RaldalinProductFail qpf on qpf.ErpProductID=p.s_ID and qpf.shopID={3} and qpf.state=1            
            where p.s_Syb=1 and p.s_SonCount=0 and qp.ErpProductID is NULL  and qpf.ErpProductID is null
            and p.u_code!='' 
            {4}
            {5}
            union ALL--修改
            select p.s_ID as ErpProductID,p.u_Code as ErpProductNo,p.u_Name as ErpProductName,2 as Reason,'修改' as message
            from product p LEFT JOIN {6}RaldalinProductRelations qp on qp.ErpProductID=p.s_ID and qp.shopID={7}
            left join {8}RaldalinProductFail qpf on qpf.ErpProductID=p.s_ID and qpf.shopID={9} and qpf.state=2
            where p.s_Syb=1 and p.s_SonCount=0 and qp.ErpProductID is not NULL  and qpf.ErpProductID is null
            and p.u_code!=''
            and (p.u_Code!=qp.ErpProductNo or p.u_Name!=qp.ErpProductName or p.BarCode!=isnull(qp.barCode,'') 
            or p.{10}!=qp.Price or p.{11}!=qp.CostPrice
            )
            {12}

            union all--删除
            select qp.ErpProductID,qp.ErpProductNo,qp.ErpProductName,3 as Reason,'删除' as message
            from {13}RaldalinProductRelations qp LEFT JOIN product p on qp.ErpProductID=p.s_ID and qp.shopID={14} and p.s_Syb=1
            left join {15}raldalinProductFail qpf on qpf.ErpProductID=qp.ErpproductID and qpf.shopID={16} and qpf.state=3
            where p.s_ID is NULL and qpf.ErpProductID is null and qp.shopID={17} 
            UNION all--编号重复
            select (select top 1 p1.s_ID from product p1 where p1.u_Code=p.u_Code) as ErpProductID,
            p.u_Code as ErpProductNo,
            (select top 1 p1.u_Name from product p1 where p1.u_Code=p.u_Code) as ErpProductName,
            4 as Reason,'编号重复' as message
                from product p 
            where p.s_Syb=1 and p.s_SonCount=0 GROUP BY p.u_Code HAVING count(1)>1
            
            union all --新增失败
            select p.s_ID as ErpProductID,p.u_Code as ErpProductNo, p.u_Name as ErpProductName,6 as Reason ,qpf.message 
            from {18}RaldalinProductFail qpf
            LEFT JOIN product p on p.s_ID=qpf.ErpProductID 
            where qpf.ShopID={19} and qpf.state=1
            union all --修改失败
            select p.s_ID as ErpProductID,p.u_Code as ErpProductNo, p.u_Name as ErpProductName,7 as Reason ,qpf.message 
            from {20}RaldalinProductFail qpf
            LEFT JOIN product p on p.s_ID=qpf.ErpProductID 
            where qpf.ShopID={21} and qpf.state=2
            union all --删除失败
            select qp.ErpProductID,qp.ErpProductNo,qp.ErpProductName,8 as Reason ,qpf.message 
            from {22}RaldalinProductFail qpf
            LEFT JOIN {23}RaldalinProductRelations qp on qp.ErpProductID=qpf.ErpProductID and qp.shopID={24}
            where qpf.ShopID={25} and qpf.state=3
            UNION all--编号为空
            select p.s_ID as ErpProductID,p.u_Code as ErpProductNo,p.u_Name as ErpProductName,9 as Reason,'编号为空' as message
            from product p 
            where p.s_Syb=1 and p.s_SonCount=0 and p.u_Code='' ) y"
                                     , ConstData.DatabaseName_raldalin_sys_data
                                     , shopId
                                     , ConstData.DatabaseName_raldalin_sys_data
                                     , shopId, where, where2
                                     , ConstData.DatabaseName_raldalin_sys_data
                                     , shopId, ConstData.DatabaseName_raldalin_sys_data
                                     , shopId, PriceType[raldalinConfig.PriceType],
                                        PriceType[raldalinConfig.CostPriceType], where
                , ConstData.DatabaseName_raldalin_sys_data
                , shopId, ConstData.DatabaseName_raldalin_sys_data
                , shopId, shopId, ConstData.DatabaseName_raldalin_sys_data
                , shopId, ConstData.DatabaseName_raldalin_sys_data
                , shopId, ConstData.DatabaseName_raldalin_sys_data
                , ConstData.DatabaseName_raldalin_sys_data
                , shopId, shopId);
            List<RaldalinProductRelations> list = new List<RaldalinProductRelations>();
            db.PageSize = pageSize;
            // The union text already ends in the alias y, so it is passed unwrapped, unlike the
            // other queries.
            db.AddSelect(sqldish, "y.ErpProductID");
            // ReasonType goes to AddInWhere as the allowed values of y.Reason; the number and name
            // arguments become Like filters on the matching columns.
            db.AddInWhere("y.Reason", ReasonType);
            db.AddWhereByTextBox("y.ErpProductNo", ErpProductNo, QueryOperator.Like);
            db.AddWhereByTextBox("y.ErpProductName", ErpProductName, QueryOperator.Like);
            int pagecount;
            int count = 0;
            // The list created above is replaced by the mapped page.
            list = db.GetResultToTable(pageCurrent, out count, out pagecount).ToEntitiyList<RaldalinProductRelations>();
            return new QueryListResult<RaldalinProductRelations>() { list = list, pagecount = pagecount, count = count, pageindex = pageCurrent, pagesize = pageSize };
        }
        #endregion

        #region 更改要同步的商品ids
        /// <summary>
        /// 更改要同步的商品ids
        /// </summary>
        public override bool AddRaldalinSyncProduct(IDataBase db, int shopId, string pIds)
        {
            // Each matching product row is copied into RaldalinProductSelect with this shop's id.
            // Wrapping both sides in commas makes CHARINDEX find whole ids only: for pIds
            // "001,002" the search text is ",001,002,", so an S_FullID of "001" matches as ",001,"
            // while "01" does not, since ",01," is not found. A null pIds is treated as an empty
            // list.
            var sql = string.Format(@"insert into {0}RaldalinProductSelect (erpProductId, erpProductNo, ErpProductName, shopId)  select S_FullID, u_Code, u_Name,{1} from Product where CHARINDEX(',' + S_FullID + ',', ',' + '{2}' + ',') > 0",
                ConstData.DatabaseName_raldalin_sys_data, shopId, (pIds ?? "").Replace("'", "''"));
            // Returns whatever ExecSQL reports for the insert.
            return db.ExecSQL(sql);
        }
        #endregion
    }
}
