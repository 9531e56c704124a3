/*
 * UploadSaleBill at this version is an empty subclass, so sale bill uploads run entirely through
 * T9V205.UploadSaleBill.
 */
using System;
using RALDALIN.Client.Infrastructure;
using RALDALIN.Client.Model;
using RALDALIN.Client.Infrastructure.DataBase;
using RALDALIN.Client.Infrastructure.Extension;
using RALDALIN.Client.Business.Sync.CustomEx;
using RALDALIN.Client.Business.Sync.ERP.Version.CM;

namespace RALDALIN.Client.Business.Sync.ERP.Version.GM.T9V208
{
    public class UploadSaleBill : T9V205.UploadSaleBill
    {
    }
}
