/*
 * CloudPro3000 order extraction, inherited without change from the SUDA base ExtractOrder class.
 */
using System;
using RALDALIN.Client.Business.Sync.ERP.Version.SUDA.Base;
using RALDALIN.Client.Model.Enum;

namespace RALDALIN.Client.Business.Sync.ERP.Version.SUDA.CloudPro3000
{
    public class ExtractOrder : Version.SUDA.Base.ExtractOrder
    {
 

    }
}
