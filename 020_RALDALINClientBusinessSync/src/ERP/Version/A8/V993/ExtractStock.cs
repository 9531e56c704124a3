/*
 * Adds nothing of its own; all stock-extraction behaviour comes from the base ExtractStock.
 */
using System;

namespace RALDALIN.Client.Business.Sync.ERP.Version.A8.V993
{
    public class ExtractStock : global::RALDALIN.Client.Business.Sync.ERP.Version.A8.Base.ExtractStock
    {
    }
}
