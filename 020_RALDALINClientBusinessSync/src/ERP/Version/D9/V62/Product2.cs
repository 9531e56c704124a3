/*
 * Builds SQL against the D9 goods tables for one shop and runs it through the caller's IDataBase
 * paging, returning rows mapped to model lists. GetAddProduct takes its select text from
 * ProductD9Helper. GetPtypeList and GetProductCanNot compose their own SQL, and
 * AddRaldalinSyncProduct writes chosen goods into RaldalinProductSelect. Each query method follows
 * the same order: set db.PageSize, pass the SQL to AddSelect as a derived table aliased y, add any
 * filters, then call GetResultToTable with the page index.
 */
using System;
using System.Collections.Generic;
using RALDALIN.Client.Business.Sync.ERP.Interface;
using RALDALIN.Client.Model;
using RALDALIN.Client.Infrastructure.DataBase;
using RALDALIN.Client.Infrastructure.Log;
using RALDALIN.Client.Infrastructure.Extension;
using System.Linq;
using RALDALIN.Client.Infrastructure;

namespace RALDALIN.Client.Business.Sync.ERP.Version.D9.V62
{
   /// <summary>
   /// Overrides the IProduct2 members for this ERP version and keeps no state of its own; all
   /// paging state lives on the IDataBase passed in.
   /// </summary>
   public class Product2 : global::RALDALIN.Client.Business.Sync.ERP.Interface.IProduct2
   {
       /// <summary>
       /// Lists goods that are ready to be added to the shop and appear in qctproductSelect for it,
       /// one page at a time.
       /// </summary>
       public override QueryListResult<RaldalinProductRelations> GetAddProduct(IDataBase db, RaldalinConfig raldalinConfig, int pageIndex, int pageSize)
       {
           new Product().CurrentShopId = raldalinConfig.shopID;
           // The condition starts with "and" because the helper appends it after its own where
           // conditions; p is the BD_Goods alias used in that SQL.
           string sqlWhere = string.Format(@"
                                 and exists(
                                 select ID from qctproductSelect where erpProductId=p.GoodsID and shopId={0}
                                )", raldalinConfig.shopID);
           var returnList = new List<RaldalinProductRelations>();

           // An empty topstr leaves the select without a TOP clause, so paging alone limits the
           // rows.
           string strSql = ProductD9Helper.GetAddProductSql(raldalinConfig.shopID, "", sqlWhere, raldalinConfig);
           int pageCount = 0;
           int totalCount = 0;
           db.PageSize = pageSize;
           // The query is wrapped as the derived table y, so the outer select can only refer to
           // the columns it aliases, here y.ErpProductID.
           db.AddSelect("("+strSql+")y", "y.ErpProductID");
           var resultData = db.GetResultToTable(pageIndex, out pageCount, out totalCount);

           return new QueryListResult<RaldalinProductRelations>
           {
               list = resultData.ToEntitiyList<RaldalinProductRelations>(),
               count = pageCount,
               pagecount = totalCount,
               pageindex = pageIndex,
               pagesize = pageSize
           };
       }


       /// <summary>
       /// Lists goods for picking, with GoodsID, GoodsName and GoodsNo renamed to PtypeID,
       /// PFullName and PUserCode so they map onto PtypeInfo.
       /// </summary>
       public override QueryListResult<PtypeInfo> GetPtypeList(IDataBase db, int shopId, int pageIndex, int pageSize, string pareId, string keyword)
       {
           // When there is no keyword, strWhere stays null, and string.Format writes nothing in
           // its place.
           string strWhere = null;
           if (!keyword.IsNullOrEmpty())
           {
               // Doubling single quotes keeps the keyword inside the literal; for example, a'b
               // becomes like '%a''b%'.
               strWhere = string.Format(" and GoodsName like '%{0}%'", keyword.Replace("'", "''"));
           }

           // Goods already in RaldalinProductSelect for this shop are left out, so nothing can be
           // chosen twice.
           string strSql = string.Format(@"select GoodsID as PtypeID,GoodsName as PFullName,GoodsNo as PUserCode 
                from BD_Goods a 
                where not exists(select erpproductid from RaldalinProductSelect where a.GoodsID = erpProductId and shopId = {0}) {1} ", shopId, strWhere);
           int pageCount = 0;
           int totalCount = 0;
           db.PageSize = pageSize;
           db.AddSelect("(" + strSql + ")y", "y.PtypeID");
           var resultData = db.GetResultToTable(pageIndex, out pageCount, out totalCount);

           return new QueryListResult<PtypeInfo>
           {
               list = resultData.ToEntitiyList<PtypeInfo>(),
               count = pageCount,
               pagecount = totalCount,
               pageindex = pageIndex,
               pagesize = pageSize
           };
       }


       /// <summary>
       /// Lists goods that are pending sync or blocked, tagged with a Reason code. ReasonType is
       /// scanned for the digits 1, 2, 3, 4, 6, 7 and 8, and each digit found adds one select. For
       /// example, "13" yields the add rows union all the delete rows.
       /// </summary>
       public override QueryListResult<RaldalinProductRelations> GetProductCanNot(IDataBase db, RaldalinConfig raldalinConfig, string ErpProductNo, string ErpProductName, string ReasonType, int pageCurrent, int pageSize)
       {
           // sqlWhere drops goods whose GoodsNo is shared by another active row (Del=0, Stt=1) and
           // is used by reasons 1 and 2. sqlWhere2 keeps only goods listed in qctproductSelect for
           // the shop and is used by reasons 1 and 4.
           string sqlWhere = " and not EXISTS (select GoodsNo as num from BD_Goods p1 where p1.Del=0 and p1.Stt=1 and p1.GoodsNo=p.GoodsNo  and p1.GoodsID!=p.GoodsID) ";
           string sqlWhere2 = string.Format(@"and exists(
                                 select ID from qctproductSelect where erpProductId = p.GoodsID  and shopId ={0}
                                )", raldalinConfig.shopID);
           string sqlall = "";
           if (ReasonType.IndexOf('1') > -1)
           {

               // Reason 1 covers active goods with no relation row for the shop and no state-1
               // failure row, so they still need adding.
               sqlall = string.Format(@"
                            select p.GoodsID as ErpProductID,p.GoodsNo as ErpProductNo,p.GoodsName as ErpProductName,1 as Reason,'新增' as message
                            from BD_Goods p 
                            LEFT JOIN RaldalinProductRelations qp on qp.ErpProductID=p.GoodsID and qp.shopID={0}
                            left join RaldalinProductFail qpf on qpf.ErpProductID=p.GoodsID and qpf.shopID={1} and qpf.state=1
                            where p.Del=0 and p.Stt=1 and qp.ErpProductID is NULL  and qpf.ErpProductID is null
                          {2}
                          {3}", raldalinConfig.shopID, raldalinConfig.shopID, sqlWhere, sqlWhere2);

           }
           // Every branch after the first puts "union ALL" in front of its select only when
           // earlier text exists, so the combined query never starts with a union.
           if (ReasonType.IndexOf('2') > -1)
           {
               if (!String.IsNullOrEmpty(sqlall))
               {

                   sqlall += " union ALL ";
               }
               // Reason 2 covers goods already related to the shop whose current number or name
               // differs from the values stored on the relation row, excluding those with a
               // state-2 failure.
               sqlall += string.Format(
                            @"
                            select p.GoodsID as ErpProductID,p.GoodsNo as ErpProductNo,p.GoodsName as ErpProductName,2 as Reason,'修改' as message
                            from BD_Goods p LEFT JOIN RaldalinProductRelations qp on qp.ErpProductID=p.GoodsID and qp.shopID={0}
                            left join RaldalinProductFail qpf on qpf.ErpProductID=p.GoodsID and qpf.shopID={1} and qpf.state=2
                             where p.Del=0 and p.Stt=1 and qp.ErpProductID is not NULL  and qpf.ErpProductID is null
                            and (p.GoodsNo!=qp.ErpProductNo or p.GoodsName!=qp.ErpProductName) 
                        {2}"
                       , raldalinConfig.shopID, raldalinConfig.shopID, sqlWhere);
           }
           if (ReasonType.IndexOf('3') > -1)
           {
               if (!String.IsNullOrEmpty(sqlall))
               {
                   sqlall += " union ALL ";
               }
               // Reason 3 covers relation rows for the shop whose GoodsID has no BD_Goods row at
               // all, excluding those with a state-3 failure. Its columns come from the relation
               // row because the goods row is missing.
               sqlall += string.Format(@"
                    select qp.ErpProductID,qp.ErpProductNo,qp.ErpProductName,3 as Reason,'删除' as message
                   from RaldalinProductRelations qp LEFT JOIN BD_Goods p on qp.ErpProductID = p.GoodsID and qp.shopID ={0}
                left join raldalinProductFail qpf on qpf.ErpProductID = qp.ErpproductID and qpf.shopID ={1}
                and qpf.state = 3
                where p.GoodsID is NULL and qpf.ErpProductID is null and qp.shopID ={2}"
                     , raldalinConfig.shopID, raldalinConfig.shopID, raldalinConfig.shopID);
           }
           if (ReasonType.IndexOf('4') > -1)
           {
               if (!String.IsNullOrEmpty(sqlall))
               {

                   sqlall += " union ALL ";
               }
               // Reason 4 returns one row per GoodsNo held by more than one active selected goods
               // row. The id and name come from a top 1 subselect that matches on GoodsNo alone
               // and has no ordering.
               sqlall += @" select (select top 1 p1.GoodsID from BD_Goods p1 where p1.GoodsNo=p.GoodsNo) as ErpProductID,
                            p.GoodsNo as ErpProductNo,
                            (select top 1 p1.GoodsName from BD_Goods p1 where p1.GoodsNo=p.GoodsNo) as ErpProductName,
                            4 as Reason,'编号重复' as message
                             from BD_Goods p 
                            where p.Del=0 and p.Stt=1 
                            " + sqlWhere2 + @"
                            GROUP BY p.GoodsNo HAVING count(1)>1
                        ";
           }

           if (ReasonType.IndexOf('6') > -1)
           {
               if (!String.IsNullOrEmpty(sqlall))
               {
                   sqlall += " union ALL ";
               }
               // Reasons 6, 7 and 8 list failure rows of state 1, 2 and 3 with their stored
               // message. For 6 and 7, the number and name come from BD_Goods and are null if the
               // goods row is gone.
               sqlall += string.Format(@"  select p.GoodsID as ErpProductID,p.GoodsNo as ErpProductNo, p.GoodsName as ErpProductName,6 as Reason ,qpf.message 
                            from RaldalinProductFail qpf
                            LEFT JOIN BD_Goods p on p.GoodsID=qpf.ErpProductID 
                            where qpf.ShopID={0} and qpf.state=1
                ", raldalinConfig.shopID);
           }

           if (ReasonType.IndexOf('7') > -1)
           {
               if (!String.IsNullOrEmpty(sqlall))
               {
                   sqlall += " union ALL ";
               }
               sqlall += string.Format(@"   select p.GoodsID as ErpProductID,p.GoodsNo as ErpProductNo, p.GoodsName as ErpProductName,7 as Reason ,qpf.message 
                            from RaldalinProductFail qpf
                            LEFT JOIN BD_Goods p on p.GoodsID=qpf.ErpProductID 
                            where qpf.ShopID={0} and qpf.state=2
                ", raldalinConfig.shopID);
           }
           if (ReasonType.IndexOf('8') > -1)
           {
               if (!String.IsNullOrEmpty(sqlall))
               {
                   sqlall += " union ALL ";
               }
               // Reason 8 reads number and name from the shop's relation row, because reason-3
               // goods no longer exist in BD_Goods.
               sqlall += string.Format(@"   select qp.ErpProductID,qp.ErpProductNo,qp.ErpProductName,8 as Reason ,qpf.message 
                            from RaldalinProductFail qpf
                            LEFT JOIN RaldalinProductRelations qp on qp.ErpProductID=qpf.ErpProductID and qp.shopID={0}
                            where qpf.ShopID={1} and qpf.state=3
                ", raldalinConfig.shopID, raldalinConfig.shopID);
           }

           // Wrapping the union as y lets the paging and the filters below address every branch
           // through the same column names.
           sqlall = "(" + sqlall + ")y";


           List<RaldalinProductRelations> returnList = new List<RaldalinProductRelations>();
           db.PageSize = pageSize;
           db.AddSelect(sqlall, "y.ErpProductID");
           // The number and name filters are added after AddSelect and apply to y, so they narrow
           // all reasons at once.
           if (!string.IsNullOrEmpty(ErpProductNo))
           {

               db.AddWhereByTextBox("y.ErpProductNo", ErpProductNo, QueryOperator.Like);
           }
           if (!string.IsNullOrEmpty(ErpProductName))
           {
               db.AddWhereByTextBox("y.ErpProductName", ErpProductName, QueryOperator.Like);
           }
           int pageCount;
           int totalCount = 0;
           var tablemeda = db.GetResultToTable(pageCurrent, out totalCount, out pageCount);

           returnList = tablemeda.ToEntitiyList<RaldalinProductRelations>();


           return new Model.QueryListResult<RaldalinProductRelations>
           {
               list = returnList,
               pagecount = pageCount,
               count = totalCount,
               pageindex = pageCurrent,
               pagesize = pageSize
           };
       }


       /// <summary>
       /// Returns false without touching the database when pIds is blank or yields no ids;
       /// otherwise it returns the result of ExecSQL.
       /// </summary>
       public override bool AddRaldalinSyncProduct(IDataBase db, int shopId, string pIds)
       {
           if (string.IsNullOrWhiteSpace(pIds))
           {
               return false;
           }

           // The ids are parsed to Int64 and joined again with commas, so only numeric values
           // reach the IN list; for example, ids 12 and 15 give in (12,15).
           List<Int64> goodsIds = pIds.ToInt64List();
           if (goodsIds == null || !goodsIds.Any())
           {
               return false;
           }

           // Number and name are copied from BD_Goods at insert time. Ids with no goods row insert
           // nothing, and an id repeated in the IN list still selects its row once.
           string insertSql = string.Format("insert into RaldalinProductSelect (erpProductId, erpProductNo, ErpProductName, shopId)  select GoodsID, GoodsNo, GoodsName,{0} from BD_Goods where GoodsID in ({1});", shopId, goodsIds.ToJoinString(','));

           return db.ExecSQL(insertSql);
       }
   }
}
