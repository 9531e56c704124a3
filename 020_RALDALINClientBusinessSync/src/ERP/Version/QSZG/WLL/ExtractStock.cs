/*
 * Gives the WLL variant its stock extraction by inheriting Base.ExtractStock without adding or
 * overriding anything.
 */
using RALDALIN.Client.Business.Sync.ERP.Version.QSZG.Base;
using RALDALIN.Client.Infrastructure.DataBase;
using RALDALIN.Client.Infrastructure.Extension;
using RALDALIN.Client.Model;

namespace RALDALIN.Client.Business.Sync.ERP.Version.QSZG.WLL
{
    public class ExtractStock : Base.ExtractStock
    {

    }
}
