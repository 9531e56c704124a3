/*
 * Inherits V99.Config unchanged for the V991 namespace.
 */
using System;
using RALDALIN.Client.Infrastructure;
namespace RALDALIN.Client.Business.Sync.ERP.Version.A8.V991
{
    public class Config:V99.Config
    {
    }
}
