/*
 * Product extractor with no members of its own; all product extraction comes from the base
 * ExtractProduct class.
 */
using RALDALIN.Client.Business.Sync.ERP.Interface;
using RALDALIN.Client.Business.Sync.ERP.Version.YSRJ.Base;
using System;

namespace RALDALIN.Client.Business.Sync.ERP.Version.YSRJ.YSRJDiffByStock
{
    public class ExtractProduct : global::RALDALIN.Client.Business.Sync.ERP.Version.YSRJ.Base.ExtractProduct
    {
    }
}
