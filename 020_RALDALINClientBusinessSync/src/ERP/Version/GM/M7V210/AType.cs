/*
 * Account queries for this version come entirely from T9V210.AType; the class declares no members
 * and overrides nothing.
 */
using RALDALIN.Client.Business.Sync.ERP.Interface;
using RALDALIN.Client.Business.Sync.MyDBHelper;
using RALDALIN.Client.Business.Sync.Utils;
using RALDALIN.Client.Infrastructure;
using RALDALIN.Client.Infrastructure.DataBase;
using RALDALIN.Client.Infrastructure.Extension;
using RALDALIN.Client.Model;
using System;



namespace RALDALIN.Client.Business.Sync.ERP.Version.GM.M7V210
{
    public class AType : global::RALDALIN.Client.Business.Sync.ERP.Version.GM.T9V210.AType
    {
        
    }
}
