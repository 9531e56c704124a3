/*
 * Declares the base stock type for this ERP version, which implements IStock and adds no members
 * of its own.
 */
using System;
using RALDALIN.Client.Business.Sync.ERP.Interface;
using RALDALIN.Client.Infrastructure.DataBase;
using RALDALIN.Client.Model;
using RALDALIN.Client.Infrastructure;
using RALDALIN.Client.Infrastructure.Extension;

namespace RALDALIN.Client.Business.Sync.ERP.Version.QSZG.Base
{
    public class Stock : IStock
    {
    }

}
