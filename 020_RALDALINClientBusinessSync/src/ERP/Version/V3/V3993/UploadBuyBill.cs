/*
 * Inherits the A8 V993 UploadBuyBill logic unchanged, adding no members of its own.
 */
using RALDALIN.Client.Business.Sync.ERP.Version.A8.V993;
using RALDALIN.Client.Infrastructure.DataBase;
using RALDALIN.Client.Infrastructure.Extension;
using RALDALIN.Client.Model;
using System;

namespace RALDALIN.Client.Business.Sync.ERP.Version.V3.V3993
{
    public class UploadBuyBill: ERP.Version.A8.V993.UploadBuyBill
    {
    }
}
