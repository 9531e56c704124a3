namespace RALDALIN.Client.Business.Sync.ERP.Version.HH.V130
{
    using RALDALIN.Client.Business.Sync.CustomEx;
    using RALDALIN.Client.Business.Sync.ERP.Interface;
    using RALDALIN.Client.Business.Sync.HH;
    using RALDALIN.Client.Business.Sync.TaskProcessing;
    using RALDALIN.Client.Infrastructure.DataBase;
    using RALDALIN.Client.Infrastructure.Extension;
    using RALDALIN.Client.Infrastructure.HttpCom;
    using RALDALIN.Client.Model.OrderModel;
    using RALDALIN.Client.Model.ReponseModel;
    using System;

    /// <summary>
    /// Has no members of its own; everything comes from IWmsBillCode.
    /// </summary>
    public class WmsBillCode : IWmsBillCode
    {

    }

}
