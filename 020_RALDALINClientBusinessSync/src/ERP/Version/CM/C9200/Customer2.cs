/*
 * Empty subclass of CMSQIIV200.Customer2; all its behaviour is inherited, so changes belong in
 * that base class.
 */
using System;
using RALDALIN.Client.Infrastructure.DataBase;
using RALDALIN.Client.Model;
using RALDALIN.Client.Business.Sync.Utils;
using RALDALIN.Client.Infrastructure.Extension;
using RALDALIN.Client.Model.APIResult;
using RALDALIN.Client.Business.Sync.ERP;

namespace RALDALIN.Client.Business.Sync.ERP.Version.CM.C9200
{
    public class Customer2 : CMSQIIV200.Customer2
    {
     
    }
}
