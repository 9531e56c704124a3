/*
 * SSTD3000 order extraction, taken unchanged from the SUDA base ExtractOrder class.
 */
using RALDALIN.Client.Business.Sync.ERP.Version.SUDA.Base;
using RALDALIN.Client.Model.Enum;
using System;

namespace RALDALIN.Client.Business.Sync.ERP.Version.SUDA.SSTD3000
{
    public class ExtractOrder : Version.SUDA.Base.ExtractOrder
    {

    }
}
