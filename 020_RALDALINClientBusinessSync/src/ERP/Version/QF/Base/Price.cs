#if All
using RALDALIN.Client.Business.Sync.RALDALIN;
using RALDALIN.Client.Infrastructure;
using RALDALIN.Client.Infrastructure.DataBase;
using RALDALIN.Client.Infrastructure.Extension;
using RALDALIN.Client.Infrastructure.FileHelpers;
using RALDALIN.Client.Model;
using RALDALIN.Client.Model.QueryParam;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Text;

namespace RALDALIN.Client.Business.Sync.ERP.Version.QF.Base
{
    public class Price : ERP.Interface.IPrice
    {
        private Dictionary<int, string> _PriceTypeTest;
        public override string GetPreSalePriceColName()
        {
            return "PrePrice";
        }

        protected Dictionary<int, string> PriceTypeTest
        {
            get
            {
                if (_PriceTypeTest == null)
                {
                    _PriceTypeTest = new Product().PriceTypeTest;
                }

                return _PriceTypeTest;
            }
        }

        public override string GetDBTS(Infrastructure.DataBase.IDataBase db)
        {
            return "0";
        }

        /// <summary>
        /// 销售价价格同步 (按价格类型，按商品+单位 查出待同步的商品)
        /// </summary>
        /// <param name="db"></param>
        /// <param name="cfg"></param>
        /// <returns></returns>
        public override DataTable GetUnSyncPreSalePrice(IDataBase db, RaldalinConfig cfg, string ErpProductNo, string ErpProductName, int pageCurrent, int pageSize, out int rowCount)
        {
            rowCount = 0;
            var cost = new RaldalinDal();
            var priceRelations = cost.GetPriceRelations(db, cfg.shopID);

            if (priceRelations == null || priceRelations.Count <= 0)
            {
                return null;
            }

            var strUpdateTimeCol = db.GetString("SELECT a.name FROM sysCOLUMNs a,systypes b WHERE a.xtype=b.xtype and a.id =object_id('" + "PtypePrice" + "') and b.name = 'timestamp'");
            if (string.IsNullOrEmpty(strUpdateTimeCol))
            {
                strUpdateTimeCol = "RaldalinUpdateTime";
            }

            StringBuilder sbPriceField = new StringBuilder();
            foreach (var item in priceRelations)
            {
                sbPriceField.Append(",pp." + item.ErpPriceCode);
            }

            string timetamp = ConvertHelper.LongToMSSqlTimeSpan(cost.GetMaxPreSalePriceUpdateTime(db, cfg.shopID));
            var SQL_Where = string.Empty;
            if (!string.IsNullOrEmpty(ErpProductNo))
            {
                db.AddInParam("ErpProductNo", ErpProductNo);
                SQL_Where += " and userCode like '%'+@ErpProductNo+'%' ";
            }

            if (!string.IsNullOrEmpty(ErpProductName))
            {
                db.AddInParam("ErpProductName", ErpProductName);
                SQL_Where += " and FullName like '%'+@ErpProductName+'%' ";
            }

            var strSQL = $@"
            select qpp.ID, p.Rec as ErpProductId,qpr.ErpProductNo,qpr.ErpProductName,qpr.ID as ProductRelationsID,qpr.EcshopSkuID,
                pp.{strUpdateTimeCol} as RaldalinUpdateTime,qpr.shopID,p.Unit1 as ErpUnit
                {sbPriceField}
            from PtypePrice pp
            LEFT JOIN ptype p on pp.PRec=p.Rec
            LEFT JOIN RaldalinProductRelations qpr on p.Rec=qpr.erpproductid 
            LEFT JOIN RaldalinProductPrice qpp on qpp.ProductRelationsID=qpr.ID
            where pp.Unit=1 and qpr.ID is not NULL 
            and  (qpp.ID is NULL or pp.{strUpdateTimeCol}>{timetamp})
            and qpr.shopID={cfg.shopID}
            {SQL_Where}";
            db.AddSelect($"({strSQL}) y", "y.ID");
            db.SortColumnNames = "y.RaldalinUpdateTime asc";
            db.PageSize = pageSize;
            var table = db.GetResultToTable(pageCurrent,out rowCount,out int pagecount);
            return table;
        }

