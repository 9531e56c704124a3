using RALDALIN.Client.Business.Sync.ERP.Interface;
using RALDALIN.Client.Infrastructure;
using RALDALIN.Client.Infrastructure.DataBase;
using RALDALIN.Client.Infrastructure.Extension;
using RALDALIN.Client.Model;
using RALDALIN.Client.Model.LANMENEX;
using RALDALIN.Client.Model.QueryParam;

namespace RALDALIN.Client.Business.Sync.ERP.Version.CM.Base
{
    /// <summary>
    /// 往来帐 业务
    /// </summary>
    public class WLZ : IWLZ
    {
        /// <summary>
        /// 获取往来账数据
        /// </summary>
        /// <param name="db"></param>
        /// <param name="model"></param>
        /// <returns></returns>
        public override BTypeWLZByUserApiPageResult<QCTWLZSaleAccountModel> GetSaleAccountList(IDataBase db, WLZQueryParam model)
        {
            // The configured version for the shop is mapped before the check, so the substring
            // "RENMETRA" is tested against the mapped name, not against the raw setting.
            string VersionName = WebConfigHelper.GetappSettings(model.shopId, "Version");
            VersionName = Version.SyncFactoryHelper.GetVersionMapper(SyncFactory.ClassName.WLZ, VersionName);
            // The check is a substring match, so any mapped name that contains "RENMETRA" takes the
            // RENMETRA path.
            if (VersionName.Contains("RENMETRA"))
            {
                return GetSaleAccountListRENMETRA(db, model);
            }
            return GetSaleAccountListC9(db, model);
        }

        /// <summary>
        /// CM 商祺前置机版，获取往来账数据
        /// </summary>
        /// <param name="db"></param>
        /// <param name="model"></param>
        /// <returns></returns>
        public virtual BTypeWLZByUserApiPageResult<QCTWLZSaleAccountModel> GetSaleAccountListRENMETRA(IDataBase db, WLZQueryParam model)
        {
            BTypeWLZByUserApiPageResult<QCTWLZSaleAccountModel> result = new BTypeWLZByUserApiPageResult<QCTWLZSaleAccountModel>();
            // The list is null rather than empty, so callers must check for null before they
            // enumerate it. The counts are zero and the paging values are echoed back.
            result.list = null;
            result.pageCount = 0;
            result.pageSize = model.pageSize;
            result.pageIndex = model.pageIndex;
            result.total = 0;
            return result;
        }

        /// <summary>
        /// CM基础版 获取往来账数据
        /// </summary>
        /// <param name="db"></param>
        /// <param name="model"></param>
        /// <returns></returns>
        public virtual BTypeWLZByUserApiPageResult<QCTWLZSaleAccountModel> GetSaleAccountListC9(IDataBase db, WLZQueryParam model)
        {
            BTypeWLZByUserApiPageResult<QCTWLZSaleAccountModel> result = new BTypeWLZByUserApiPageResult<QCTWLZSaleAccountModel>();
            // This is the same empty-page result as the RENMETRA path, with a null list, zero counts
            // and the request's paging echoed back, so both editions currently return no ledger
            // rows.
            result.list = null;
            result.pageCount = 0;
            result.pageSize = model.pageSize;
            result.pageIndex = model.pageIndex;
            result.total = 0;
            return result;
        }
    }
}
