/*
 * Declares no members, so uploading buy bills here runs the inherited CMSQIIV185 UploadBuyBill
 * code.
 */
using RALDALIN.Client.Infrastructure.DataBase;
using RALDALIN.Client.Model;
using RALDALIN.Client.Model.APIResult;
using RALDALIN.Client.Model.RALDALINClientResult;
using RALDALIN.Client.Business.Sync.ERP.Version.CM.Base;
using System;
using RALDALIN.Client.Business.Sync.ERP.Version.CM.CMSQIIV180;

namespace RALDALIN.Client.Business.Sync.ERP.Version.CM.CMSQIIV190
{
    public class UploadBuyBill : CMSQIIV185.UploadBuyBill
    {
    }
}
