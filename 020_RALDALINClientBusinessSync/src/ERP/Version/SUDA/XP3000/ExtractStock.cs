/*
 * XP3000 stock extraction, inherited unchanged from the SUDA base class.
 */
using System;

namespace RALDALIN.Client.Business.Sync.ERP.Version.SUDA.XP3000
{
    public class ExtractStock:Base.ExtractStock
    {
    }
}
