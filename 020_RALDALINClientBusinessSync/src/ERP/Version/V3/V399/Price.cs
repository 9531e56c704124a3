/*
 * Exports the A8.V99 Price implementation under IPrice through MEF for this version, unchanged and
 * with no members of its own.
 */
using RALDALIN.Client.Business.Sync.ERP.Version.A8.V99;
using RALDALIN.Client.Infrastructure.DataBase;
using RALDALIN.Client.Infrastructure.Extension;
using RALDALIN.Client.Model;
using RALDALIN.Client.Model.Request;
using System;
using System.ComponentModel.Composition;

namespace RALDALIN.Client.Business.Sync.ERP.Version.V3.V399
{
    [Export(typeof(ERP.Interface.IPrice))]
    public class Price : A8.V99.Price
    {
    }
}
