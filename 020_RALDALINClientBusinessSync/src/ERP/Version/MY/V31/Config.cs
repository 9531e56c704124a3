using System;

using RALDALIN.Client.Model;
using RALDALIN.Client.Model.RaldalinModel;
using RALDALIN.Client.Infrastructure.DataBase;
using RALDALIN.Client.Infrastructure.Extension;
using RALDALIN.Client.Infrastructure;
using RALDALIN.Framework.Utility;
using RALDALIN.Client.Model.QueryParam;
using RALDALIN.Client.Model.Request;
using RALDALIN.Client.Business.Sync.ERP.Interface;
using  RALDALIN.Client.Business.Sync.ERP.Version.CHL;
using  RALDALIN.Client.Business.Sync.ERP.Version.CJ;
using  RALDALIN.Client.Business.Sync.ERP.Version.FZ.FZNET10;
using  RALDALIN.Client.Business.Sync.ERP.Version.YX;
using  RALDALIN.Client.Business.Sync.ERP.Version.ML;
using  RALDALIN.Client.Business.Sync.ERP.Version.QP;
using  RALDALIN.Client.Business.Sync.ERP.Version.MS;
using  RALDALIN.Client.Business.Sync.ERP.Version.JB;
using  RALDALIN.Client.Business.Sync.ERP.Version.MF;
using  RALDALIN.Client.Business.Sync.ERP.Version.FZ;
using  RALDALIN.Client.Business.Sync.ERP.Version.MY;
using  RALDALIN.Client.Business.Sync.ERP.Version.LDZ;
using  RALDALIN.Client.Business.Sync.ERP.Version.DY.DY3;
using Newtonsoft.Json;

namespace RALDALIN.Client.Business.Sync.ERP.Version.MY.V31
{
    public class Config : FZ.FZNET10.Config
    {
    }
}
