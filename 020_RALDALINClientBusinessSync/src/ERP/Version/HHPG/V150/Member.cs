/*
 * Exposes the HH V133 Member type in the HHPG V150 namespace, adding nothing.
 */
using System;

namespace RALDALIN.Client.Business.Sync.ERP.Version.HHPG.V150
{
    public class Member : global::RALDALIN.Client.Business.Sync.ERP.Version.HH.V133.Member
    {
        public Member() { }
    }
}
