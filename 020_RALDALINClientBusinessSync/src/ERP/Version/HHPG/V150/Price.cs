/*
 * Reads and writes channel price data against a PostgreSQL database, overriding the V133 price
 * logic with queries over the ERP product, unit and price tables and the Raldalin relation tables.
 * Each method first registers its parameters on the shared IDataBase. It then either wraps its SQL
 * as a derived table "y" for paged reading through AddSelect and GetResultToTable, or calls a
 * stored procedure. The shop's price relations from RaldalinDal.GetPriceRelations set the price
 * slots: the relation at position i maps to column PrePrice{i+1}. GetUnSyncPreSalePrice,
 * SetRaldalinProductPrice and GetSyncPreSalePrice all rely on that same ordering.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using RALDALIN.Client.Infrastructure.DataBase;
using RALDALIN.Client.Business.Sync.RALDALIN;
using RALDALIN.Client.Model;
using RALDALIN.Client.Model.Price;

using RALDALIN.Client.Infrastructure;
using RALDALIN.Client.Infrastructure.Extension;
using System.Data;
using RALDALIN.Client.Business.Sync.ERP.Version.HH;
using RALDALIN.Client.Model.QueryParam;

namespace RALDALIN.Client.Business.Sync.ERP.Version.HHPG.V150
{
    public class Price : global::RALDALIN.Client.Business.Sync.ERP.Version.HH.V133.Price
    {

        protected override string GetProductWhereByDcWhere(IDataBase db, Dictionary<string, string> dicWhere)
        {
            string strlike = "";
            if (dicWhere != null)
            {
                if (dicWhere.ContainsKey("ErpProductNo") && !string.IsNullOrWhiteSpace(dicWhere["ErpProductNo"]))
                {
                    db.AddInParam("ErpProductNo", "%" + dicWhere["ErpProductNo"] + "%");
                    strlike += " AND p.pusercode like @ErpProductNo ";
                }

                if (dicWhere.ContainsKey("ErpProductName") && !string.IsNullOrWhiteSpace(dicWhere["ErpProductName"]))
                {
                    db.AddInParam("ErpProductName", "%" + dicWhere["ErpProductName"] + "%");
                    strlike += " AND p.pfullname like @ErpProductName";
                }

                if (dicWhere.ContainsKey("State") && !string.IsNullOrWhiteSpace(dicWhere["State"]))
                {
                    // A State value that does not convert becomes 0 rather than failing.
                    db.AddInParam("State", dicWhere["State"].ToInt32IfNull(0));
                    strlike += " AND qbp.state = @State";
                }
            }
            return strlike;
        }

        /// <summary>
        /// 获取渠道中的价格
        /// </summary>
        public override List<RaldalinProductRelations> GetProductPrice(IDataBase db, RaldalinConfig cfg, Dictionary<string, string> dicWhere, int pageIndex, int pageSize, out int rowCount, out int pageCount)
        {
            string strlike = GetProductWhereByDcWhere(db, dicWhere);


            // The shop ID is inlined three times. The WHERE clause repeats the relation join
            // condition, so only base prices with both an ERP product (deleted=0, psonnum=0) and a
            // relation for this shop come back.
            string strSql = string.Format(@"
                select  p.prec as ErpProductID,p.pusercode as ErpProductNo,p.pfullname as ErpProductName,qp.EcShopSkuNo,qp.EcShopSkuName,
                qbp.Price,qbp.MktPrice,qbp.CostPrice,qbp.unit,qbp.unitId,qbp.remark
                from raldalinProductBasePrice qbp
                left join ptype p on p.prec=qbp.erpProductId::int  and qbp.shopId={0}
                LEFT JOIN RaldalinProductRelations qp on qp.ErpProductID::int=p.prec and qbp.EcShopSkuID=qp.EcShopSkuID::int and qp.shopID={1}
                where p.deleted=0 and p.psonnum=0 and qp.ErpProductID::int=p.prec and qp.shopID={2}
                {3}
                ", cfg.shopID, cfg.shopID, cfg.shopID, strlike);
            // Wrapping the query as derived table y lets the paging layer key on y.ErpProductID;
            // rowCount and pageCount come back from GetResultToTable.
            db.AddSelect("(" + strSql + ") y", "y.ErpProductID");
            db.PageSize = pageSize;
            return db.GetResultToTable(pageIndex, out rowCount, out pageCount).ToEntitiyList<RaldalinProductRelations>();
        }

        public override List<RaldalinProductRelations> GetUnSyncProductPrice(IDataBase db, RaldalinConfig cfg, Dictionary<string, string> dicWhere, int pageIndex, int pageSize, out int rowCount, out int pageCount)
        {
            Product pdal = new Product();
            // The shop ID is set on the Product helper before the two price-field lookups, whose
            // PriceTypeId values go to the procedure.
            pdal.CurrentShopId = cfg.shopID;
            PriceFieldConfig fieldConfig = pdal.GetPriceFieldConfigByRaldalinIndex(db, cfg.PriceType);
            PriceFieldConfig mktPriceFieldConfig = pdal.GetPriceFieldConfigByRaldalinIndex(db, cfg.MktPriceType);
            // An unconvertible CostPriceType falls back to OutSync.
            ECostPriceType costPriceType = cfg.CostPriceType.ToEnum<ECostPriceType>(ECostPriceType.OutSync);

            string ErpProductNo = "";
            string ErpProductName = "";
            string State = "";
            // TryGetValue sets its out variable to null when the key is missing, so absent filters
            // reach the procedure as null, while a null or empty dictionary leaves them as "".
            if (dicWhere != null && dicWhere.Any())
            {
                dicWhere.TryGetValue("ErpProductNo", out ErpProductNo);
                dicWhere.TryGetValue("ErpProductName", out ErpProductName);
                dicWhere.TryGetValue("State", out State);

            }

            db.AddInParam("p_shopId", cfg.shopID);
            db.AddInParam("p_PriceField", fieldConfig.PriceTypeId);
            db.AddInParam("p_MktPriceField", mktPriceFieldConfig.PriceTypeId);
            db.AddInParam("p_costPriceType", costPriceType.ToString());
            db.AddInParam("p_ErpProductNo", ErpProductNo);
            db.AddInParam("p_ErpProductName", ErpProductName);
            db.AddInParam("p_State", State);
            db.AddInParam("p_pageIndex", pageIndex);
            db.AddInParam("p_pageSize", pageSize);

            // Filtering and paging happen inside the procedure; only pageCount is computed here,
            // from the returned rowCount and pageSize.
            List<RaldalinProductRelations> modes = db.GetDataTableByProc("raldalin_get_un_sync_product_price").ToEntitiyListForPgSql<RaldalinProductRelations>(out rowCount);
            pageCount = pageHelper.getPageCount(rowCount, pageSize);
            return modes;
        }

        /// <summary>
        /// Returns one row per product unit and SKU relation, with one pivoted column per mapped
        /// price type. It keeps only rows whose latest ERP price time differs from the stored one.
        /// If the shop has no price relations, it returns null with rowCount 0.
        /// </summary>
        public override DataTable GetUnSyncPreSalePrice(IDataBase db, RaldalinConfig cfg, string ErpProductNo, string ErpProductName, int pageCurrent, int pageSize, out int rowCount)
        {
            rowCount = 0;
            string LikeWhere = "";
            string sqlRight = "Xwprice.ptypeID,Xwprice.UnitId,COALESCE(Xwprice.RaldalinUpdateTime,-1) as RaldalinUpdateTime";
            RaldalinDal qctdal = new RaldalinDal();
            List<RaldalinPriceRelations> list = qctdal.GetPriceRelations(db, cfg.shopID);

            if (list == null || list.Count == 0)
            {
                return null;
            }

            for (int i = 0; i < list.Count; i++)
            {
                RaldalinPriceRelations q = list[i];
                // Stored codes carry an F prefix; stripping it leaves the ERP type ID. This
                // changes the list entries in place.
                q.ErpPriceCode = q.ErpPriceCode.Replace("F", "");
                q.ErpPriceCode = q.ErpPriceCode.Replace("f", "");

                // Example: code "F5" becomes "5", giving the inner column "COALESCE(SUM(CASE
                // xpp.PRTypeId WHEN '5' THEN xpp.Price END),0) AS F5" and the outer column
                // "COALESCE(Xwprice.F5,0) as F5".
                LikeWhere += string.Format(",COALESCE(SUM(CASE xpp.PRTypeId WHEN '{0}' THEN xpp.Price END),0) AS F{0}", q.ErpPriceCode);
                sqlRight += ",COALESCE(Xwprice.F" + q.ErpPriceCode + ",0) as F" + q.ErpPriceCode;
            }



            // A row is out of sync when the times differ, when no stored price row exists, or when
            // ERP has no prices but a stored time above -1 exists. The third case is needed
            // because <> against NULL never matches.
            string wherecommand = @" AND (
                                Xwprice.RaldalinUpdateTime<>qpp.RaldalinUpdateTime
                                or qpp.ID is NULL 
                                or (Xwprice.RaldalinUpdateTime is null and qpp.RaldalinUpdateTime > -1)
                            )";
            if (!string.IsNullOrEmpty(ErpProductName))
            {
                wherecommand += " AND  qpr.ErpProductName like @ErpProductName ";
                db.AddInParam("ErpProductName", "%" + ErpProductName + "%");
            }
            if (!string.IsNullOrEmpty(ErpProductNo))
            {
                wherecommand += " AND  qpr.ErpProductNo like @ErpProductNo ";
                db.AddInParam("ErpProductNo", "%" + ErpProductNo + "%");
            }



            // Slot {3} places the pivot sums inside the grouped subquery, whose update time is the
            // newest updatedt in epoch seconds. Slot {0} then selects them with 0 and -1 defaults.
            string sqlDataByErp = string.Format(@"
            select 
                qpp.ID, 
                qpr.ErpProductNo,
                p.prec as ErpProductID,
                qpr.shopID,
                qpr.ErpProductName,
                qpr.ID as ProductRelationsID,
                qpr.EcshopSkuID,qpr.EcShopSkuName,qpr.EcShopSkuNo,
                pu.Unit1 as erpunit,
                pu.Ordid as erpunitId,
                {0}
            from ptype p
            inner join xw_PtypeUnit pu on p.ptypeid=pu.ptypeid
            inner join RaldalinProductRelations qpr on qpr.ErpProductID::int=p.prec and qpr.shopId={1}
            LEFT JOIN RaldalinProductPrice qpp on qpp.ErpProductId::int=p.prec and pu.Ordid=qpp.ErpUnitId::int and qpp.EcshopSkuId=qpr.EcshopSkuId::int and qpp.shopId={2}
            LEFT JOIN(
                select 
                    xpp.ptypeID,
                    xpp.UnitId,
                    CAST(EXTRACT(EPOCH FROM CAST(MAX(updatedt) as TIMESTAMPTZ)) as bigint) as RaldalinUpdateTime 
                    {3}
                from xw_P_PtypePrice xpp 
                GROUP BY xpp.PTypeId,xpp.UnitId
            ) Xwprice on p.ptypeid=Xwprice.ptypeID and Xwprice.UnitId=pu.Ordid
            WHERE p.deleted=0 and p.psonnum=0
            {4}
            ", sqlRight, cfg.shopID, cfg.shopID, LikeWhere, wherecommand);

            db.AddSelect("(" + sqlDataByErp + ") y", "y.Id");
            // Oldest update times come first, so rows without ERP prices (-1) lead. The page count
            // is discarded.
            db.SortColumnNames = "y.RaldalinUpdateTime asc";
            db.PageSize = pageSize;
            int pageCount = 0;
            return db.GetResultToTable(pageCurrent, out rowCount, out pageCount);
        }

        /// <summary>
        /// 获取预售价格映射关系表的方法
        /// </summary>
        public override List<RaldalinPriceRelations> GetRaldalinPriceRelations(IDataBase db, string keyWord, string RelationsType, int shopID, int pageCurrent, int pageSize, out int rowCount)
        {
            // Without a shop setting, or with a blank one, at most 7 price types are listed.
            int priceNum = 7;
            RaldalinExtConfig ext = new RaldalinDal().GetRaldalinExtConfig(db, shopID, EnumIdentification.PRESALEPRICENUM.ToString());
            if (ext != null)
            {
                priceNum = ext.KeyValue.ToInt32IfNullOrEmpty(7);
            }

            // Lists visible ERP price types chosen by the name pattern, a fixed type ID or
            // IsSystem=0, ordered by PRTypeId and capped at priceNum before the join. ErpPriceCode
            // is rebuilt as 'F'||PRTypeId to match the stored relation codes.
            string sqlPriceType = string.Format("select qp.ID,0 as ErpPriceID,'F'||p.PRTypeId as ErpPriceCode,p.PRName as ErpPriceOldName,\r\n            p.PRDisName as ErpPriceNewName,qp.EcshopPriceID,qp.EcshopPriceName,qp.CreateTime\r\n            from (select * from xw_P_PriceType  where IsVisible=1 and (PRName like '预设售价%' or PRTypeId in ('0013') or IsSystem=0) order by PRTypeId asc limit {0})p \r\n            LEFT JOIN RaldalinPriceRelations qp on 'F'||p.PRTypeId=qp.ErpPriceCode and qp.shopID={1}\r\n            where 1=1", priceNum, shopID);
            // "1" keeps mapped types only and "2" keeps unmapped ones; any other value applies no
            // filter.
            if (RelationsType == "1")
            {
                sqlPriceType += " and qp.ID is not null";
            }
            else if (RelationsType == "2")
            {
                sqlPriceType += " and qp.ID is null";
            }

            if (!string.IsNullOrEmpty(keyWord))
            {
                db.AddInParam("keyWord", "%" + keyWord + "%");
                // One keyword matches the ERP display name, the ERP name or the channel price
                // name.
                sqlPriceType += " and (p.PRDisName like @keyWord or p.PRName like @keyWord or qp.EcshopPriceName like @keyWord)";
            }


            db.AddSelect("(" + sqlPriceType + ") y", "y.ErpPriceCode");
            db.PageSize = pageSize;
            int pageCount = 0;
            return db.GetResultToTable(pageCurrent, out rowCount, out pageCount).ToEntitiyList<RaldalinPriceRelations>();
        }

        /// <summary>
        /// 写入渠道商品价格方法
        /// </summary>
        public override bool SetRaldalinProductPrice(IDataBase db, DataRow dr)
        {
            RaldalinDal qctdal = new RaldalinDal();

            // Without price relations for the row's shop, nothing is written and false is
            // returned.
            List<RaldalinPriceRelations> list = qctdal.GetPriceRelations(db, dr["shopID"].ToInt32IfNull(0));

            if (list == null || list.Count == 0)
            {
                return false;
            }

            // An ID of 0 means insert. An update locates its row by product, unit, shop and SKU,
            // not by ID.
            bool isAdd = dr["ID"].ToInt32IfNull(0) == 0;//判断是否是新增
            string commandFileds = "";
            string commandValues = "";
            //预售价个数
            int priceNum = 7;
            RaldalinExtConfig ext = new RaldalinDal().GetRaldalinExtConfig(db, dr["shopID"].ToInt32IfNull(0), EnumIdentification.PRESALEPRICENUM.ToString());
            if (ext != null)
            {
                priceNum = ext.KeyValue.ToInt32IfNullOrEmpty(7);
            }

            db.AddInParam("ID", dr["ID"]);
            db.AddInParam("ProductRelationsID", dr["ProductRelationsID"]);
            db.AddInParam("ErpProductId", dr["ErpProductID"]);
            db.AddInParam("EcshopSkuId", dr["EcshopSkuId"].ToInt32IfNull(0));
            // The unit ID is passed as text, matching the ::int casts used when this table is
            // read.
            db.AddInParam("ErpUnitId", dr["ErpUnitId"].ToString());
            db.AddInParam("ErpUnit", dr["ErpUnit"]);
            db.AddInParam("shopId", dr["shopId"]);
            db.AddInParam("RaldalinUpdateTime", dr["RaldalinUpdateTime"]);

            for (int i = 0, count = list.Count; i < count; i++)
            {
                RaldalinPriceRelations q = list[i];
                q.ErpPriceCode = q.ErpPriceCode.Replace("F", "");
                q.ErpPriceCode = q.ErpPriceCode.Replace("f", "");


                // Example: with priceNum 2 and relations F1, F2 and F3, an insert gets
                // ",PrePrice1,PrePrice2" and ",@PrePrice1,@PrePrice2". An update gets
                // ",PrePrice1=@PrePrice1,PrePrice2=@PrePrice2", and PrePrice3 is left untouched.
                string key = string.Format("PrePrice{0}", i + 1);
                string erpField = string.Format("F{0}", q.ErpPriceCode);


                if ((i + 1) <= priceNum)
                {
                    // The row must carry an F{code} column for every mapped type, as
                    // GetUnSyncPreSalePrice produces; DataRow throws on an unknown column name.
                    object val = dr[erpField];

                    db.AddInParam(key, val);
                    if (isAdd)
                    {
                        commandFileds += "," + key;
                        commandValues += ",@" + key;
                    }
                    else
                    {
                        commandFileds += string.Format(",{0}=@{0}", key);
                    }
                }

            }

            string sqlUpdate = "";
            // The slot fragments start with a comma so they append to the fixed column lists; with
            // no slots they are empty.
            if (isAdd)
            {
                //新增
                sqlUpdate = string.Format("INSERT INTO RaldalinProductPrice(shopId,ProductRelationsID,ErpProductId,ErpUnitId,ErpUnit,RaldalinUpdateTime,EcshopSkuId {0}) VALUES(@shopId,@ProductRelationsID,@ErpProductId,@ErpUnitId,@ErpUnit,@RaldalinUpdateTime,@EcshopSkuId {1}); ", commandFileds, commandValues);

            }
            else
            {
                //更新
                sqlUpdate = string.Format("update RaldalinProductPrice set shopId=@shopId,ProductRelationsID=@ProductRelationsID,ErpProductId=@ErpProductId,ErpUnitId=@ErpUnitId,ErpUnit=@ErpUnit,RaldalinUpdateTime=@RaldalinUpdateTime {0} where ErpProductId=@ErpProductId and ErpUnitId=@ErpUnitId and shopId=@shopId and EcshopSkuId=@EcshopSkuId;", commandFileds);

            }
            return db.ExecSQL(sqlUpdate);
        }


        /// <summary>
        /// 获取交付渠道的货品售价
        /// </summary>
        public override DataTable GetSyncPreSalePrice(IDataBase db, int shopID, QuerySyncPreSalePriceParam query)
        {
            // A null query gives an empty table, but a shop with no price relations gives null
            // with rowCount 0.
            if (query == null)
                return new DataTable();

            RaldalinDal qctdal = new RaldalinDal();

            List<RaldalinPriceRelations> list = qctdal.GetPriceRelations(db, shopID);

            if (list == null || !list.Any())
            {
                query.rowCount = 0;
                return null;
            }


            string FileSql = "";
            List<string> lstPriceFileds = new List<string>();
            for (int i = 0, c = list.Count; i < c; i++)
            {
                RaldalinPriceRelations q = list[i];
                q.ErpPriceCode = q.ErpPriceCode.Replace("F", "");
                q.ErpPriceCode = q.ErpPriceCode.Replace("f", "");

                // Slot columns are aliased back to F{type}, using the same order-to-slot rule as
                // SetRaldalinProductPrice.
                FileSql += string.Format(",PrePrice{0} as F{1}", i + 1, q.ErpPriceCode);
                lstPriceFileds.Add(string.Format("PrePrice{0}", i + 1));
            }




            //条件信息
            string whereCommand = string.Format(@"select qpp.ID,qpr.ErpProductID,qpr.ErpProductNo,qpr.ErpProductName,qpp.erpunit,qpp.erpunitId,qpr.EcShopSkuNo,qpr.EcShopSkuName{0}
                            from RaldalinProductPrice qpp 
                            LEFT JOIN RaldalinProductRelations qpr on qpp.ErpProductId=qpr.ErpProductId::int and qpp.ProductRelationsID=qpr.ID and qpr.shopID={1} and qpp.shopId={2}
                            where qpp.ErpProductId=qpr.ErpProductId::int and qpp.EcshopSkuId=qpr.EcshopSkuId::int and qpr.shopID={3} and qpp.shopId={4}
                            ", FileSql, shopID, shopID, shopID, shopID);

            // A non-zero PriceType keeps rows where any slot equals it. Example: PriceType 10 with
            // two slots adds " and (PrePrice1=10 OR PrePrice2=10)".
            if (query.PriceType != 0)
            {
                IEnumerable<string> whereSql = lstPriceFileds.Select((string i) => { return string.Format("{0}={1}", i, query.PriceType); });
                whereCommand += " and (" + string.Join(" OR ", whereSql) + ")";
            }

            if (!string.IsNullOrWhiteSpace(query.ErpProductNo))
            {
                db.AddInParam("ErpProductNo", "%" + query.ErpProductNo + "%");
                whereCommand += " and qpr.ErpProductNo like @ErpProductNo";
            }

            if (!string.IsNullOrWhiteSpace(query.ErpProductName))
            {
                db.AddInParam("ErpProductName", "%" + query.ErpProductName + "%");
                whereCommand += " and qpr.ErpProductName like @ErpProductName";
            }

            // Rows are paged by y.ID, and the counts are written back onto the query object for
            // the caller.
            db.AddSelect("(" + whereCommand + ") y", "y.ID");
            db.PageSize = query.pageSize;
            int pageCount = 0;
            int rowCount = 0;
            DataTable dt = db.GetResultToTable(query.pageIndex, out rowCount, out pageCount);
            query.rowCount = rowCount;
            query.pageCount = pageCount;

            return dt;
        }
    }
}
