/*
 * Keeps the V160 payment logic as is for V170; the class only inherits and declares nothing new.
 */
using RALDALIN.Client.Infrastructure.DataBase;
using RALDALIN.Client.Infrastructure.Extension;
using RALDALIN.Client.Model;
using RALDALIN.SDK.JalveVan;
using RALDALIN.SDK.JalveVan.Model;
using System;



namespace RALDALIN.Client.Business.Sync.ERP.Version.JalveVan.V170
{
    public class Payment : V160.Payment
    {
    }
}
