/*
 * CloudPro3000 product extraction, inherited unchanged from the SUDA base class.
 */
using System;
using RALDALIN.Client.Business.Sync.ERP.Version.SUDA.Base;

namespace RALDALIN.Client.Business.Sync.ERP.Version.SUDA.CloudPro3000
{
    public class ExtractProduct : Base.ExtractProduct
    {

    }
}
