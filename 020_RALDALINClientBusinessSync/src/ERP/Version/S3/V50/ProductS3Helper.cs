using System;
using RALDALIN.Client.Model;
using RALDALIN.SDK.RENMETRA; 

namespace RALDALIN.Client.Business.Sync.ERP.Version.S3.V50
{
    /// <summary>
    /// Adds nothing: the V50 version builds its product SQL with the S3 helper's _V50 queries.
    /// </summary>
    public class ProductS3Helper : S3.ProductS3Helper
    {

    }
}
