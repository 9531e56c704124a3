/*
 * Empty V130 subclass; all behaviour comes from the HH base AType.
 */
namespace RALDALIN.Client.Business.Sync.ERP.Version.HH.V130
{
    using System;

    public class AType : HH.Base.AType
    {
    }
}
