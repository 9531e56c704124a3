/*
 * Order handling for this ERP version, inheriting unchanged from the QF Base OrderM4.
 */
using RALDALIN.Client.Model;
using RALDALIN.Client.Infrastructure.DataBase;
using RALDALIN.Client.Model.APIResult;
using System;



namespace RALDALIN.Client.Business.Sync.ERP.Version.QFQX.QFQXII93
{
    public class OrderM4 : global::RALDALIN.Client.Business.Sync.ERP.Version.QF.Base.OrderM4
    {
    }
}
