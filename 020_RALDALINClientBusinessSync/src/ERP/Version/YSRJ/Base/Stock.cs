/*
 * Empty type based on IStock that declares no members of its own.
 */
using RALDALIN.Client.Business.Sync.ERP.Interface;
using System;

namespace RALDALIN.Client.Business.Sync.ERP.Version.YSRJ.Base
{
    public class Stock : IStock
    {
    }
}
