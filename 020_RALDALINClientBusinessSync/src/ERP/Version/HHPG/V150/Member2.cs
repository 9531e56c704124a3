/*
 * Exposes the HH V133 Member2 type in the HHPG V150 namespace, adding nothing.
 */
using System;

namespace RALDALIN.Client.Business.Sync.ERP.Version.HHPG.V150
{
    public class Member2 : global::RALDALIN.Client.Business.Sync.ERP.Version.HH.V133.Member2
    {
        public Member2() { }
    }
}
