/*
 * Gives the WLL variant its product extraction by inheriting the base ExtractProduct unchanged, so
 * all of its behaviour comes from that base.
 */
using RALDALIN.Client.Infrastructure.Extension;
using RALDALIN.Client.Model;
using RALDALIN.Client.Infrastructure.DataBase;
using RALDALIN.Client.Infrastructure;
using RALDALIN.Client.Model.QueryParam;

namespace RALDALIN.Client.Business.Sync.ERP.Version.QSZG.WLL
{
    public class ExtractProduct : global::RALDALIN.Client.Business.Sync.ERP.Version.QSZG.Base.ExtractProduct
    {
  
    }
}
