/*
 * Reuses the S_II_topPlus88 buy logic unchanged for this version by inheriting it and adding
 * nothing.
 */
using RALDALIN.Client.Business.Sync.ERP.Version.FZ.S_II_topPlus88;
using RALDALIN.Client.Model;
using RALDALIN.Client.Model.MethodResult;
using System;

namespace RALDALIN.Client.Business.Sync.ERP.Version.FZ.FZNET97
{
    public class Buy: S_II_topPlus88.Buy
    {
    }
}
