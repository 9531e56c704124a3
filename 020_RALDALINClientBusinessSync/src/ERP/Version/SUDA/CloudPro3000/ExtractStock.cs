/*
 * CloudPro3000 stock extraction, inherited unchanged from the SUDA base ExtractStock.
 */
using System;

namespace RALDALIN.Client.Business.Sync.ERP.Version.SUDA.CloudPro3000
{
    public class ExtractStock : Version.SUDA.Base.ExtractStock
    {

 
    }
}
