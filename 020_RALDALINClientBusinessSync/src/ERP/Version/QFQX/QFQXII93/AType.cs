using System;
using RALDALIN.Client.Infrastructure.DataBase;
using RALDALIN.Client.Model;
using RALDALIN.Client.Infrastructure.Extends;
using RALDALIN.Client.Business.Sync.Utils;
using System.Xml.Serialization;
using RALDALIN.Client.Model.APIResult;
using RALDALIN.Client.Infrastructure.Extension;
using RALDALIN.Msg.Push;

namespace RALDALIN.Client.Business.Sync.ERP.Version.QFQX.QFQXII93
{
    /// <summary>
    /// AType相关数据操作
    /// </summary>
    public class AType : global::RALDALIN.Client.Business.Sync.ERP.Version.QF.QFIII92.AType
    {
    }
}
