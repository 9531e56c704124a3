/*
 * Inherits V99.ABill unchanged for the V991 namespace.
 */
using System;
using RALDALIN.Client.Business.Sync.ERP.Version.A8.V99;
namespace RALDALIN.Client.Business.Sync.ERP.Version.A8.V991
{
    public class ABill:V99.ABill
    {
    }
}
