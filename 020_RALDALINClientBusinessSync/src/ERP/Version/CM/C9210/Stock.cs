/*
 * Stock sync for C9210, inherited unchanged from CMSQIIV210.Stock.
 */
using System;

namespace RALDALIN.Client.Business.Sync.ERP.Version.CM.C9210
{
    public class Stock : CMSQIIV210.Stock
    {
    }
}
