/*
 * Subclasses V98's OrderM2 without changes, so V984 uses V98's order import; V985's OrderM2
 * derives from this class.
 */
using System;
using RALDALIN.Client.Infrastructure.DataBase;
using RALDALIN.Client.Model;
using RALDALIN.Client.Business.Sync.RALDALIN;
using RALDALIN.Client.Infrastructure.Extension;
using RALDALIN.Client.Model.QueryParam;
using RALDALIN.Client.Model.QueryResult;


namespace RALDALIN.Client.Business.Sync.ERP.Version.A8.V984
{
    public class OrderM2 : V98.OrderM2
    {

    }
}
