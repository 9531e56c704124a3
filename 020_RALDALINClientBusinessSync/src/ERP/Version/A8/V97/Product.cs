/*
 * Uses the A8 base product logic unchanged under the V97 namespace.
 */
using oab=RALDALIN.Client.Business.Sync.ERP.Version.A8.Base;
using System;

namespace RALDALIN.Client.Business.Sync.ERP.Version.A8.V97 {
    public class Product :oab.Product
    {
    }
}
