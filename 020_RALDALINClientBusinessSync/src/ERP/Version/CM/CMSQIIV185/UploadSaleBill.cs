/*
 * UploadSaleBill declares nothing and reuses the base UploadSaleBill as is.
 */
using System;

namespace RALDALIN.Client.Business.Sync.ERP.Version.CM.CMSQIIV185
{
    public class UploadSaleBill : Base.UploadSaleBill
    {

    }
}
