/*
 * Reuses the HH base product extraction unchanged for the V133 version namespace, so all of its
 * behavior comes from the inherited base ExtractProduct class.
 */
using System;
using RALDALIN.Client.Model.RALDALINClientResult;
using RALDALIN.Client.Infrastructure.DataBase;
using RALDALIN.Client.Business.Sync.CustomEx;
using RALDALIN.Client.Business.Sync.MyDBHelper;
using RALDALIN.Client.Infrastructure.Extension;
using RALDALIN.Client.Model;
using RALDALIN.Client.Business.Sync.RALDALIN;

namespace RALDALIN.Client.Business.Sync.ERP.Version.HH.V133
{
    public class ExtractProduct : global::RALDALIN.Client.Business.Sync.ERP.Version.HH.Base.ExtractProduct
    {
    }
}
