using RALDALIN.Client.Infrastructure.DataBase;
using RALDALIN.Client.Model;
using RALDALIN.Client.Model.Enum;
using System;
using System.Collections.Generic;

namespace RALDALIN.Client.Business.Sync.ERP.Interface
{
    public abstract partial class IProduct
    {
        /// <summary>
        /// 口味尺码列表 (the flavour and size list of an ERP that has them); other ERPs lack the feature.
        /// </summary>
        public virtual List<BaseModel> GetNormList(IDataBase db)
        {
            throw new NotImplementedException("该Erp不支持该功能");
        }

        /// <summary>
        /// 商品的规格对应关系 (the store SKUs matched to one ERP product, one row a flavour/size).
        /// </summary>
        public virtual List<RaldalinProductRelationsDetail> GetProductRelationsDetails(IDataBase db, int shopId, int erpProductId)
        {
            throw new NotImplementedException("该Erp不支持该功能");
        }

        /// <summary>
        /// 按排序方式取商城商品的ERP商品编号 (the ERP ids of the matched products in the chosen order).
        /// </summary>
        public virtual List<string> GetEcShopProductIdBySortType(IDataBase db, EProductSortType sortType)
        {
            throw new NotImplementedException("该Erp不支持该功能");
        }
    }
}
