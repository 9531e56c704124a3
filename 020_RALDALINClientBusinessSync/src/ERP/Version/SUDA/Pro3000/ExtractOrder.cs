/*
 * Pro3000 order extraction, inherited unchanged from the SUDA base class.
 */
using System;
using RALDALIN.Client.Business.Sync.ERP.Version.SUDA.Base;

namespace RALDALIN.Client.Business.Sync.ERP.Version.SUDA.Pro3000
{
    public class ExtractOrder : Version.SUDA.Base.ExtractOrder
    {

    }
}
