/*
 * XP3000 order extraction, inherited unchanged from the SUDA base class.
 */
using System;

namespace RALDALIN.Client.Business.Sync.ERP.Version.SUDA.XP3000
{
    public class ExtractOrder:Base.ExtractOrder
    {

    }
}
