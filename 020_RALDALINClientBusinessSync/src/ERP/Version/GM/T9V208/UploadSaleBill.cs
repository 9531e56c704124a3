using System;
using RALDALIN.SDK.XW.ModelResult;
using RALDALIN.SDK.XW.ModelParam;
using RALDALIN.Client.Infrastructure;
using RALDALIN.Client.Model;
using RALDALIN.Client.Model.RaldalinAction;
using RALDALIN.Client.Model.Sync;
using RALDALIN.SDK.XW;
using RALDALIN.Client.Infrastructure.DataBase;
using RALDALIN.Client.Infrastructure.Extension;
using Dos.ORM;
using RALDALIN.Client.Model.LANMENEX.Client;
using RALDALIN.Client.Business.Sync.CustomEx;
using RALDALIN.Client.Business.Sync.Common;
using RALDALIN.Client.Business.XmlMsg.ErpAction.SO;
using RALDALIN.Client.Business.XmlMsg.ErpAction;
using RALDALIN.Client.Business.XmlMsg;
using RALDALIN.Client.Model.Xml.SO;
using RALDALIN.Client.Business.Sync.ERP.Version.CM;

namespace RALDALIN.Client.Business.Sync.ERP.Version.GM.T9V208
{
    /// <summary>
    /// Sale bill upload for T9V208 is inherited as is from T9V205. Override here only when this
    /// version's upload format differs.
    /// </summary>
    public class UploadSaleBill : T9V205.UploadSaleBill
    {
    }
}