        /// <summary>
        /// 获取价格跟踪Sql
        /// </summary>
        /// <param name="cfg"></param>
        /// <param name="priceTraceTime"></param>
        /// <returns></returns>
        public virtual StringBuilder GetPriceTrackSQL(RaldalinConfig cfg, long priceTraceTime = 0)
        {
            var sbSql = new StringBuilder($@"
               select a.Price as Price,a.brec as ErpBtypeId,c.ErpBtypeName as ErpBtypeName,a.prec as ErpProductID,d.ErpProductName as ErpProductName,
                c.EcShopStoreID as storeId,d.EcShopSkuID as skuId,d.OwnerID as SkuOwnerId,
                d.EcShopProductID as ProductID,c.ErpBtypeName as storeName,
                convert(bigint,a.RaldalinUpdateTime) UpdateTime,d.unit as ErpUnit,d.EcShopSkuNo,d.EcShopSkuName,p.UserCode as ErpProductNo
                from 
                TrackSalePrice a
                inner join ptype p on a.prec=p.rec
                inner join RaldalinCustomerRelations c on a.brec=c.ErpBtypeID and c.shopId={cfg.shopID}
                inner join RaldalinProductRelations  d on a.prec=d.ErpProductID and d.shopId={cfg.shopID}
                where 1=1 and a.RaldalinUpdateTime>{priceTraceTime}");
            return sbSql;
        }

        public override QueryListResult<RaldalinPriceTrace> GetPriceTrack(IDataBase db, string keyword, RaldalinConfig cfg, int pageCurrent, int pageSize)
        {
            var priceTraceTime = new RaldalinPriceTraceDal().GetPriceTraceMaxTime(db, cfg.shopID);
            var strSql = GetPriceTrackSQL(cfg, priceTraceTime);
            if (!string.IsNullOrEmpty(keyword))
            {
                db.AddInParam("keyword", "%" + keyword + "%");
                strSql.Append(" and(d.ErpProductName like @keyword or c.ErpBtypeName like @keyword)");
            }
            int rowCount = 0, pageCount = 0;
            db.ColumnNames = "*";

            db.PageSize = pageSize;
            db.AddSelect($"({strSql})y ", "y.UpdateTime");
            DataTable priceTrackList = db.GetResultToTable(pageCurrent, out rowCount, out pageCount);
            return new QueryListResult<RaldalinPriceTrace>()
            {
                list = priceTrackList.ToEntitiyList<RaldalinPriceTrace>(),
                pagesize = pageSize,
                count = rowCount,
                pagecount = pageCount
            };
        }

        public override QueryListResult<RaldalinPriceTrace> GetFullPriceTrack(IDataBase db, RaldalinConfig cfg, int pageCurrent, int pageSize)
        {
            var strSql = GetPriceTrackSQL(cfg);
            int rowCount = 0, pageCount = 0;
            db.ColumnNames = "*";
            db.PageSize = pageSize;
            db.AddSelect($"({strSql})y ", "y.UpdateTime");
            DataTable priceTrackList = db.GetResultToTable(pageCurrent, out rowCount, out pageCount);
            return new QueryListResult<RaldalinPriceTrace>()
            {
                list = priceTrackList.ToEntitiyList<RaldalinPriceTrace>(),
                pagesize = pageSize,
                count = rowCount,
                pagecount = pageCount
            };
        }

        public override QueryListResult<RaldalinPriceTrace> GetDeletePriceTrack(IDataBase db, string keyword, RaldalinConfig cfg, int pageCurrent, int pageSize)
        {
            string StrWhere = "";
            if (!string.IsNullOrEmpty(keyword))
            {
                StrWhere = " and(d.ErpProductName like @keyword or c.ErpBtypeName like @keyword)";
                db.AddInParam("keyword", "%" + keyword + "%");
            }
            var strSql = $@"
                 select -1 as Price,raldalin.ErpBtypeId,raldalin.ErpBtypeName,raldalin.ErpProductID,raldalin.ErpProductName,
                 raldalin.storeId,raldalin.SkuId,d.OwnerID as SkuOwnerId, d.EcShopProductID as ProductID,c.ErpBtypeName as storeName
                   from RaldalinPriceTrace raldalin
                    left join RaldalinCustomerRelations c on raldalin.ErpBtypeID=c.ErpBtypeID and c.shopId={cfg.shopID}
                    left join RaldalinProductRelations  d on raldalin.ErpProductID=d.ErpProductID and d.shopId={cfg.shopID}
                    left join TrackSalePrice a on a.brec=c.ErpBtypeID and a.prec=d.ErpProductID 
                  where d.EcShopSkuID is not null and c.EcShopStoreID is  not null 
                  and a.Price is null  and raldalin.Price!=-1 
                  and raldalin.shopId={cfg.shopID} {StrWhere}
                ";
            DataTable priceTrackList = db.GetDataTable(strSql);
            QueryListResult<RaldalinPriceTrace> resultData = new QueryListResult<RaldalinPriceTrace>()
            {
                list = priceTrackList.ToEntitiyList<RaldalinPriceTrace>(),
                pagesize = pageSize,
            };
            resultData.count = resultData.list.Count;
            resultData.pagecount = 1;
            return resultData;
        }

        /// <summary>
        /// 获取价格关系
        /// </summary>
        /// <param name="db"></param>
        /// <param name="keyWord"></param>
        /// <param name="RelationsType">2 未匹配 1已匹配 0全部 ""全部</param>
        /// <param name="shopID"></param>
        /// <param name="pageCurrent"></param>
        /// <param name="pageSize"></param>
        /// <param name="rowCount"></param>
        /// <returns></returns>
        public override List<RaldalinPriceRelations> GetRaldalinPriceRelations(IDataBase db, string keyWord, string RelationsType, int shopID, int pageCurrent, int pageSize, out int rowCount)
        {
            int GetNum = 7;
            RaldalinDal dal = new RaldalinDal();
            var pricenum = dal.GetRaldalinExtConfig(db, shopID, EnumIdentification.PriceNum.ToString());
            if (pricenum != null)
            {
                GetNum = pricenum.KeyValue.ToInt32IfNullOrEmpty(7);
            }
            db.PageSize = pageSize;
            db.AddSelect($@"(select top {GetNum} * from Price where Parid='00000') p 
                        LEFT JOIN  dbo.RaldalinPriceRelations qr ON p.Rec=qr.ErpPriceID and qr.shopId={shopID}
                        LEFT JOIN xw_fieldconfig f on f.fieldname=p.FullName
                        ", "p.rec");
            db.AddFilter(" p.Name LIKE 'preprice%' ");
            if (RelationsType == "1")
            {
                db.AddFilter(" qr.ID is not null ");
            }
            else if (RelationsType == "2")
            {
                db.AddFilter(" qr.ID is null ");
            }

            if (!string.IsNullOrEmpty(keyWord))
            {
                db.AddFilter(" p.FullName LIKE @keyWord or qr.EcshopPriceName LIKE @keyWord or f.displaycaption like @keyWord ");
                db.AddInParam("keyWord", "%" + keyWord + "%");
            }

            db.ColumnNames = @"p.Rec as ErpPriceID,p.FullName as ErpPriceOldName,isnull(f.displaycaption,p.FullName) as ErpPriceNewName,
                              p.NAME as ErpPriceCode,qr.ID,qr.EcshopPriceID,qr.EcshopPriceName,qr.CreateTime";
            int pagecount = 0;
            return db.GetResultToTable(pageCurrent, out rowCount, out pagecount).ToEntitiyList<RaldalinPriceRelations>();
        }

        public override bool SetRaldalinProductPrice(IDataBase db, DataRow dr)
        {
            var cost = new RaldalinDal();
            var priceRelations = cost.GetPriceRelations(db, dr["shopID"].ToInt32IfNull(0));
            if (priceRelations == null || priceRelations.Count <= 0)
            {
                return false;
            }
            int GetNum = 7;
            RaldalinDal dal = new RaldalinDal();
            var pricenum = dal.GetRaldalinExtConfig(db, dr["shopID"].ToInt32IfNull(0), EnumIdentification.PriceNum.ToString());
            if (pricenum != null)
            {
                GetNum = pricenum.KeyValue.ToInt32IfNullOrEmpty(7);
            }
            db.AddInParam("ID", dr["ID"]);
            db.AddInParam("ProductRelationsID", dr["ProductRelationsID"]);
            db.AddInParam("ErpProductId", dr["ErpProductId"]);
            db.AddInParam("ErpUnitId", "");
            db.AddInParam("ErpUnit", dr["ErpUnit"]);
            db.AddInParam("shopId", dr["shopId"]);
            db.AddInParam("RaldalinUpdateTime", dr["RaldalinUpdateTime"]);
            bool isAdd = dr["ID"].ToInt32IfNull(0) == 0;
            var strFieldName = "";
            var strValueFields = "";
            for (int i = 0, row = priceRelations.Count; i < row; i++)
            {
                var item = priceRelations[i];
                item.ErpPriceCode = item.ErpPriceCode.Replace("F", "");
                item.ErpPriceCode = item.ErpPriceCode.Replace("f", "");
                string paramName = item.ErpPriceCode;
                var priceName = $"{ item.ErpPriceCode}";
                if (i + 1 <= GetNum)
                {
                    var price = dr[priceName];
                    db.AddInParam(paramName, price);
                    if (isAdd)
                    {
                        strFieldName += "," + paramName;
                        strValueFields = strValueFields + ",@" + paramName;
                    }
                    else
                    {
                        strFieldName += $",{paramName}=@{paramName}";
                    }
                }
            }

            var sql = "";
            if (isAdd)
            {
                sql = $@"INSERT INTO [RaldalinProductPrice](shopId,[ProductRelationsID],ErpProductId,ErpUnitId,ErpUnit,RaldalinUpdateTime {strFieldName}) VALUES(@shopId,@ProductRelationsID,@ErpProductId,@ErpUnitId,@ErpUnit,@RaldalinUpdateTime {strValueFields}); ";
            }
            else
            {
                sql = $"update RaldalinProductPrice set shopId=@shopId,ProductRelationsID=@ProductRelationsID,ErpProductId=@ErpProductId,ErpUnitId=@ErpUnitId,ErpUnit=@ErpUnit,RaldalinUpdateTime=@RaldalinUpdateTime {strFieldName} where ErpProductId=@ErpProductId and ErpUnitId=@ErpUnitId and shopId=@shopId;";
            }
            
            return db.ExecSQL(sql);

        }

        public DataTable GetProductPrice(IDataBase db, int shopID)
        {
            return new DataTable();
        }

        public override DataTable GetSyncPreSalePrice(IDataBase db, int shopID, QuerySyncPreSalePriceParam query)
        {
            if (query == null) return new DataTable();
            db.PageSize = query.pageSize;
            db.AddSelect($"RaldalinProductPrice qpp LEFT JOIN RaldalinProductRelations qpr on qpp.ErpProductId=qpr.ErpProductId and qpp.shopId={shopID} and qpr.shopID={shopID}", "qpp.ID");
            db.AddFilter($" qpp.ErpProductId=qpr.ErpProductId  and qpp.shopId={shopID} and qpr.shopID={shopID}");

            if (query.PriceType != default)
            {
                var cost = new RaldalinDal();
                var priceRelations = cost.GetPriceRelations(db, shopID)?.Select(i => "qpp." + i.ErpPriceCode)?.ToList();
                if (priceRelations != null && priceRelations.Any())
                {
                    db.AddFilter(string.Join(" OR ", priceRelations.Select(i => $"{i}={query.PriceType}")));
                }
            }

            db.ColumnNames = "qpp.*,qpr.ErpProductNo,qpr.ErpProductName ";
            db.AddWhereByTextBox("qpr.ErpProductNo", query.ErpProductNo, QueryOperator.Like);
            db.AddWhereByTextBox("qpr.ErpProductName", query.ErpProductName, QueryOperator.Like);
            var data = db.GetResultToTable(query.pageIndex, out var rowCount, out var pageCount);
            query.rowCount = rowCount;
            query.pageCount = pageCount;

            return data;
        }



        /// <summary>
        /// 产生产品价格的where
        /// </summary>
        /// <param name="db"></param>
        /// <param name="dicWhere"></param>
        /// <returns></returns>
        protected string GetProductWhereByDcWhere(IDataBase db, Dictionary<string, string> dicWhere)
        {
            
            string strWhere = "";
            if (dicWhere == null || dicWhere.Count() == 0)  return strWhere;
            if (dicWhere.ContainsKey("ErpProductNo"))
            {
                db.AddInParam("ErpProductNo", dicWhere["ErpProductNo"]);
                strWhere += " AND p.usercode like '%'+@ErpProductNo+'%' ";
            }
            if (dicWhere.ContainsKey("ErpProductName"))
            {
                db.AddInParam("ErpProductName", dicWhere["ErpProductName"]);
                strWhere += " AND p.fullname like '%'+@ErpProductName+'%'";
            }
            if (dicWhere.ContainsKey("State") && !string.IsNullOrWhiteSpace(dicWhere["State"]))
            {
                db.AddInParam("State", dicWhere["State"]);
                strWhere += " AND qbp.state = @State";
            }
            return strWhere;
        }
        public override List<RaldalinProductRelations> GetUnSyncProductPrice(IDataBase db, RaldalinConfig cfg, Dictionary<string, string> dicWhere, int pageIndex, int pageSize, out int rowCount, out int pageCount)
        {
            var proRep = new Product()
            {
                CurrentShopId = cfg.shopID
            };
            proRep.GetPriceFieldConfigByRaldalinIndex(db, cfg.PriceType);
            proRep.GetPriceFieldConfigByRaldalinIndex(db, cfg.MktPriceType);
            cfg.CostPriceType.ToEnum(ERP.Version.HH.ECostPriceType.OutSync);

            string erpProductNo = "";
            string erpProductName = "";
            if (dicWhere != null && dicWhere.Any())
            {
                dicWhere.TryGetValue("ErpProductNo", out erpProductNo);
                dicWhere.TryGetValue("ErpProductName", out erpProductName);
            }
            db.AddInParam("shopId", cfg.shopID);
            db.AddInParam("PriceField", PriceTypeTest[cfg.PriceType]);
            db.AddInParam("MktPriceField", PriceTypeTest[cfg.MktPriceType]);
            db.AddInParam("costPriceType", PriceTypeTest[cfg.CostPriceType]);
            db.AddInParam("ErpProductNo", erpProductNo);
            db.AddInParam("ErpProductName", erpProductName);
            db.AddInParam("pageIndex", pageIndex);
            db.AddInParam("pageSize", pageSize);
            var ds = db.GetDataSetByProc("Raldalin_GetUnSyncProductPrice");
            rowCount = 0;
            pageCount = 0;
            if (ds == null || ds.Tables == null) return null;
            var list = ds.Tables[0].ToEntitiyList<RaldalinProductRelations>();
            rowCount = ds.Tables[1].Rows[0][0].ToInt32IfNull(0);
            pageCount = pageHelper.getPageCount(rowCount, pageSize);
            return list;
        }


        /// <summary>
        /// 前台的商品价格查询
        /// </summary>
        /// <param name="db"></param>
        /// <param name="cfg"></param>
        /// <param name="dicWhere"></param>
        /// <param name="pageIndex"></param>
        /// <param name="pageSize"></param>
        /// <param name="rowCount"></param>
        /// <param name="pageCount"></param>
        /// <returns></returns>
        public override List<RaldalinProductRelations> GetProductPrice(IDataBase db, RaldalinConfig cfg, Dictionary<string, string> dicWhere, int pageIndex, int pageSize, out int rowCount, out int pageCount)
        {
            var strWhere = GetProductWhereByDcWhere(db, dicWhere);
            var sqlQuery = $@"
                select  p.rec as ErpProductID,p.usercode as ErpProductNo,p.fullname as ErpProductName,
                qbp.Price,qbp.MktPrice,qbp.CostPrice,qbp.unit,qbp.unitId,qbp.remark
                from raldalinProductBasePrice qbp
                left join ptype p on p.rec=qbp.erpProductId  and qbp.shopId={cfg.shopID}
                LEFT JOIN RaldalinProductRelations qp on qp.ErpProductID=p.rec and qp.shopID={cfg.shopID}
                where p.deleted=0 and p.sonnum=0 and qp.ErpProductID=p.rec and qp.shopID={cfg.shopID}
                {strWhere}
                ";
            db.AddSelect($"({sqlQuery})y", "y.ErpProductID");
            db.PageSize = pageSize;
            DataTable dtPrice = db.GetResultToTable(pageIndex, out rowCount, out pageCount);
            return dtPrice.ToEntitiyList<RaldalinProductRelations>();

        }
    }
}
#endif
