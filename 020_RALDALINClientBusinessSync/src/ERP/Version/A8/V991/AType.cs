/*
 * Inherits V99.AType unchanged for the V991 namespace.
 */
using System;

namespace RALDALIN.Client.Business.Sync.ERP.Version.A8.V991
{
    public class AType:V99.AType
    {
    }
}
