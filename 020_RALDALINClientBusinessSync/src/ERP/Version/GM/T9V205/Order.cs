/*
 * Inherits T9V200.Order unchanged; this version adds no members.
 */
using System;

namespace RALDALIN.Client.Business.Sync.ERP.Version.GM.T9V205
{
    public class Order : T9V200.Order
    {
    }
}
