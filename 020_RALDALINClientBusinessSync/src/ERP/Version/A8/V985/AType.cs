/*
 * Reuses the V984 AType unchanged; this version adds no members.
 */
using System;

namespace RALDALIN.Client.Business.Sync.ERP.Version.A8.V985
{
    public class AType : V984.AType
    {
    }
}
