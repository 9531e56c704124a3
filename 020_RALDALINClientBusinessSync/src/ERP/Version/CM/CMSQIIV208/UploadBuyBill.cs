/*
 * Inherits CMSQIIV205.UploadBuyBill unchanged and declares no members of its own.
 */
using System;
using RALDALIN.Client.Model.Result;
using Newtonsoft.Json;

namespace RALDALIN.Client.Business.Sync.ERP.Version.CM.CMSQIIV208
{
    public class UploadBuyBill : CMSQIIV205.UploadBuyBill
    {

    }
}
