/*
 * Declares Order as an IOrder type with no members of its own.
 */
using System;
using RALDALIN.Client.Business.Sync.ERP.Interface;


namespace RALDALIN.Client.Business.Sync.ERP.Version.JIEZUO.Base
{
    public class Order : IOrder
    {
    }
}
