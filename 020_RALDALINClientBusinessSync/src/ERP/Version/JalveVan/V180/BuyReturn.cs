/*
 * Purchase-return posting for this ERP version takes every member from V160.BuyReturn unchanged.
 * addBuyIndexByApi therefore posts negative purchase arrivals under the V160 mapping and duplicate
 * rules.
 */
using System;
using RALDALIN.Client.Business.Sync.ERP.Interface;
using RALDALIN.Client.Infrastructure.DataBase;
using RALDALIN.Client.Model;
using RALDALIN.Client.Model.APIResult;
using RALDALIN.Client.Business.Sync.RALDALIN;
using RALDALIN.Client.Model.MethodResult;
using RALDALIN.SDK.JalveVan;
using RALDALIN.SDK.JalveVan.Param;
using RALDALIN.Client.Infrastructure.Log;
using RALDALIN.Client.Infrastructure.Extension;
using RALDALIN.Client.Model.RALDALINClientResult;
using System.Collections.Concurrent;
using RALDALIN.Client.Business.Sync.Utils;
using RALDALIN.Client.Business.Sync.MyDBHelper;

namespace RALDALIN.Client.Business.Sync.ERP.Version.JalveVan.V180
{
    public class BuyReturn : V160.BuyReturn
    {

    }
}
