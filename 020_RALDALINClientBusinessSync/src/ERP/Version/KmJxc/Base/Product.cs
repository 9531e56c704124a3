/*
 * Implements the product operations of IProduct for this variant. Two queries are built here. One
 * is a filter fragment for product-relation listings, which adds conditions to a query aliasing p,
 * qp and c and registers its parameters on db. The other lists relations whose ERP product no
 * longer exists in cp. A map built on first use links price-type codes to column expressions.
 * GetDBTS and GetPtypeTypeIDBySkuID return null, and the remaining overrides throw
 * NotImplementedException.
 */
using RALDALIN.Client.Business.Sync.ERP.Interface;
using RALDALIN.Client.Infrastructure.DataBase;
using RALDALIN.Client.Model;
using RALDALIN.Client.Model.APIResult;
using RALDALIN.Client.Model.QueryParam;
using System;
using System.Collections.Generic;
using System.Linq;

namespace RALDALIN.Client.Business.Sync.ERP.Version.KmJxc.Base
{
    public class Product : IProduct
    {
        public override string GetDBTS(IDataBase db)
        {
            return null;
        }

        public override List<RaldalinProductRelations> GetRaldalinProductRelations(IDataBase db, string ecShopSkuNo, int shopId)
        {
            throw new NotImplementedException();
        }

        public override List<RaldalinProductRelations> GetRaldalinProductRelations(IDataBase db, string EcShopSkuNo, string RelationsType, int shopID, int pageCurrent, int pageSize, out int rowCount)
        {
            throw new NotImplementedException();
        }

        public override List<RaldalinProductRelations> GetRaldalinProductRelations(IDataBase db, QueryPageParam query)
        {
            throw new NotImplementedException();
        }

        /// <summary>
        /// Returns conditions for relation listings. Every key is optional and blank values are
        /// ignored, so a null or empty dictionary yields an empty string and registers no
        /// parameters.
        /// </summary>
        protected string GetProductWhereByDicWhere(IDataBase db, Dictionary<string, string> dicWhere)
        {
            if (dicWhere == null || !dicWhere.Any())
            {
                return string.Empty;
            }
            string EcShopSkuNo = null;
            string RelationsType = null;
            string ParID = null;
            System.Text.StringBuilder sb = new System.Text.StringBuilder();
            // One parameter feeds four LIKE tests, so the text can match the ERP code, the ERP
            // name, the shop SKU code or the shop SKU name anywhere within them.
            if (dicWhere.TryGetValue("EcShopSkuNo", out EcShopSkuNo) && !string.IsNullOrWhiteSpace(EcShopSkuNo))
            {
                db.AddInParam("EcShopSkuNo", "%" + EcShopSkuNo + "%");
                sb.Append(" and (p.cpbh like @EcShopSkuNo or p.cpmc like @EcShopSkuNo or qp.EcShopSkuNo like @EcShopSkuNo or qp.EcShopSkuName like @EcShopSkuNo)");
            }
            if (dicWhere.TryGetValue("RelationsType", out RelationsType) && !string.IsNullOrWhiteSpace(RelationsType))
            {
                // A value of "1" keeps rows that have a relation record, and "2" keeps rows
                // without one. Any other value adds no condition.
                switch (RelationsType)
                {
                    case "1":
                        sb.Append(" and qp.ID is not null");
                        break;
                    case "2":
                        sb.Append(" and qp.ID is null");
                        break;
                }
            }
            // Selects class ParID and every class below it by inId prefix. If class ParID has inId
            // "0102", a product whose class inId is "010205" matches, because its first four
            // characters are "0102".
            if (dicWhere.TryGetValue("ParID", out ParID) && !string.IsNullOrWhiteSpace(ParID))
            {
                db.AddInParam("ParID", ParID);
                sb.Append(" and left(c.inId,(select len(inId) from AA_InventoryClass where id=@ParID))=(select inId from AA_InventoryClass where id=@ParID)");
            }
            return sb.ToString();
        }

        public override string GetPtypeTypeIDBySkuID(IDataBase db, int shopID, string skuID, string ownerId)
        {
            return null;
        }

        public override void GetErpDeleteRaldalinProductRelations(IDataBase db, int shopId)
        {
            throw new NotImplementedException();
        }

        public override List<RaldalinProductRelations> GetProductCan(IDataBase db, string ErpProductNo, string ErpProductName, int shopID, int pageCurrent, int pageSize, out int rowCount)
        {
            throw new NotImplementedException();
        }

