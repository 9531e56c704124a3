/*
 * Reads the ERP inventory tables together with the sync tables in raldalin_sys_data to record
 * which products a shop selects and to build paged product lists for syncing.
 * AddRaldalinSyncProduct inserts a selection row; GetPtypeList lists enabled products not yet
 * selected for the shop, and GetAddProduct and GetProductCanNot list selected products by sync
 * state. Each list method builds one SQL text, wraps it as the derived table y and drives db in a
 * fixed order: set PageSize, call AddSelect, optionally add filters, then call GetResultToTable.
 * Its rows are mapped to entities inside a QueryListResult. The PriceType map is loaded once per
 * instance and supplies the price expressions.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Data;

using RALDALIN.Client.Infrastructure;
using RALDALIN.Client.Infrastructure.DataBase;
using RALDALIN.Client.Infrastructure.Extension;
using RALDALIN.Client.Model;

namespace RALDALIN.Client.Business.Sync.ERP.Version.JalveVan.V120
{
    /// <summary>
    /// 用友Plus V1.2.0 商品类
    /// </summary>
    public class Product2 : global::RALDALIN.Client.Business.Sync.ERP.Interface.IProduct2
    {
        #region 一些公共属性和方法

        //商品价格
        private Dictionary<int, string> _priceType;
        /// <summary>
        /// Maps the config's price type numbers to SQL expressions that are pasted into the
        /// GetAddProduct select list. Indexing it with a number it lacks throws
        /// KeyNotFoundException before any query runs.
        /// </summary>
        protected Dictionary<int, string> PriceType
        {
            get
            {
                if (_priceType == null)
                {
                    // Loaded only on first read; every later read on this instance reuses the same
                    // dictionary.
                    _priceType = new Product().GetPriceTypeTest();
                }

                return _priceType;
            }
        }

        /// <summary>
        /// Trims the name, doubles every closing bracket and wraps it in brackets, so the text
        /// stays one SQL Server identifier; for example " Vol]x " becomes "[Vol]]x]". A null name
        /// throws.
        /// </summary>
        private static string QuoteColumnName(string name)
        {
            return "[" + name.Trim().Replace("]", "]]") + "]";
        }
        #endregion

        /// <summary>
        /// 旺掌柜选择商品，保存到数据库中
        /// </summary>
        /// <param name="db">数据库连接</param>
        /// <param name="shopId">商店 ID</param>
        /// <returns></returns>
        public override bool AddRaldalinSyncProduct(IDataBase db, int shopId, string pIds)
        {
            // Copies id, code and name of the matching AA_Inventory row, plus shopId, into the
            // selection table. The whole pIds value is compared as a single id, with quotes
            // doubled so it stays one literal. A null pIds becomes an empty string, which inserts
            // only rows whose id equals ''.
            string tb = string.Format("insert into {0}RaldalinProductSelect (erpProductId, erpProductNo, ErpProductName, shopId)  \r\n                                select id, code, name,{1} from AA_Inventory where id='{2}'", "raldalin_sys_data..", shopId, (pIds ?? string.Empty).Replace("'", "''"));
            // Returns whatever ExecSQL reports for the insert.
            return db.ExecSQL(tb);
        }

        /// <summary>
        /// 获取可上传的商品
        /// </summary>
        /// <param name="db">ERP连接</param>
        /// <param name="raldalinConfig">店铺配置</param>
        /// <param name="pageSize">每页显示的数量</param>
        /// <returns></returns>
        public override QueryListResult<RaldalinProductRelations> GetAddProduct(IDataBase db, RaldalinConfig raldalinConfig, int pageIndex, int pageSize)
        {
            int shopId = raldalinConfig.shopID;
            // Limits the list to products present in qctproductSelect for this shop.
            string whereExt = string.Format(@"and exists(
                                 select ID from {0}qctproductSelect where ( erpProductId=p.ID ) and shopId={1}
                                )", "raldalin_sys_data..", shopId);
            string volumn = "";
            // The first ExtInfo entry with this keyword names an AA_Inventory column that holds
            // the volume. When there is no entry or its value is empty, no Volume column is
            // selected.
            var volumnKey = raldalinConfig.ExtInfo.Where(p => p.KeyWord == EnumIdentification.扩展仓库体积.ToString()).FirstOrDefault();
            if (volumnKey != null && !volumnKey.KeyValue.IsNullOrEmpty())
            {
                // For example, KeyValue "Vol" yields ",p.[Vol] as Volume", which fills slot {3} of
                // the query.
                volumn = ",p." + QuoteColumnName(volumnKey.KeyValue) + " as Volume";
            }
			string weight = "";
            var weightKey = raldalinConfig.ExtInfo.Where(p => p.KeyWord == EnumIdentification.扩展仓库重量.ToString()).FirstOrDefault();
            if (weightKey != null && !weightKey.KeyValue.IsNullOrEmpty())
            {
                // Same as volume: for example, KeyValue "Wt" yields ",p.[Wt] as Weight" for slot
                // {4}.
                weight = ",p." + QuoteColumnName(weightKey.KeyValue) + " as Weight";
            }
            ///用友商品是只能有一个重量单位体积单位    所以只能取一个单位
            string _sql = string.Format(@"select p.ID as ErpProductID,p.Code as ErpProductNo,p.Name as ErpProductName,'' as barCode,p.specification as modelType,
                (SELECT c.name FROM AA_Unit c where c.id=p.idunit) as unit,
                (select top 1 c.name from AA_Unit c where isMainUnit!=1 and c.idunitgroup=p.idunitgroup order by c.id) as bigUnit1,
                ISNULL((select top 1 up.rateOfExchange from AA_Unit c inner join AA_InventoryUnitPrice up on c.id=up.idunit and up.idinventory=p.id where isMainUnit!=1 and c.idunitgroup=p.idunitgroup order by c.id),0) as UnitRate1,
                (select top 1 c.name from AA_Unit c where isMainUnit!=1 and c.idunitgroup=p.idunitgroup and c.id not in(
                select top 1 c.id from AA_Unit c where isMainUnit!=1 and c.idunitgroup=p.idunitgroup order by c.id) order by c.id) as bigUnit2,
                ISNULL((select top 1 up.rateOfExchange from AA_Unit c inner join AA_InventoryUnitPrice up on c.id=up.idunit and up.idinventory=p.id where isMainUnit!=1 and c.idunitgroup=p.idunitgroup and c.id not in(
                select top 1 c.id from AA_Unit c where isMainUnit!=1 and c.idunitgroup=p.idunitgroup order by c.id) order by c.id),0) as UnitRate2,
                (select top 1 c.name from AA_Unit c where isMainUnit!=1 and c.idunitgroup=p.idunitgroup and c.id not in(
                select top 2 c.id from AA_Unit c where isMainUnit!=1 and c.idunitgroup=p.idunitgroup order by c.id) order by c.id) as bigUnit3,
                ISNULL((select top 1 up.rateOfExchange from AA_Unit c inner join AA_InventoryUnitPrice up on c.id=up.idunit and up.idinventory=p.id where isMainUnit!=1 and c.idunitgroup=p.idunitgroup and c.id not in(
                select top 2 c.id from AA_Unit c where isMainUnit!=1 and c.idunitgroup=p.idunitgroup order by c.id) order by c.id),0) as UnitRate3,
                CONVERT(decimal(18,4),ISNULL({0},0)) as Price, 
                CONVERT(decimal(18,4),ISNULL({1},0)) as CostPrice,
                CONVERT(decimal(18,4),ISNULL({2},0)) as mktPrice,
                '1' as Reason,em.Name as BrandName{3}{4},
                 CONVERT(bigint,p.ts) as ProductUpdateTime
                from AA_Inventory p 
                LEFT JOIN AA_InventoryPrice pp ON pp.idunit=p.idunit AND pp.idinventory=p.id 
                left join eap_EnumItem em on em.ID=p.productInfo
                LEFT JOIN {5}RaldalinProductRelations qp on qp.ErpProductID=p.ID and qp.shopID={6}
                left join {7}RaldalinProductFail qpf on qpf.ErpProductID=p.ID and qpf.shopID={8} and qpf.state=1
                where p.isSale=1 and p.disabled=0 and qp.ErpProductID is NULL  and qpf.ErpProductID is null
                -- and p.code not in (select code from AA_inventory p where p.isSale=1 GROUP BY p.code HAVING count(1)>1)
               -- and p.name not in (select name from AA_inventory p where p.isSale=1 GROUP BY p.name HAVING count(1)>1)
                {9}
                ", PriceType[raldalinConfig.PriceType], PriceType[raldalinConfig.CostPriceType], PriceType[raldalinConfig.MktPriceType], (volumn.IsNullOrEmpty() ? "" : volumn), (weight.IsNullOrEmpty() ? "" : weight),
                  "raldalin_sys_data..", shopId, "raldalin_sys_data..", shopId, whereExt);
            // Receives the total row count of the whole query, which becomes count in the result.
            int deleteCount = 0;
            int totalPage = 0;
            // Must be set before GetResultToTable, which pages by it.
            db.PageSize = pageSize;
            // The inner query becomes derived table y, and y.ErpProductID is handed over as its
            // key column.
            db.AddSelect("(" + _sql + ")y", "y.ErpProductID");
            // Returns only the rows of page pageIndex and reports the total rows and page count
            // through the out arguments.
            DataTable dtResult = db.GetResultToTable(pageIndex, out deleteCount, out totalPage);
            return new QueryListResult<RaldalinProductRelations>()
            {
                list = dtResult.ToEntitiyList<RaldalinProductRelations>(),
                count = deleteCount,
                pagecount = totalPage,
                pageindex = pageIndex,
                pagesize = pageSize
            };
        }
        /// <summary>
        /// 获取上传失败商品
        /// </summary>
        /// <param name="db">ERP数据库连接</param>
        /// <param name="raldalinConfig">店铺配置</param>
        /// <param name="ErpProductNo">商家编码</param>
        /// <param name="ErpProductName">商品名称搜索</param>
        /// <param name="ReasonType">可多选：1，4，6， 7， 8</param>
        /// <param name="pageSize">每页数量</param>
        /// <returns></returns>
        public override QueryListResult<RaldalinProductRelations> GetProductCanNot(IDataBase db, RaldalinConfig raldalinConfig, string ErpProductNo, string ErpProductName, string ReasonType, int pageCurrent, int pageSize)
        {
            // Drops any product whose code is shared with another enabled product that has a
            // different id. For example, two enabled rows coded A01 are both left out of reasons 1
            // and 2, and their code shows up under reason 4 instead.
            string whereProductClose = " and not EXISTS (select code as num from AA_Inventory p1 where p1.disabled=0 and p1.code=p.code  and p1.id!=p.id) ";
            //判断是否是加载的数据
            string whereExt = string.Format(@"and exists(
                                 select ID from {0}qctproductSelect where (erpProductId = p.id ) and shopId ={1}
                                )", "raldalin_sys_data..", raldalinConfig.shopID);
            string _sql = "";
            // Each reason is chosen by finding its digit anywhere in ReasonType, so "1,4,6" builds
            // three branches. A null ReasonType throws here.
            if (ReasonType.IndexOf('1') > -1)
            {
                // Reason 1: enabled products with no relation row and no state 1 failure for the
                // shop.
                _sql = string.Format(@" SELECT p.id as ErpProductID,p.code as ErpProductNo,p.name as ErpProductName,1 as Reason,'新增' as message
                            from AA_Inventory p 
                            LEFT JOIN {0}RaldalinProductRelations qp on qp.ErpProductID=p.id and qp.shopID={1}
                            left join {2}RaldalinProductFail qpf on qpf.ErpProductID=p.id and qpf.shopID={3} and qpf.state=1
                            where p.disabled=0  and qp.ErpProductID is NULL  and qpf.ErpProductID is null
                          {4}
                          {5}", "raldalin_sys_data..", raldalinConfig.shopID, "raldalin_sys_data..", raldalinConfig.shopID, whereProductClose, whereExt);
            }
            if (ReasonType.IndexOf('2') > -1)
            {
                // The separator is added only after an earlier branch, so the first branch has no
                // leading union. Every branch returns ErpProductID, ErpProductNo, ErpProductName,
                // Reason and message in that order, which union ALL requires.
                if (!string.IsNullOrEmpty(_sql)) { _sql = _sql + " union ALL "; }
                // Reason 2: products that already have a relation row whose stored code or name
                // now differs from the inventory row, with no state 2 failure.
                _sql = _sql + string.Format(@" select p.id as ErpProductID,p.code as ErpProductNo,p.name as ErpProductName,2 as Reason,'修改' as message
                            from AA_Inventory p LEFT JOIN {0}RaldalinProductRelations qp on qp.ErpProductID=p.id and qp.shopID={1}
                            left join {2}RaldalinProductFail qpf on qpf.ErpProductID=p.id and qpf.shopID={3} and qpf.state=2
                             where p.disabled=0 and qp.ErpProductID is not NULL  and qpf.ErpProductID is null
                            and (p.Code!=qp.ErpProductNo or p.Name!=qp.ErpProductName )
                        {4}", "raldalin_sys_data..", raldalinConfig.shopID, "raldalin_sys_data..", raldalinConfig.shopID, whereProductClose);
            }
            if (ReasonType.IndexOf('3') > -1)
            {
                if (!string.IsNullOrEmpty(_sql)) { _sql = _sql + " union ALL "; }
                // Reason 3: relation rows whose inventory row no longer exists. The shop test is
                // repeated in where because a condition in a LEFT JOIN's on clause does not remove
                // rows from qp. Rows with a state 3 failure are excluded.
                _sql = _sql + string.Format(@"
                    select qp.ErpProductID,qp.ErpProductNo,qp.ErpProductName,3 as Reason,'删除' as message
                   from {0}RaldalinProductRelations qp LEFT JOIN AA_Inventory p on qp.ErpProductID = p.id and qp.shopID ={1}
                left join {2}raldalinProductFail qpf on qpf.ErpProductID = qp.ErpproductID and qpf.shopID ={3}
                and qpf.state = 3
                where p.id is NULL and qpf.ErpProductID is null and qp.shopID ={4}
                ", "raldalin_sys_data..", raldalinConfig.shopID, "raldalin_sys_data..", raldalinConfig.shopID, raldalinConfig.shopID);
            }
            if (ReasonType.IndexOf('4') > -1)
            {
                if (!string.IsNullOrEmpty(_sql)) { _sql = _sql + " union ALL "; }
                // Reason 4: groups enabled, selected products by code and keeps codes used more
                // than once. The id and name come from an unordered top 1 over all rows with that
                // code, so which duplicate supplies them is not fixed.
                _sql = _sql + @" select (select top 1 p1.id from AA_Inventory p1 where p1.Code=p.Code) as ErpProductID,
                            p.Code as ErpProductNo,
                            (select top 1 p1.name from AA_Inventory p1 where p1.Code=p.Code) as ErpProductName,
                            4 as Reason,'编号重复' as message
                             from AA_Inventory p 
                            where p.disabled=0 
                            " + whereExt + @"
                            GROUP BY p.Code HAVING count(1)>1
                        ";
            }
            if (ReasonType.IndexOf('6') > -1)
            {
                if (!string.IsNullOrEmpty(_sql)) { _sql = _sql + " union ALL "; }
                // Reasons 6, 7 and 8 read failure rows of state 1, 2 and 3 with their stored
                // message. For 6 and 7, product details come from inventory and are null when the
                // product is gone.
                _sql = _sql + string.Format(@"  select p.id as ErpProductID,p.Code as ErpProductNo, p.Name as ErpProductName,6 as Reason ,qpf.message 
                            from {0}RaldalinProductFail qpf
                            LEFT JOIN AA_Inventory p on p.id=qpf.ErpProductID 
                            where qpf.ShopID={1} and qpf.state=1
                ", "raldalin_sys_data..", raldalinConfig.shopID);
            }
            if (ReasonType.IndexOf('7') > -1)
            {
                if (!string.IsNullOrEmpty(_sql)) { _sql = _sql + " union ALL "; }
                _sql = _sql + string.Format(@"   select p.id as ErpProductID,p.Code as ErpProductNo, p.Name as ErpProductName,7 as Reason ,qpf.message 
                            from {0}RaldalinProductFail qpf
                            LEFT JOIN AA_Inventory p on p.id=qpf.ErpProductID 
                            where qpf.ShopID={1} and qpf.state=2
                ", "raldalin_sys_data..", raldalinConfig.shopID);
            }
            if (ReasonType.IndexOf('8') > -1)
            {
                if (!string.IsNullOrEmpty(_sql)) { _sql = _sql + " union ALL "; }
                // Reason 8 takes product details from the relation row instead, since these
                // failures concern products that may have left inventory.
                _sql = _sql + string.Format(@"   select qp.ErpProductID,qp.ErpProductNo,qp.ErpProductName,8 as Reason ,qpf.message 
                            from {0}RaldalinProductFail qpf
                            LEFT JOIN {1}RaldalinProductRelations qp on qp.ErpProductID=qpf.ErpProductID and qp.shopID={2}
                            where qpf.ShopID={3} and qpf.state=3
                ", "raldalin_sys_data..", "raldalin_sys_data..", raldalinConfig.shopID, raldalinConfig.shopID);
            }

            // When ReasonType selects no branch, _sql stays empty and no query runs. The result
            // then has an empty list, count 0 and pagecount 0.
            List<RaldalinProductRelations> list = new List<RaldalinProductRelations>();
            int deleteCount = 0;
            int totalPage = 0;
            if (!string.IsNullOrWhiteSpace(_sql))
            {
                _sql = "(" + _sql + ")y";
                db.PageSize = pageSize;
                db.AddSelect(_sql, "y.ErpProductID");
                // Filters apply to the outer y columns, so they narrow every selected reason
                // branch alike.
                if (!string.IsNullOrEmpty(ErpProductNo))
                {
                    db.AddWhereByTextBox("y.ErpProductNo", ErpProductNo, global::RALDALIN.Client.Infrastructure.QueryOperator.LikePattern);
                }
                if (!string.IsNullOrEmpty(ErpProductName))
                {
                    db.AddWhereByTextBox("y.ErpProductName", ErpProductName, global::RALDALIN.Client.Infrastructure.QueryOperator.LikePattern);
                }
                // Runs after all filters are added, so count and page count reflect the filtered
                // set.
                list = db.GetResultToTable(pageCurrent, out deleteCount, out totalPage).ToEntitiyList<RaldalinProductRelations>();
            }
            return new QueryListResult<RaldalinProductRelations>()
            {
                pageindex = pageCurrent,
                pagesize = pageSize,
                list = list,
                count = deleteCount,
                pagecount = totalPage
            };
        }

        /// <summary>
        /// 根据商品分类获取商品列表
        /// </summary>
        /// <param name="db">ERP数据库连接</param>
        /// <param name="shopId">商店ID</param>
        /// <param name="pageSize">每页显示的数量</param>
        /// <param name="pareId">上级ID</param>
        /// <returns></returns>
        public override QueryListResult<PtypeInfo> GetPtypeList(IDataBase db, int shopId, int pageIndex, int pageSize, string pareId, string keyword)
        {
            if (pareId.IsNullOrEmpty())
            {
                pareId = "00000";
            }
            string whereKey = "";
            if (!keyword.IsNullOrEmpty())
            {
                // Matches the keyword against the class name a.name, not the product name. Quotes
                // are doubled, so O'B becomes '%O''B%'.
                whereKey = string.Format(" and a.name like '%{0}%'", keyword.Replace("'", "''"));
            }
            // Returns products, not classes, as PtypeInfo rows with ParID 0. Because b.disabled=0
            // sits in where, the LEFT JOIN keeps only classes that have enabled products. Products
            // already selected for the shop are excluded, so rows inserted by
            // AddRaldalinSyncProduct drop out of this list.
            string _sql = string.Format(@"SELECT b.id as PtypeID,0 as ParID,b.name as PFullName,b.code as PUserCode
                                            FROM AA_InventoryClass a LEFT JOIN AA_Inventory b ON a.id=b.idinventoryclass 
                                            WHERE b.disabled=0 and a.disabled=0
                                            and not exists(select erpproductid from {0}RaldalinProductSelect where b.id = erpProductId and shopId = {1}) {2} ",
                                        "raldalin_sys_data..", shopId, whereKey);
            int deleteCount = 0;
            int totalPage = 0;
            db.PageSize = pageSize;
            // Same paging sequence as GetAddProduct, keyed on y.PtypeID.
            db.AddSelect("(" + _sql + ")y", "y.PtypeID");
            // Returns page pageIndex, with the total row count and page count as out values.
            DataTable dtResult = db.GetResultToTable(pageIndex, out deleteCount, out totalPage);
            return new QueryListResult<PtypeInfo>()
            {
                list = dtResult.ToEntitiyList<PtypeInfo>(),
                count = deleteCount,
                pagecount = totalPage,
                pageindex = pageIndex,
                pagesize = pageSize
            };
        }
    }
}
