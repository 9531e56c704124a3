/*
 * Applies the same multi-account-set redirection to the page-based product operations inherited
 * from GM.T9V210.Product2. Each override checks that db.MultiDb and its DB are present and throws
 * a BusinessException if they are not. It then calls the base method with db.MultiDb.DB, so
 * listing unmapped products, browsing product types, adding products to sync and listing added
 * products all run on the selected account set's database.
 */
using System;

using RALDALIN.Client.Infrastructure.DataBase;
using RALDALIN.Client.Model;
using RALDALIN.Client.Business.Sync.CustomEx;
using RALDALIN.Client.Business.Sync.RALDALIN;

namespace RALDALIN.Client.Business.Sync.ERP.Version.GM.T9V215Multi
{
    /// <summary>
    /// 商品 GM ERP v9.2.15 多账套
    /// </summary>
    public class Product2 : GM.T9V210.Product2
    {
        /// <summary>
        /// 获取未对映的Erp商品信息
        /// </summary>
        /// <param name="db"></param>
        /// <param name="raldalinConfig">配置对象</param>
        /// <param name="ErpProductNo">ERP商品编码 为空则不作为查询条件</param>
        /// <param name="ErpProductName">ERP商品名称 为空则不作为查询条件</param>
        /// <param name="ReasonType">原因类别 为空则不作为查询条件</param>
        /// <param name="pageCurrent">当前页面索引</param>
        /// <param name="pageSize">每页记录数量</param>
        /// <returns>Erp商品信息列表</returns>
        public override QueryListResult<Model.RaldalinProductRelations> GetProductCanNot(IDataBase db,RaldalinConfig raldalinConfig, string ErpProductNo, string ErpProductName,string ReasonType, int pageCurrent, int pageSize)
        {
            if (db.MultiDb == null || db.MultiDb.DB == null)
            {
                // The check fails before any paging work starts, so no query runs without an
                // account set.
                throw new BusinessException("账套信息不能为空");
            }
            // Unlike Product.GetProductCanNot, this overload takes no shop id and returns a
            // QueryListResult instead of an out row count; the redirection is the same.
            return base.GetProductCanNot(db.MultiDb.DB,raldalinConfig, ErpProductNo, ErpProductName, ReasonType, pageCurrent, pageSize);
        }

        /// <summary>
        /// 分页获取删除商品列表(点击删除获取数据)
        /// </summary>
        /// <param name="shopId">店铺ID</param>
        /// <param name="pageIndex">当前页码</param>
        /// <param name="pageSize">每页显示条数</param>
        /// <param name="pareId"></param>
        /// <returns></returns>
        public override QueryListResult<PtypeInfo> GetPtypeList(IDataBase db,int shopId, int pageIndex, int pageSize, string pareId, string keyword)
        {
            if (db.MultiDb == null || db.MultiDb.DB == null)
            {
                throw new BusinessException("账套信息不能为空");
            }

            // pareId and keyword pass through unchanged; only the database is swapped, so the
            // product-type list is read from the selected account set.
            return base.GetPtypeList(db.MultiDb.DB, shopId, pageIndex, pageSize, pareId, keyword);
        }

        /// <summary>
        /// 新增商品
        /// </summary>
        /// <param name="shopId">店铺ID</param>
        /// <param name="pIds">商品编号组</param>
        /// <returns></returns>
        public override bool AddRaldalinSyncProduct(IDataBase db,int shopId, string pIds)
        {
            if (db.MultiDb == null || db.MultiDb.DB == null)
            {
                throw new BusinessException("账套信息不能为空");
            }
            // pIds is a single string of product numbers handed on as-is, and the add runs against
            // that account set's database.
            return base.AddRaldalinSyncProduct(db.MultiDb.DB, shopId, pIds);
        }

        /// <summary>
        /// 获取商品新增关系列表
        /// </summary>
        /// <param name="raldalinConfig">配置对象</param>
        /// <param name="pageIndex">当前页码</param>
        /// <param name="pageSize">每页显示条数</param>
        /// <returns></returns>
        public override QueryListResult<RaldalinProductRelations> GetAddProduct(IDataBase db,RaldalinConfig raldalinConfig,int pageIndex, int pageSize)
        {
            if (db.MultiDb == null || db.MultiDb.DB == null)
            {
                throw new BusinessException("账套信息不能为空");
            }
            // This is the page-based counterpart of Product.GetAddProduct, using pageIndex and
            // pageSize in place of a top count.
            return base.GetAddProduct(db.MultiDb.DB, raldalinConfig, pageIndex, pageSize);
        }
    }
}
