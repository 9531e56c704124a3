/*
 * Declares a product extractor with no members of its own, so product extraction runs entirely
 * through the inherited base ExtractProduct logic.
 */
using System;
using RALDALIN.Client.Infrastructure.DataBase;
using RALDALIN.Client.Model.QueryParam;
using RALDALIN.Client.Model;
using RALDALIN.Client.Business.Sync.ERP.Interface;

namespace RALDALIN.Client.Business.Sync.ERP.Version.YSRJ.WHTR
{
    public class ExtractProduct : global::RALDALIN.Client.Business.Sync.ERP.Version.YSRJ.Base.ExtractProduct
    {
    }
}
