/*
 * ExtractStock inherits everything from A8.V993.ExtractStock and declares no members itself.
 */
using RALDALIN.Client.Business.Sync.MyDBHelper;
using RALDALIN.Client.Infrastructure.DataBase;
using System;

namespace RALDALIN.Client.Business.Sync.ERP.Version.V1.V1993
{
    public class ExtractStock : A8.V993.ExtractStock
    {
        
    }
}
