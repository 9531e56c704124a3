/*
 * Provides V989.UploadSaleBill behaviour under the V99 namespace, adding no members of its own.
 */
using System;
using RALDALIN.Client.Business.Sync.ERP.Version.A8.V989;
using RALDALIN.Client.Infrastructure.DataBase;
using RALDALIN.Client.Model;

namespace RALDALIN.Client.Business.Sync.ERP.Version.A8.V99
{
    public class UploadSaleBill : V989.UploadSaleBill
    {
        
    }
}
