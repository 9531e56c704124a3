/*
 * Provides V50 queries that compare ERP products with their stored relations for a shop, mapping
 * each row to RaldalinProductRelations. GetAddProduct and GetProductCanNot take their SQL from the
 * ProductS3Helper V50 builders, while GetUpdateProduct builds its own query inline. The paged
 * query also relies on state set on the db object (PageSize and the added conditions) before
 * GetResultToTable runs.
 */
using RALDALIN.Client.Infrastructure;
using RALDALIN.Client.Infrastructure.DataBase;
using RALDALIN.Client.Infrastructure.Log;
using RALDALIN.Client.Infrastructure.Extension;
using RALDALIN.Client.Model;
using RALDALIN.Msg.Push;
using RALDALIN.SDK;
using System;
using System.Collections.Generic;

namespace RALDALIN.Client.Business.Sync.ERP.Version.S3.V50
{
    public class Product : V20.Product
    {
        /// <summary>
        /// Runs the helper's add-product SQL with an empty extra condition and returns every row it
        /// yields; shopID and top are handed to the helper unchanged.
        /// </summary>
        public override List<RaldalinProductRelations> GetAddProduct(IDataBase db, RaldalinConfig raldalinConfig, int shopID, int top = 0)
        {
            string sql = ProductS3Helper.GetAddProductSql_V50(raldalinConfig, "", shopID, top);


            return db.GetEntityList<RaldalinProductRelations>(sql);
        }

        public override List<RaldalinProductRelations> GetProductCanNot(IDataBase db, RaldalinConfig raldalinConfig, string ErpProductNo, string ErpProductName, string ReasonType, int shopID, int pageCurrent, int pageSize, out int rowCount)
        {
            List<RaldalinProductRelations> returnRes = new List<RaldalinProductRelations>();


            // The db object accumulates paging and filter state, so PageSize and every condition
            // must be in place before GetResultToTable runs the assembled query for pageCurrent.
            db.PageSize = pageSize;
            int pageCount;
            string sql = ProductS3Helper.GetProductCanNotSql_V50(raldalinConfig, ReasonType);
            // The helper's SQL is registered with y.ErpProductID as the key column, and the
            // filters below address its columns through the alias y.
            db.AddSelect(sql, "y.ErpProductID");
            db.AddInWhere("y.Reason", ReasonType);
            db.AddWhereByTextBox("y.ErpProductNo", ErpProductNo);
            db.AddWhereByTextBox("y.ErpProductName", ErpProductName);

            // Only the requested page is mapped to entities; rowCount is passed out to the caller
            // and the page count is dropped.
            return db.GetResultToTable(pageCurrent, out rowCount, out pageCount).ToEntitiyList<RaldalinProductRelations>();
        }

