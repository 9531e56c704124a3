/*
 * UploadBuyBill declares no members, so every call on it runs the CM.Base.UploadBuyBill behaviour
 * unchanged for this version.
 */
using RALDALIN.Client.Business.Sync.ERP.Interface;
using RALDALIN.Client.Business.Sync.MyDBHelper;
using RALDALIN.Client.Infrastructure;
using RALDALIN.Client.Infrastructure.DataBase;
using RALDALIN.Client.Infrastructure.Extension;
using RALDALIN.Client.Model;
using RALDALIN.Client.Model.MethodResult;
using System;

namespace RALDALIN.Client.Business.Sync.ERP.Version.CM.CMSQIIV185
{
    public class UploadBuyBill : CM.Base.UploadBuyBill
    {

    }
}
