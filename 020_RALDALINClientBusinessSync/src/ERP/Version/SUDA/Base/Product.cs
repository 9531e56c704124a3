/*
 * Supplies product relation queries for the SUDA base version. GetDeleteProduct finds relations
 * whose ERP product no longer exists in the cp table and that are not already recorded as a
 * state-3 failure. GetPriceTypeTest exposes a lazily built map from price type numbers to the
 * column expressions used for each price. GetDBTS and GetPtypeTypeIDBySkuID return null. The
 * relation and failure tables are read through the raldalin_sys_data.. database prefix. The Stock
 * class in this file overrides the members of IStock for the same version.
 */
using RALDALIN.Client.Business.Sync.ERP.Interface;
using RALDALIN.Client.Infrastructure.DataBase;
using RALDALIN.Client.Model;
using RALDALIN.Client.Model.Enum;
using RALDALIN.Client.Model.QueryParam;
using System;
using System.Collections.Generic;

namespace RALDALIN.Client.Business.Sync.ERP.Version.SUDA.Base
{
    /// <summary>
    /// IProduct must be a class or abstract class, since its members are overridden here.
    /// </summary>
    public class Product : IProduct
    {
        /// <summary>
        /// Returning null means this version gives callers no database timestamp.
        /// </summary>
        public override string GetDBTS(IDataBase db)
        {
            return null;
        }
        public override List<RaldalinProductRelations> GetRaldalinProductRelations(IDataBase db, string ecShopSkuNo, int shopId)
        {
            throw new NotImplementedException();
        }
        public override List<RaldalinProductRelations> GetRaldalinProductRelations(IDataBase db, string EcShopSkuNo, string RelationsType, int shopID, int pageCurrent, int pageSize,
            out int rowCount)
        {
            throw new NotImplementedException();
        }
        public override List<RaldalinProductRelations> GetRaldalinProductRelations(IDataBase db, QueryPageParam query)
        {
            throw new NotImplementedException();
        }
        /// <summary>
        /// Returns null for every shop, SKU and owner, so no ptype id is found through this type.
        /// </summary>
        public override string GetPtypeTypeIDBySkuID(IDataBase db, int shopID, string skuID, string ownerId)
        {
            return null;
        }
        public override void GetErpDeleteRaldalinProductRelations(IDataBase db, int shopId)
        {
            throw new NotImplementedException();
        }
        public override List<RaldalinProductRelations> GetProductCan(IDataBase db, string ErpProductNo, string ErpProductName, int shopID,
            int pageCurrent, int pageSize, out int rowCount)
        {
            throw new NotImplementedException();
        }
        public override List<RaldalinProductRelations> GetProductCanNot(IDataBase db, RaldalinConfig raldalinConfig, string ErpProductNo, string ErpProductName, string ReasonType, int shopID,
            int pageCurrent, int pageSize, out int rowCount)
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
        public override List<RaldalinProductRelations> GetDeleteProduct(IDataBase db, int shopID, int top = 0)
        {
            // A non-zero top limits the rows returned. For example, 50 gives "top 50", while 0
            // leaves the select unlimited.
            string topCount = "";
            if (top != 0)
            {
                topCount = "top " + top.ToString();
            }

            // A relation qualifies when no cp row has cpbh equal to its ErpProductID and no
            // failure row with state 3 exists for the same product and shop. Each result is tagged
            // with Reason '3'. shopID and top are integers formatted straight into the text, and
            // the same shop id fills placeholders 2, 4 and 5.
            string sql = string.Format(@"select {0} qp.ErpProductID,qp.EcShopProductID,qp.EcShopSkuID,'3' as Reason
            from {1}RaldalinProductRelations qp LEFT JOIN cp p on qp.ErpProductID=p.cpbh and qp.shopID={2}
            left join {3}raldalinProductFail qpf on qpf.ErpProductID=qp.ErpproductID and qpf.shopID={4} and qpf.state=3
            where p.cpbh is NULL and qpf.ErpProductID is null and qp.shopID={5} ", topCount, "raldalin_sys_data..", shopID, "raldalin_sys_data..", shopID, shopID);

            // The selected columns are mapped onto RaldalinProductRelations by GetEntityList;
            // fields that are not selected keep their defaults.
            return db.GetEntityList<RaldalinProductRelations>(sql);
        }

        /// <summary>
        /// Every call returns the same cached dictionary instance, so a change made by one caller
        /// is seen by all later callers.
        /// </summary>
        public override Dictionary<int, string> GetPriceTypeTest()
        {
            return this.PriceTypeTest;
        }

        /// <summary>
        /// Keys are price type numbers 0, 2, 3, 4, 5 and 6 (there is no 1). Values are column
        /// expressions that qualify columns with the pp and p aliases.
        /// </summary>
        protected Dictionary<int, string> PriceTypeTest
        {
            get
            {
                // The dictionary is built on first access only.
                if (_priceTypeTest == null)
                {
                    _priceTypeTest = new Dictionary<int, string> {
                        {
                            0,
                            "pp.retailPriceNew"
                        },
                        {
                            2,
                            "p.invsCost"
                        },
                        {
                            3,
                            "pp.invsCost1Formula"
                        },
                        {
                            4,
                            "pp.invsCost2Formula"
                        },
                        {
                            5,
                            "pp.invsCost3Formula"
                        },
                        {
                            6,
                            "pp.invsCost4Formula"
                        }
                    };
                }
                return this._priceTypeTest;
            }
        }

        /// <summary>
        /// Stays null until PriceTypeTest is first read.
        /// </summary>
        private Dictionary<int, string> _priceTypeTest;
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
            var keyword = param.keyword;
            var shopId = param.shopId;
            var pageIndex = param.pageIndex;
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

    public class Stock : IStock
    {
        public override List<UpdateStockParam> GetAllSkuStock(IDataBase db, int shopID, string StorageTime, int top = 0)
        {
            throw new NotImplementedException();
        }
        public override void GetErpDeleteRaldalinStorageRelations(IDataBase db, int shopId)
        {
            throw new NotImplementedException();
        }
        public override List<RaldalinStorageRelations> GetRaldalinStorageRelations(IDataBase db, string EcShopStorageNo, string EcShopStorageName, string RelationsType, string stypeType,
            int shopID, int pageCurrent, int pageSize, out int rowCount)
        {
            throw new NotImplementedException();
        }
        public override List<StockInfo> GetStockAlready(IDataBase db, string ErpProductNo, string ErpProductName, string ErpStorageNo, string ErpStorageName, int shopID,
            int pageCurrent, int pageSize, out int rowCount)
        {
            throw new NotImplementedException();
        }
        public override List<StockInfo> GetStockCanNot(IDataBase db, string ErpProductNo, string ErpProductName, string ErpStorageNo, string ErpStorageName, int shopID,
            int pageCurrent, int pageSize, out int rowCount)
        {
            throw new NotImplementedException();
        }
        public override string GetStockTypeIDByEcShopStorageID(IDataBase db, string EcShopStorageID, int shopId)
        {
            throw new NotImplementedException();
        }
        public override List<RaldalinStorageRelations> GetStorageCan(IDataBase db, string ErpStorageNo, string ErpStorageName, int shopID,
            int pageCurrent, int pageSize, out int rowCount)
        {
            throw new NotImplementedException();
        }
        public override List<RaldalinStorageRelations> GetStorageCanNot(IDataBase db, string ErpStorageNo, string ErpStorageName, string ReasonType, int shopID,
            int pageCurrent, int pageSize, out int rowCount)
        {
            throw new NotImplementedException();
        }
    }
}
