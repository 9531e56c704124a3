/*
 * Makes the S3 V68 UpInOrder behaviour available in this namespace; the subclass adds and
 * overrides nothing.
 */
using System;
using RALDALIN.Client.Infrastructure;
using RALDALIN.Client.Model;
using RALDALIN.Client.Infrastructure.DataBase;
using RALDALIN.Client.Infrastructure.Extension;
using RALDALIN.Client.Business.Sync.Utils;
using RALDALIN.Client.Model.QueryParam;

namespace RALDALIN.Client.Business.Sync.ERP.Version.S3.PtypeSelfItems
{
    public class UpInOrder : S3.V68.UpInOrder
    {

    }
}
