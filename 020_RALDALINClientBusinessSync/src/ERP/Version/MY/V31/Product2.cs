/*
 * Declares Product2 for this version with no members, so every behavior comes from the inherited
 * FZNET10 Product2.
 */
using System;
using RALDALIN.Client.Infrastructure.Extension;
using RALDALIN.Client.Infrastructure.DataBase;
using RALDALIN.Client.Infrastructure;
using RALDALIN.Client.Model;

namespace RALDALIN.Client.Business.Sync.ERP.Version.MY.V31
{
    public class Product2 : global::RALDALIN.Client.Business.Sync.ERP.Version.FZ.FZNET10.Product2
    {
    }

}
