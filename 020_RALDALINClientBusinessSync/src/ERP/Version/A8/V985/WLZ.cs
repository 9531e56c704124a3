/*
 * Inherits V984's WLZ, and through it V98's, for V985 without changes.
 */
using System;
using RALDALIN.Client.Business.Sync.ERP.Version.A8.Base;
using RALDALIN.Client.Infrastructure.DataBase;

namespace RALDALIN.Client.Business.Sync.ERP.Version.A8.V985
{
    public class WLZ : V984.WLZ
    {
        
    }
}
