/*
 * Inherits T9V185.AType unchanged; this version adds no members.
 */
using System;

namespace RALDALIN.Client.Business.Sync.ERP.Version.GM.T9V190
{
    public class AType : T9V185.AType
    {
    }
}
