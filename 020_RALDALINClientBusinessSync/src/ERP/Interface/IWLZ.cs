using RALDALIN.Client.Infrastructure;
using RALDALIN.Client.Infrastructure.DataBase;
using RALDALIN.Client.Infrastructure.Extension;
using RALDALIN.Client.Infrastructure.Helper;
using RALDALIN.Client.Model;
using RALDALIN.Client.Model.LANMENEX;
using RALDALIN.Client.Model.QueryParam;
using RALDALIN.Client.Model.SqlEntity;
using RALDALIN.Client.SDK.ERPDataBase.V8;
using RALDALIN.Client.Model.GJP;
using RALDALIN.Client.Infrastructure.Encryption;
using RALDALIN.Client.Business.Sync.Lib;
using RALDALIN.Client.Model.Result.V8;
using RALDALIN.Client.Model.QueryModel;
using RALDALIN.Client.Model.GJPSync;
using RALDALIN.Client.Model.QCTERP.StockBill;
using RALDALIN.Client.Business.Sync.ERP.StockBill.Interface;
using RALDALIN.Client.Business.Sync.ERP.Finance.Interface;
using RALDALIN.Client.Model.SalesBill;
using RALDALIN.Client.Model.SqlModule;
using RALDALIN.Client.Model.QCTERP.User.SelectInfos;
using RALDALIN.Client.Model.QCTERP;
using System.Data.SqlClient;
using RALDALIN.SDK.BelvaLix;
using RALDALIN.Client.Business.Sync.ERP.SDK;
using RALDALIN.Client.Model.Storage;
using RALDALIN.Client.Business.Sync.Common;
using RALDALIN.Client.Model.QCTERP.BasicFile.UnitFile.SaveParams;
using RALDALIN.Msg.Push;
using RALDALIN.Client.Model.QCTERP.Base;
using RALDALIN.Client.Model.QuickQuery;
using RALDALIN.Client.Model.CloudPOS;


namespace RALDALIN.Client.Business.Sync.ERP.Interface
{
    /// <summary>
    /// Base for the partner receivables/payables reports; each ERP version subclass supplies the
    /// queries, and all results come back as one page plus totals computed over every matching
    /// partner.
    /// </summary>
    public abstract class IWLZ : SyncBase, LANMENEX.Interface.I销售账户流水情况表
    {
        /// <summary>
        /// Lists partners filtered by name, code or ids; only partners present in both the partner
        /// table and the ledger result appear.
        /// </summary>
        protected abstract BTypeWLZApiPageResult<BTypeWLZModel> GetWLZListByUser(IDataBase db, BTypeWLZQueryParam model);
        /// <summary>
        /// Lists every partner the ledger returns, with names filled in only for the requested
        /// page.
        /// </summary>
        protected abstract BTypeWLZApiPageResult<BTypeWLZModel> GetWLZListAll(IDataBase db, BTypeWLZQueryParam model);
        /// <summary>
        /// Returns a partner's statement bills, one page of them, with unsettled and prepayment
        /// totals.
        /// </summary>
        public abstract BTypeWLZByUserApiPageResult<QCTWLZSaleAccountModel> GetSaleAccountList(IDataBase db, WLZQueryParam model);
    }
}
