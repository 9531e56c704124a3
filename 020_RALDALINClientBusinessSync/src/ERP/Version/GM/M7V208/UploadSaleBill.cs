/*
 * Sale-bill upload for this version is T9V208.UploadSaleBill unchanged. Its empty public
 * constructor implicitly runs the base parameterless constructor, and no method is overridden.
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


namespace RALDALIN.Client.Business.Sync.ERP.Version.GM.M7V208
{
    public class UploadSaleBill : global::RALDALIN.Client.Business.Sync.ERP.Version.GM.T9V208.UploadSaleBill
    {
        public UploadSaleBill()
        {

        }
    }
}
