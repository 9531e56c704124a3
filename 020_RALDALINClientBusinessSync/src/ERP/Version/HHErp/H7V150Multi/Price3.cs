/*
 * Adds nothing to the H7V150 Price3 behaviour; it only gives that behaviour a class in the
 * multi-database namespace.
 */
using RALDALIN.Client.Business.Sync.CustomEx;
using RALDALIN.Client.Business.Sync.ERP;
using RALDALIN.Client.Business.Sync.ERP.Version.HH.Base;
using RALDALIN.Client.Business.Sync.Utils;
using RALDALIN.Client.Infrastructure.DataBase;
using RALDALIN.Client.Infrastructure.Extension;
using RALDALIN.Client.Model;
using System;

namespace RALDALIN.Client.Business.Sync.ERP.Version.HHErp.H7V150Multi
{
    public class Price3 : H7V150.Price3
    {
     
    }
}