        public override List<RaldalinProductRelations> GetProductCanNot(IDataBase db, RaldalinConfig raldalinConfig, string ErpProductNo, string ErpProductName, string ReasonType, int shopID, int pageCurrent, int pageSize, out int rowCount)
        {
            throw new NotImplementedException();
        }

        public override List<RaldalinProductRelations> GetAddProduct(IDataBase db, RaldalinConfig raldalinConfig, int shopID, int top = 0)
        {
            throw new NotImplementedException();
        }

        public override List<RaldalinProductRelations> GetUpdateProduct(IDataBase db, RaldalinConfig raldalinConfig, int shopID, int top = 0)
        {
            throw new NotImplementedException();
        }

        /// <summary>
        /// Returns the shop's relations whose ERP product id no longer matches any cp.cpbh,
        /// skipping those already logged in raldalinProductFail with state 3. Each row is tagged
        /// with Reason "3". A top of 0 means no limit, and a top of 50 prefixes the select with
        /// "top 50".
        /// </summary>
        public override List<RaldalinProductRelations> GetDeleteProduct(IDataBase db, int shopID, int top = 0)
        {
            string topStr = "";
            if (top != 0)
            {
                topStr = "top " + top;
            }
            // Arguments {1} and {3} are the database prefix for the relation and fail tables, and
            // {2}, {4} and {5} all carry shopID.
            string errSql = string.Format(
                @"select {0} qp.ErpProductID,qp.EcShopProductID,qp.EcShopSkuID,'3' as Reason
            from {1}RaldalinProductRelations qp LEFT JOIN cp p on qp.ErpProductID=p.cpbh and qp.shopID={2}
            left join {3}raldalinProductFail qpf on qpf.ErpProductID=qp.ErpproductID and qpf.shopID={4} and qpf.state=3
            where p.cpbh is NULL and qpf.ErpProductID is null and qp.shopID={5} ", topStr, "raldalin_sys_data..", shopID, "raldalin_sys_data..", shopID, shopID);
            return db.GetEntityList<RaldalinProductRelations>(errSql);
        }

        /// <summary>
        /// Backing field for PriceTypeTest. It is filled on the first read and reused on every
        /// later read.
        /// </summary>
        private Dictionary<int, string> _priceTypeTest;

        /// <summary>
        /// Returns the cached dictionary itself, so any change a caller makes to it is seen by
        /// later callers on this instance.
        /// </summary>
        public override Dictionary<int, string> GetPriceTypeTest()
        {
            return PriceTypeTest;
        }
        protected Dictionary<int, string> PriceTypeTest
        {
            get
            {
                if (_priceTypeTest == null)
                {
                    // Keys are price-type codes 0 and 2 to 6. Values are column expressions on
                    // aliases pp and p, so any query they are placed in must define both aliases.
                    _priceTypeTest = new Dictionary<int, string>() {
                        {0,"pp.retailPriceNew"},
                        {2,"p.invsCost"},
                        {3,"pp.invsCost1Formula"},
                        {4,"pp.invsCost2Formula"},
                        {5,"pp.invsCost3Formula"},
                        {6,"pp.invsCost4Formula"},
                };
                }
                return _priceTypeTest;
            }
        }

        public override List<PtypeInfo> GetErpUnAnalysisSpec(IDataBase db, string keyword, int shopID, int pageCurrent, int pageSize, out int rowCount)
        {
            throw new NotImplementedException();
        }
        public override List<PtypeInfo> GetErpAnalysisSpec(IDataBase db, string keyword, int shopID, int pageCurrent, int pageSize, out int rowCount)
        {
            throw new NotImplementedException();
        }

        public override QueryListResult<PtypeInfo> GetErpProductSpecList(IDataBase db, QueryPageParam param)
        {
            var query = param.keyword;
            var shopID = param.shopId;
            var pageCurrent = param.pageIndex;
            var pageSize = param.pageSize;

            throw new NotImplementedException();
        }

        public override List<RaldalinProductRelations> GetErpProductSpecResultListByPrec(IDataBase db, int shopID, int prec, bool haveSetRelation = false)
        {
            throw new NotImplementedException();
        }

        public override List<int> GetAllEcShopSkuId(IDataBase db, int shopId)
        {
            throw new NotImplementedException();
        }

        public override bool ResetAllIsEcDeleteRaldalinProductRelation(IDataBase db, int shopId)
        {
            throw new NotImplementedException();
        }

        public override bool LogicDeleteRaldalinProductRelationByEcShopSkuId(IDataBase db, int shopId, List<int> skuIdList)
        {
            throw new NotImplementedException();
        }
    }
}
