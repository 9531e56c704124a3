/*
 * Declares the V130 Customer2 as an empty subclass of the HH base Customer2, so all of its
 * behaviour comes from that base class.
 */
using RALDALIN.Client.Business.Sync.ERP.Interface;
using RALDALIN.Client.Business.Sync.ERP.Version.HH.Base;
using RALDALIN.Client.Business.Sync.MyDBHelper;
using RALDALIN.Client.Infrastructure.DataBase;
using RALDALIN.Client.Infrastructure.Extension;
using RALDALIN.Client.Model;
using RALDALIN.Client.Model.APIResult;
using System;

namespace RALDALIN.Client.Business.Sync.ERP.Version.HH.V130
{
    public class Customer2 : HH.Base.Customer2
    { 
    }
}
