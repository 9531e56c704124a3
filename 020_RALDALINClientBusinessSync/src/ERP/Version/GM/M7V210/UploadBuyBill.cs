/*
 * Purchase-bill upload for this version is T9V210.UploadBuyBill unchanged. The class body is
 * empty, so every method, including any upload logic, is inherited.
 */
using RALDALIN.Client.Model.MethodResult;
using RALDALIN.Client.Business.Sync.ERP.Interface;
using RALDALIN.Client.Business.Sync.MyDBHelper;
using RALDALIN.Client.Business.Sync.RALDALIN;
using RALDALIN.Client.Infrastructure;
using RALDALIN.Client.Infrastructure.DataBase;
using RALDALIN.Client.Infrastructure.Extension;
using System;
using System.Data.SqlClient;
using RALDALIN.Client.Model.APIResult;
using RALDALIN.Client.Model;
using RALDALIN.Client.Business.Sync.Utils;

namespace RALDALIN.Client.Business.Sync.ERP.Version.GM.M7V210
{
    public class UploadBuyBill : global::RALDALIN.Client.Business.Sync.ERP.Version.GM.T9V210.UploadBuyBill
    {

    }
}
