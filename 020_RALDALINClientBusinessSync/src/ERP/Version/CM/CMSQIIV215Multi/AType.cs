/*
 * Sends each payment-method lookup to the account database held in db.MultiDb.DB and reuses the
 * inherited CMSQIIV210 query for it. Every override first checks that db.MultiDb and its DB are
 * both set and throws a BusinessException if not. A caller must therefore attach the account
 * database to the connection before calling. The outer connection is never queried here.
 */
using RALDALIN.Client.Infrastructure.DataBase;
using RALDALIN.Client.Model;
using System;
using System.Collections.Generic;
using RALDALIN.Client.Infrastructure.Extension;
using RALDALIN.Client.Business.Sync.CustomEx;



namespace RALDALIN.Client.Business.Sync.ERP.Version.CM.CMSQIIV215Multi
{
    /// <summary>
    /// The query logic comes unchanged from CMSQIIV210.AType; only the connection it runs on is
    /// swapped.
    /// </summary>
    public class AType : CMSQIIV210.AType
    {
        /// <summary>
        /// 获取付款方式列表
        /// 多账套，调用主账套下所有账套数据
        /// </summary>
        /// <param name="db"></param>
        /// <returns></returns>
        public override QueryListResult<AtypeModel> GetList(IDataBase db, RaldalinConfig raldalinConfig, int pageIndex, int pageSize)
        {
            // A null MultiDb and a MultiDb without DB both stop the call here with the same
            // message, before any query runs.
            if (db.MultiDb == null || db.MultiDb.DB == null)
                throw new BusinessException("账套信息不能为空");
            // The paging values pass through untouched, so the base list query pages over the
            // account database instead of db.
            return base.GetList(db.MultiDb.DB, raldalinConfig, pageIndex, pageSize);
        }

        /// <summary>
        /// 通过erpcode获取付款方式（查询单条数据）
        /// </summary>
        /// <param name="db"></param>
        /// <param name="rec"></param>
        /// <returns></returns>
        public override AtypeModel GetAtypeById(IDataBase db, string rec)
        {
            if (db.MultiDb == null || db.MultiDb.DB == null)
                throw new BusinessException("账套信息不能为空");
            return base.GetAtypeById(db.MultiDb.DB, rec);
        }

        /// <summary>
        /// 通过ecshopPayId获取付款方式（查询单条数据）
        /// </summary>
        /// <param name="db"></param>
        /// <param name="shopId"></param>
        /// <param name="ecshopPayId"></param>
        /// <returns></returns>
        public override AtypeModel GetAtypeByEcshopPayId(IDataBase db, int shopId, string ecshopPayId)
        {
            if (db.MultiDb == null || db.MultiDb.DB == null)
                throw new BusinessException("账套信息不能为空");
            return base.GetAtypeByEcshopPayId(db.MultiDb.DB, shopId, ecshopPayId);
        }

        /// <summary>
        /// 通过getAtypeByEcshopPayName获取付款方式（查询单条数据）
        /// </summary>
        /// <param name="db"></param>
        /// <param name="shopId"></param>
        /// <param name="ecshopPayName"></param>
        /// <returns></returns>
        public override AtypeModel GetAtypeByEcshopPayName(IDataBase db, int shopId, string ecshopPayName)
        {
            if (db.MultiDb == null || db.MultiDb.DB == null)
                throw new BusinessException("账套信息不能为空");
            return base.GetAtypeByEcshopPayName(db.MultiDb.DB, shopId, ecshopPayName);
        }

        /// <summary>
        /// 通过getAtypeByErpPayCode获取付款方式（查询单条数据）
        /// </summary>
        /// <param name="db"></param>
        /// <param name="shopId"></param>
        /// <param name="erpPayCodes"></param>
        /// <returns></returns>
        public override List<AtypeModel> GetAtypeByErpPayCode(IDataBase db, int shopId, List<string> erpPayCodes)
        {
            if (db.MultiDb == null || db.MultiDb.DB == null)
                throw new BusinessException("账套信息不能为空");
            // The code list is forwarded as given, so an empty list behaves exactly as the base
            // method treats it.
            return base.GetAtypeByErpPayCode(db.MultiDb.DB, shopId, erpPayCodes);
        }
    }
}