        public override List<RaldalinProductRelations> GetUpdateProduct(IDataBase db, RaldalinConfig raldalinConfig, int shopID, int top = 0)
        {
            // A non-zero top limits the result: top = 50 makes the query start "select top 50
            // qp.EcShopProductID". With 0, topString stays empty and every match is returned.
            string topString = "";
            if (top != 0)
            {
                topString = "top " + top;
            }



            List<RaldalinProductRelations> returnRes = new List<RaldalinProductRelations>();

            // PriceTypeTest turns each configured price type into a Bas_PType_Price column name,
            // which is spliced into d.{1}, d.{2} and d.{3} to give MktPrice, Price and CostPrice
            // from the base-unit price row.
            string MktPriceType = PriceTypeTest[raldalinConfig.MktPriceType];
            string PriceType = PriceTypeTest[raldalinConfig.PriceType];
            string CostPriceType = PriceTypeTest[raldalinConfig.CostPriceType];

            // Takes the base unit name and up to three non-base units ordered by UId, each with
            // its rate; bigUnit2 skips the first and bigUnit3 the first two. For non-base UIds 4,
            // 7 and 9 this gives 4, 7 and 9. With one non-base unit, bigUnit2, bigUnit3 and their
            // rates are NULL. Both {4} and {5} get the same shopID, and repeatUserCodeSql is
            // appended verbatim after the where clause.
            string sql = string.Format(@"select {0} qp.EcShopProductID,qp.EcShopSkuID,p.pid as ErpProductID,p.usercode as ErpProductNo,p.fullname as ErpProductName,pe.EntryCode as barCode,[Standard] package,p.Type modelType,
           (SELECT x.fullname FROM Bas_PType_Unit x 
										LEFT JOIN Bas_PType_Unit_Assist y ON x.[UId]=y.[UId] 
										where y.PID=p.PID and y.IsBaseUnit=1) as unit,
                (select top 1 x.fullname FROM Bas_PType_Unit x 
										 LEFT JOIN Bas_PType_Unit_Assist y ON x.[UId]=y.[UId] 
										 where y.PID=p.PID and y.IsBaseUnit=0 order by y.[UId]) as bigUnit1,
                (select top 1 y.UnitRate FROM Bas_PType_Unit x 
											LEFT JOIN Bas_PType_Unit_Assist y ON x.[UId]=y.[UId] 
											where y.PID=p.PID and y.IsBaseUnit=0 order by y.[UId]) as UnitRate1,
											
                (select top 1 x.fullname FROM 
				 Bas_PType_Unit x 
                 LEFT JOIN Bas_PType_Unit_Assist y ON x.[UId]=y.[UId] 
                 where 
                 y.PID=p.PID and y.IsBaseUnit=0 AND
                 y.[UId] not in (select top 1 y.[UId] FROM Bas_PType_Unit x 
													  LEFT JOIN Bas_PType_Unit_Assist y ON x.[UId]=y.[UId] 
														where y.PID=p.PID and y.IsBaseUnit=0 order by y.[UId]) order by y.[UId]) as bigUnit2,
                (select top 1 y.UnitRate FROM 
                 Bas_PType_Unit x 
                 LEFT JOIN Bas_PType_Unit_Assist y ON x.[UId]=y.[UId] 
                 where y.PID=p.PID and y.IsBaseUnit=0 AND
                 y.[UId] not in (select top 1 y.[UId] FROM Bas_PType_Unit x 
													   LEFT JOIN Bas_PType_Unit_Assist y ON x.[UId]=y.[UId]
													   where y.PID=p.PID and y.IsBaseUnit=0 order by y.[UId]) order by y.[UId]) as UnitRate2,
                (select top 1 x.fullname FROM 
                Bas_PType_Unit x 
                LEFT JOIN Bas_PType_Unit_Assist y ON x.[UId]=y.[UId] 
                where y.PID=p.PID and y.IsBaseUnit=0 AND
                 y.[UId] not in (select top 2 y.[UId] FROM Bas_PType_Unit x 
													  LEFT JOIN Bas_PType_Unit_Assist y ON x.[UId]=y.[UId] 
													  where y.PID=p.PID and y.IsBaseUnit=0 order by y.[UId]) order by y.[UId]) as bigUnit3,
                (select top 1 y.UnitRate FROM 
                Bas_PType_Unit x 
                LEFT JOIN Bas_PType_Unit_Assist y ON x.[UId]=y.[UId] 
                where y.PID=p.PID and y.IsBaseUnit=0 AND
                 y.[UId] not in (select top 2 y.[UId] FROM Bas_PType_Unit x 
													LEFT JOIN Bas_PType_Unit_Assist y ON x.[UId]=y.[UId] 
													where y.PID=p.PID and y.IsBaseUnit=0 order by y.[UId]) order by y.[UId]) as UnitRate3,           
            d.{1} as MktPrice,d.{2} as Price,
            d.{3} as CostPrice,'2' as Reason,CONVERT(int,isnull(p.IfUseGoodsNum,0)) as IsEnableBatch,p.UsefulLifeDay as ValidityDay,p.ValidDays as nearValidityDay,
            CONVERT(int,isnull(p.IfSerial,0)) as IsEnableSerial,p.Type modelType,
             p.ParId as ErpCategoryId,
			(select fullname from Bas_PType where typeid=p.ParId and Level<>0) as ErpCategoryName,DATEDIFF(ss, '1970-01-01',ISNULL(LastUpdateTime, CreateDate)) as ProductUpdateTime,
            b.UserCode as SupplierCode,b.FullName as SupplierName
            from Bas_PType p
            left join Bas_PType_Unit_Assist pu on pu.PID=p.PID and pu.IsBaseUnit=1 
            left join Bas_PType_EntryCode pe on pu.UId=pe.UId and p.PID=pe.PID and pe.IsBaseUnitID=1 and pe.IsDefaultEntryCode=1
            LEFT JOIN RaldalinProductRelations qp on qp.ErpProductID=p.Pid and qp.shopID={4}
            left join Bas_PType_Price d on  d.IsBaseUnitID=1 AND d.PID=p.Pid
            left join Bas_BType b on b.BID=p.BID
            where p.deleted=0 and p.sonnum=0 and qp.ErpProductID=p.Pid 
            and DATEDIFF(ss, '1970-01-01',ISNULL(LastUpdateTime, CreateDate))!=qp.ProductUpdateTime 
            and NOT EXists(select Id from RaldalinProductFail qpf where  qpf.ErpProductID=p.pid and qpf.shopID={5} and qpf.state=2)
            {6}", topString,
                MktPriceType, PriceType, CostPriceType, shopID, shopID, repeatUserCodeSql);
            // Rows are live leaf products (deleted=0, sonnum=0) that already have a relation for
            // this shop and no state-2 failure. Their update time, in seconds since 1970-01-01
            // from LastUpdateTime or else CreateDate, must differ from qp.ProductUpdateTime. A
            // stored NULL time fails the != test, so that product is skipped. Every row carries
            // Reason '2'.
            returnRes = db.GetEntityList<RaldalinProductRelations>(sql);


            return returnRes;
        }
    }
}
