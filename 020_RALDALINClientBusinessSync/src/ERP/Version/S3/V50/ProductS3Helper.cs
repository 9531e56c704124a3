using System;
using RALDALIN.Client.Model;
using RALDALIN.SDK.RENMETRA; 

namespace RALDALIN.Client.Business.Sync.ERP.Version.S3.V50
{
    /// <summary>
    /// Adds nothing, so the V50 version builds exactly the same product SQL as the V20 helper.
    /// </summary>
    public class ProductS3Helper : S3.V20.ProductS3Helper
    {

    }
}
