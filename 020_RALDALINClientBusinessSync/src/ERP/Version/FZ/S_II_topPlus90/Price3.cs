using RALDALIN.Client.Business.Sync.ERP.Interface;
using RALDALIN.Client.Infrastructure;
using RALDALIN.Client.Infrastructure.DataBase;
using RALDALIN.Client.Model;
using RALDALIN.Msg.Push;
using System;

namespace RALDALIN.Client.Business.Sync.ERP.Version.FZ.S_II_topPlus90
{
    /// <summary>
    /// This adds no members, so its behavior is entirely that of the S_II_topPlus88 Price3.
    /// </summary>
    public class Price3 : global::RALDALIN.Client.Business.Sync.ERP.Version.FZ.S_II_topPlus88.Price3
    {
    }
}
