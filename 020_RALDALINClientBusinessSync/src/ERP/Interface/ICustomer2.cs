/*
 * Abstract base for customer operations against an ERP database. The query-object overload of
 * GetCustomerCanNot only unpacks its fields into the parameter overload, whose base body throws.
 * Every subclass must implement the Btype listing and the sync-customer insert.
 */
using System;

using RALDALIN.Client.Infrastructure.DataBase;
using RALDALIN.Client.Model;
using RALDALIN.Client.Model.QueryParam;

using RALDALIN.Client.Business.Sync.CustomEx;
using RALDALIN.Client.Business.Sync.ERP;

namespace RALDALIN.Client.Business.Sync.ERP.Interface
{
    public abstract class ICustomer2
    {
        public virtual QueryListResult<RaldalinCustomerRelations> GetCustomerCanNot(
            IDataBase db, RaldalinConfig cfg
            , string ReasonType, string ErpCustomerNo
            , string ErpCustomerName, int pageCurrent, int pageSize
            )
        {
            throw new NotImplementedException();
        }

        /// <summary>
        /// Overriding the parameter overload is enough to serve both signatures. Note that
        /// query.pageIndex is passed as pageCurrent, and a null query throws when its fields are
        /// read.
        /// </summary>
        public virtual QueryListResult<RaldalinCustomerRelations> GetCustomerCanNot(
            IDataBase db
            , RaldalinConfig cfg
            , GetCustomerCanNotQuery query
            )
        {
            return this.GetCustomerCanNot(
                db, cfg
                , query.ReasonType, query.ErpCustomerNo
                , query.ErpCustomerName, query.pageIndex, query.pageSize
                );
        }

        public abstract QueryListResult<BtypeInfo> GetBtypeList(IDataBase db, int shopId, int pageIndex, int pageSize, string pareId, string keyword);

        public abstract bool AddRaldalinSyncCustomer(IDataBase db, int shopId, string bIds);
    }
}
