/*
 * Declares the two overridable entry points for listing receivable and payable totals per
 * counterparty. Each one throws NotImplementedException, so any subclass whose callers reach it
 * must override it.
 */
using RALDALIN.Client.Infrastructure;
using RALDALIN.Client.Infrastructure.DataBase;
using RALDALIN.Client.Infrastructure.Extension;
using RALDALIN.Client.Model;
using RALDALIN.Client.Model.LANMENEX;
using RALDALIN.Client.Model.QueryParam;
using System;
using System.Data.SqlClient;
using RALDALIN.SDK.BelvaLix;
using RALDALIN.Msg.Push;


namespace RALDALIN.Client.Business.Sync.ERP.Interface
{
    public abstract partial class IWLZ
    {
        protected virtual BTypeWLZApiPageResult<BTypeWLZModel> GetWLZListByUser(IDataBase db, BTypeWLZQueryParam model)
        {
            throw new NotImplementedException();
        }
        protected virtual BTypeWLZApiPageResult<BTypeWLZModel> GetWLZListAll(IDataBase db, BTypeWLZQueryParam model)
        {
            throw new NotImplementedException();
        }
    }
}
