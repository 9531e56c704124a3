/*
 * Declares no members and keeps the inherited CMSQIIV185 UploadSaleBill behaviour unchanged.
 */
using RALDALIN.Client.Business.Sync.ERP.Version.CM.Base;
using RALDALIN.Client.Infrastructure.DataBase;
using RALDALIN.Client.Model.RALDALINClientResult;
using System;
using RALDALIN.Client.Business.Sync.ERP.Version.CM.CMSQIIV180;

namespace RALDALIN.Client.Business.Sync.ERP.Version.CM.CMSQIIV190
{
    public class UploadSaleBill : CMSQIIV185.UploadSaleBill
    {
    }
}
