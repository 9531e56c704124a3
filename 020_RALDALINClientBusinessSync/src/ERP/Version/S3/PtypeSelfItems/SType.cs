/*
 * Makes the S3 V50 SType behaviour available in this namespace unchanged; the subclass adds no
 * members.
 */
using System;
using RALDALIN.Client.Infrastructure.DataBase;
using RALDALIN.Client.Model;
using RALDALIN.Client.Infrastructure.Extension;
using RALDALIN.Client.Infrastructure;

namespace RALDALIN.Client.Business.Sync.ERP.Version.S3.PtypeSelfItems
{
    public class SType : S3.V50.SType
    {
    }
}
