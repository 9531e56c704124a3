/*
 * Gives the YSRJDiffByStock namespace a Config that adds nothing to Base.Config.
 */
using RALDALIN.Client.Business.Sync.ERP.Version.YSRJ.Base;
using RALDALIN.Client.Infrastructure.DataBase;
using RALDALIN.Client.Infrastructure.Extension;
using System;

namespace RALDALIN.Client.Business.Sync.ERP.Version.YSRJ.YSRJDiffByStock
{
    public class Config : Base.Config
    {
    }
}
