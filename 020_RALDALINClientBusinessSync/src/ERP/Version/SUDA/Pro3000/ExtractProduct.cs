/*
 * Pro3000 product extraction, taking all its behaviour unchanged from the SUDA base
 * ExtractProduct, with no members of its own.
 */
using RALDALIN.Client.Business.Sync.ERP.Version.SUDA.Base;
using RALDALIN.Client.Infrastructure.DataBase;
using RALDALIN.Client.Infrastructure.Extension;
using RALDALIN.Client.Model;
using RALDALIN.Client.Model.QueryParam;
using System;


namespace RALDALIN.Client.Business.Sync.ERP.Version.SUDA.Pro3000
{
    public class ExtractProduct : Base.ExtractProduct
    {

    }
}
