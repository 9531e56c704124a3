/*
 * Builds SQL Server query text over the ERP's Bas_PType product tables for syncing products to a
 * shop. GetAddProductSql returns a full select of products not yet linked to the shop in
 * RaldalinProductRelations, with units, barcode and three configured price columns.
 * GetProductCanNotSql builds a union of per-reason selects (new, changed, deleted, duplicate code
 * and recorded failures) and wraps it as a derived table. Both build a Product object only to read
 * its price-column lookup or its repeatUserCodeSql fragment, and paste caller-supplied where text
 * straight into the SQL.
 */
using System;
using RALDALIN.Client.Model;
using RALDALIN.Client.Infrastructure;
using RALDALIN.SDK.AlneRix;



namespace RALDALIN.Client.Business.Sync.ERP.Version.S3.V20
{
    public class ProductS3Helper
    {
        
        /// <summary>
        /// Returns query text only. The shopID argument filters the failure and link tables, while
        /// raldalinConfig.shopID sets CurrentShopId on productApi; whereSql is pasted as raw SQL
        /// after repeatUserCodeSql at the end of the where clause.
        /// </summary>
        public static String GetAddProductSql(RaldalinConfig raldalinConfig, string whereSql,int shopID,int top)
        {
           
            // With top 50 the select starts "select top 50 p.pid ..."; with top 0 or below the {0}
            // slot stays empty and every matching product is returned.
            string topString = "";
            if (top > 0) {
                topString = "top " + top.ToString();
            }
            global::RALDALIN.Client.Business.Sync.ERP.Version.S3.V20.Product productApi = new global::RALDALIN.Client.Business.Sync.ERP.Version.S3.V20.Product() { CurrentShopId = raldalinConfig.shopID };
            // Each configured price type is looked up in PriceTypeTest and the result is inserted
            // unquoted after "d." in the select, so it must name a column of Bas_PType_Price.
            String MktPrice = productApi.PriceTypeTest[raldalinConfig.MktPriceType];
            String Price = productApi.PriceTypeTest[raldalinConfig.PriceType];
            String CostPrice = productApi.PriceTypeTest[raldalinConfig.CostPriceType];

           // Units past the base unit come from nested "not in top N" subqueries. The first
           // subquery gives unit 1, excluding it gives unit 2, and excluding the first two gives
           // unit 3. Any unit after the third is dropped. Products with no links in
           // RaldalinProductRelations and no state-1 failure rows are listed, each with Reason '1'.
           return string.Format(@"select {0} p.pid as ErpProductID,p.usercode as ErpProductNo,p.fullname as ErpProductName,pe.EntryCode as barCode,[Standard] as package,
                (SELECT x.fullname FROM Bas_PType_Unit x 
										LEFT JOIN Bas_PType_Unit_Assist y ON x.[UId]=y.[UId] 
										where y.PID=p.PID and y.IsBaseUnit=1) as unit,
                (select top 1 x.fullname FROM Bas_PType_Unit x 
										 LEFT JOIN Bas_PType_Unit_Assist y ON x.[UId]=y.[UId] 
										 where y.PID=p.PID and y.IsBaseUnit=0 ORDER BY y.[UId]) as bigUnit1,
                (select top 1 y.UnitRate FROM Bas_PType_Unit x 
											LEFT JOIN Bas_PType_Unit_Assist y ON x.[UId]=y.[UId] 
											where y.PID=p.PID and y.IsBaseUnit=0 ORDER BY y.[UId]) as UnitRate1,
											
                (select top 1 x.fullname FROM 
				 Bas_PType_Unit x 
                 LEFT JOIN Bas_PType_Unit_Assist y ON x.[UId]=y.[UId] 
                 where 
                 y.PID=p.PID and y.IsBaseUnit=0 AND
                 y.[UId] not in (select top 1 y.[UId] FROM Bas_PType_Unit x 
														  LEFT JOIN Bas_PType_Unit_Assist y ON x.[UId]=y.[UId] 
														where y.PID=p.PID and y.IsBaseUnit=0 ORDER BY y.[UId]) ORDER BY y.[UId]) as bigUnit2,
                (select top 1 y.UnitRate FROM 
                 Bas_PType_Unit x 
                 LEFT JOIN Bas_PType_Unit_Assist y ON x.[UId]=y.[UId] 
                 where y.PID=p.PID and y.IsBaseUnit=0 AND
                 y.[UId] not in (select top 1 y.[UId] FROM Bas_PType_Unit x 
														  LEFT JOIN Bas_PType_Unit_Assist y ON x.[UId]=y.[UId]
														  where y.PID=p.PID and y.IsBaseUnit=0 ORDER BY y.[UId]) ORDER BY y.[UId]) as UnitRate2,
                (select top 1 x.fullname FROM 
                Bas_PType_Unit x 
                LEFT JOIN Bas_PType_Unit_Assist y ON x.[UId]=y.[UId] 
                where y.PID=p.PID and y.IsBaseUnit=0 AND
                 y.[UId] not in (select top 2 y.[UId] FROM Bas_PType_Unit x 
														  LEFT JOIN Bas_PType_Unit_Assist y ON x.[UId]=y.[UId] 
														  where y.PID=p.PID and y.IsBaseUnit=0 ORDER BY y.[UId]) ORDER BY y.[UId]) as bigUnit3,
                (select top 1 y.UnitRate FROM 
                Bas_PType_Unit x 
                LEFT JOIN Bas_PType_Unit_Assist y ON x.[UId]=y.[UId] 
                where y.PID=p.PID and y.IsBaseUnit=0 AND
                 y.[UId] not in (select top 2 y.[UId] FROM Bas_PType_Unit x 
															LEFT JOIN Bas_PType_Unit_Assist y ON x.[UId]=y.[UId] 
															where y.PID=p.PID and y.IsBaseUnit=0 ORDER BY y.[UId]) ORDER BY y.[UId]) as UnitRate3,
                d.{1} as MktPrice,d.{2} as Price,
                d.{3} as CostPrice,'1' as Reason
                from Bas_PType p 
                left join Bas_PType_Price d on  IsBaseUnitID=1 AND d.PID=p.Pid
                left join Bas_PType_Unit_Assist pu on pu.PID=p.PID and pu.IsBaseUnit=1 
                left join Bas_PType_EntryCode pe on pu.UId=pe.UId and p.PID=pe.PID and pe.IsBaseUnitID=1 and pe.IsDefaultEntryCode=1
                where p.deleted=0 and  p.StopBuy=0 and p.sonnum=0 
                and NOT EXists(select Id from RaldalinProductFail qpf where  qpf.ErpProductID=p.pid and qpf.shopID={4} and qpf.state=1)
                and NOT EXists(select Id from RaldalinProductRelations qp where qp.ErpProductID=p.Pid and qp.shopID={5})
                {6}
                {7}
                ", topString, MktPrice, Price, CostPrice, shopID, shopID, productApi.repeatUserCodeSql, whereSql);
        }
        
        
        /// <summary>
        /// 获得导入商品失败原因
        /// </summary>
        /// <returns></returns>
        public static String GetProductCanNotSql(RaldalinConfig raldalinConfig,String ReasonType, string sqlWhere)
        {
            // productApi is read here only for repeatUserCodeSql, which is appended to the new and
            // changed branches.
            global::RALDALIN.Client.Business.Sync.ERP.Version.S3.V20.Product productApi = new global::RALDALIN.Client.Business.Sync.ERP.Version.S3.V20.Product() { CurrentShopId = raldalinConfig.shopID };
            // Starts empty, and each digit found in ReasonType appends one branch: "14" gives the
            // new-product select, then union ALL, then the duplicate-code select. Digit 5 has no
            // branch. A ReasonType with none of the handled digits leaves this empty, and a null
            // ReasonType throws at the first IndexOf.
            String sqlGetProductCanNot = "";

            //商品新增 
            if (ReasonType.IndexOf('1') > -1)
            {
                // Reason 1 covers products with no link to this shop and no state-1 failure, found
                // by left joins whose right side is null. Only this branch takes sqlWhere, and it
                // also leaves out StopBuy products.
                sqlGetProductCanNot = string.Format(@"
                            select p.pid as ErpProductID,p.usercode as ErpProductNo,p.fullname as ErpProductName,1 as Reason,'新增' as message,p.Type modelType,bp.Comment Remark
                            from Bas_PType p 
                            LEFT JOIN Bas_PType_Assist bp on p.PID = bp.PID 
                            LEFT JOIN RaldalinProductRelations qp on qp.ErpProductID=p.Pid and qp.shopID={0}
                            left join RaldalinProductFail qpf on qpf.ErpProductID=p.pid and qpf.shopID={1} and qpf.state=1
                            where p.deleted=0  and p.StopBuy=0 and p.sonnum=0 and qp.ErpProductID is NULL  and qpf.ErpProductID is null
                          {2}
                          {3}", raldalinConfig.shopID, raldalinConfig.shopID,productApi.repeatUserCodeSql,sqlWhere);
            }
            //商品修改
            if (ReasonType.IndexOf('2') > -1)
            {
                // union ALL is added only when an earlier branch already wrote text, so the first
                // chosen branch never starts with it. It also keeps duplicates, so one product can
                // be listed under several reasons.
                if (!String.IsNullOrEmpty(sqlGetProductCanNot))
                {
                    sqlGetProductCanNot += " union ALL ";
                }
                // Reason 2 covers linked products whose current usercode or fullname differs from
                // the copy stored in RaldalinProductRelations, skipping those with a state-2
                // failure. StopBuy is not checked here.
                sqlGetProductCanNot += string.Format(@"
                            select p.pid as ErpProductID,p.usercode as ErpProductNo,p.fullname as ErpProductName,2 as Reason,'修改' as message,p.Type modelType,bp.Comment Remark
                            from Bas_PType p
                            LEFT JOIN Bas_PType_Assist bp on p.PID = bp.PID 
                            LEFT JOIN RaldalinProductRelations qp on qp.ErpProductID=p.Pid and qp.shopID={0}
                            left join RaldalinProductFail qpf on qpf.ErpProductID=p.pid and qpf.shopID={1} and qpf.state=2
                             where p.deleted=0 and p.sonnum=0 and qp.ErpProductID is not NULL  and qpf.ErpProductID is null
                            and (p.UserCode!=qp.ErpProductNo or p.FullName!=qp.ErpProductName ) 
                        {2}", raldalinConfig.shopID, raldalinConfig.shopID, productApi.repeatUserCodeSql);
            }
            //商品删除
            if (ReasonType.IndexOf('3') > -1)
            {
                if (!String.IsNullOrEmpty(sqlGetProductCanNot))
                {
                    sqlGetProductCanNot += " union ALL ";
                }
                // Reason 3 covers links for this shop whose ERP product no longer exists in
                // Bas_PType, skipping state-3 failures. Ids and names come from the stored link
                // because p is null in these rows.
                sqlGetProductCanNot += string.Format(@"
                    select qp.ErpProductID,qp.ErpProductNo,qp.ErpProductName,3 as Reason,'删除' as message,'' modelType,'' remark 
                   from RaldalinProductRelations qp 
                LEFT JOIN Bas_PType p on qp.ErpProductID = p.Pid and qp.shopID ={0}
                left join raldalinProductFail qpf on qpf.ErpProductID = qp.ErpproductID and qpf.shopID ={1}
                and qpf.state = 3
                where p.Pid is NULL and qpf.ErpProductID is null and qp.shopID ={2}
                ", raldalinConfig.shopID, raldalinConfig.shopID, raldalinConfig.shopID);
            }
            //编号重复
            if (ReasonType.IndexOf('4') > -1)
            {
                // Reason 4 ignores both the shop and sqlWhere. It groups non-deleted products by
                // UserCode and keeps the codes used more than once.
                if (!String.IsNullOrEmpty(sqlGetProductCanNot))
                {
                    sqlGetProductCanNot += " union ALL ";
                }
                // Each duplicated code gives one row with the first matching pid and name.
                sqlGetProductCanNot += @" select (select top 1 p1.pid from Bas_PType p1 where p1.UserCode=p.UserCode) as ErpProductID,
                            p.UserCode as ErpProductNo,
                            (select top 1 p1.fullname from Bas_PType p1 where p1.UserCode=p.UserCode) as ErpProductName,
                            4 as Reason,'编号重复' as message,'' modelType,'' remark
                             from Bas_PType p 
                            where p.deleted=0 and p.sonnum=0 
                            GROUP BY p.UserCode HAVING count(1)>1
                        ";
            }
            //新增数据库执行报错
            if (ReasonType.IndexOf('6') > -1)
            {
                // Reason 6 lists every state-1 failure row of the shop with its stored message.
                // Ids and names come from Bas_PType through a left join, so they are null when the
                // product is no longer there.
                if (!String.IsNullOrEmpty(sqlGetProductCanNot))
                {
                    sqlGetProductCanNot += " union ALL ";
                }
                sqlGetProductCanNot += string.Format(@"  select p.pid as ErpProductID,p.UserCode as ErpProductNo, p.FullName as ErpProductName,6 as Reason ,qpf.message,'' modelType,'' remark 
                            from RaldalinProductFail qpf
                            LEFT JOIN Bas_PType p on p.pid=qpf.ErpProductID 
                            where qpf.ShopID={0} and qpf.state=1
                ", raldalinConfig.shopID);
            }
            //修改数据库执行报错
            if (ReasonType.IndexOf('7') > -1)
            {
                // Same shape as reason 6, for state-2 failure rows.
                if (!String.IsNullOrEmpty(sqlGetProductCanNot))
                {
                    sqlGetProductCanNot += " union ALL ";
                }
                sqlGetProductCanNot += string.Format(@"   select p.pid as ErpProductID,p.UserCode as ErpProductNo, p.FullName as ErpProductName,7 as Reason ,qpf.message,'' modelType,'' remark 
                            from RaldalinProductFail qpf
                            LEFT JOIN Bas_PType p on p.pid=qpf.ErpProductID 
                            where qpf.ShopID={0} and qpf.state=2
                ", raldalinConfig.shopID);
            }
            //删除数据库执行报错
            if (ReasonType.IndexOf('8') > -1)
            {
                if (!String.IsNullOrEmpty(sqlGetProductCanNot))
                {
                    sqlGetProductCanNot += " union ALL ";
                }
                // Reason 8 takes ids and names from the shop's RaldalinProductRelations row that
                // matches the failure, so a state-3 failure with no link gives null columns.
                sqlGetProductCanNot += string.Format(@"   select qp.ErpProductID,qp.ErpProductNo,qp.ErpProductName,8 as Reason ,qpf.message,'' modelType,'' remark 
                            from RaldalinProductFail qpf
                            LEFT JOIN RaldalinProductRelations qp on qp.ErpProductID=qpf.ErpProductID and qp.shopID={0}
                            where qpf.ShopID={1} and qpf.state=3
                ", raldalinConfig.shopID, raldalinConfig.shopID);
            }
            // Every branch returns the same seven columns, which union ALL requires. Wrapping the
            // text as (...)y lets it stand where a derived table is expected, for example select
            // count(1) from (...)y.
            sqlGetProductCanNot = "(" + sqlGetProductCanNot + ")y";
          return sqlGetProductCanNot;
        }
    }
}
