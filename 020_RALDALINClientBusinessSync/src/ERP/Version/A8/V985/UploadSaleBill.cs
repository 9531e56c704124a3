/*
 * Exposes Base.UploadSaleBill unchanged as the V985 class, adding nothing.
 */
using System;
using RALDALIN.Client.Infrastructure.DataBase;
using RALDALIN.Client.Model;

namespace RALDALIN.Client.Business.Sync.ERP.Version.A8.V985
{
    public class UploadSaleBill : Base.UploadSaleBill
    {
    }
}
