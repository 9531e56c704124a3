using System;
using RALDALIN.Client.Infrastructure.DataBase;
using RALDALIN.Client.Infrastructure;
using RALDALIN.Client.Model.QueryParam;
using RALDALIN.Client.Model;
using RALDALIN.Client.Infrastructure.Extension;


using RALDALIN.Client.Model.ERP.S3_Model;
using RALDALIN.Client.Business.Sync.Utils;

using RALDALIN.Client.Business.Sync.PolyModel;
using RALDALIN.Client.Business.Sync;

using RALDALIN.Client.Model.Kafka;
using RALDALIN.Client.Model.MARS;

namespace RALDALIN.Client.Business.Sync.ERP.Version.S3.PtypeSelfItems
{
    public class UpOutOrder : S3.V68.UpOutOrder
    {
    }
}
