/*
 * Empty subclass of CMSQIIV185.Customer2; all its behaviour is inherited, so changes belong in
 * that base class.
 */
using RALDALIN.Client.Infrastructure.DataBase;
using RALDALIN.Client.Model;
using System;
using RALDALIN.Client.Business.Sync.Utils;
using RALDALIN.Client.Infrastructure.Extension;
using RALDALIN.Client.Model.APIResult;
using RALDALIN.Client.Business.Sync.ERP;

namespace RALDALIN.Client.Business.Sync.ERP.Version.CM.CMNET185
{
    public class Customer2 : CMSQIIV185.Customer2
    {
     
    }
}
