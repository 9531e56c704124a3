/*
 * UploadBuyBill inherits all of its behaviour from T9V205.UploadBuyBill without change.
 */
using System;
using RALDALIN.Client.Infrastructure;
using RALDALIN.Client.Model;
using RALDALIN.Client.Infrastructure.DataBase;
using RALDALIN.Client.Infrastructure.Extension;

namespace RALDALIN.Client.Business.Sync.ERP.Version.GM.T9V208
{
    public class UploadBuyBill : T9V205.UploadBuyBill
    {
    }
}
