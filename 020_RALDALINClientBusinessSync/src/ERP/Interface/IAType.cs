/*
 * Abstract lookup surface for receipt/payment types and their links to settlement types. Every
 * method here is a placeholder. List queries return a new, empty QueryListResult, and single
 * lookups and the ERP-code lookup return null. A derived class for each ERP supplies the real
 * queries, so callers must handle an empty or null result when a version does not override a
 * method.
 */
using RALDALIN.Client.Business.Sync.RALDALIN;
using RALDALIN.Client.Infrastructure.DataBase;
using RALDALIN.Client.Model;
using RALDALIN.Client.Model.Enum;
using System.Collections.Generic;

namespace RALDALIN.Client.Business.Sync.ERP.Interface
{
    public abstract class IAType
    {
        /// <summary>
        /// 查询收支方式列表
        /// </summary>
        public virtual QueryListResult<AtypeModel> GetList(IDataBase db,RaldalinConfig raldalinConfig,int pageIndex,int pageSize)
        {
            // No paging is applied here; pageIndex and pageSize only matter in overrides.
            return new QueryListResult<AtypeModel>();
        }

        /// <summary>
        /// 通过收支类型编码获取收支类型（从缓存中获取）
        /// </summary>
        public virtual AtypeModel GetAtypeById(IDataBase db, string rec)
        {
            // Null means "not found or not supported", so callers must null-check before using the
            // type.
            return null;
        }

        /// <summary>
        /// 获取收支方式定义中的【交易类型】
        /// </summary>
        public virtual AtypeModel GetAtypeByEcshopPayId(IDataBase db, int shopId, string ecshopPayId)
        {
            return null;
        }

        /// <summary>
        /// 获取收支方式定义中的【交易类型名称】
        /// </summary>
        public virtual AtypeModel GetAtypeByEcshopPayName(IDataBase db, int shopId, string ecshopPayName)
        {
            return null;
        }

        /// <summary>
        /// 获取收支方式中的【ERP交易类型编码】（一个支付方式可能对应多个erp收支方式）
        /// </summary>
        public virtual List<AtypeModel> GetAtypeByErpPayCode(IDataBase db,int shopId, List<string> erpPayCodes)
        {
            // Returns null rather than an empty list, so code that iterates the result needs a
            // null check.
            return null;
        }


        /// <summary>
        /// 查询收支类型与对账类型关联列表
        /// </summary>
        public virtual QueryListResult<StypeAtypeModel> GetStypeAtypeList(IDataBase db, RaldalinConfig raldalinConfig, int pageIndex, int pageSize)
        {
            // Same empty-result default as GetList.
            return new QueryListResult<StypeAtypeModel>();
        }
    }
}
