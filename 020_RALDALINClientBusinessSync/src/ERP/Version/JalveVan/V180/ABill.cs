/*
 * Receive-voucher import for this ERP version reuses V160.ABill unchanged. ImportPay, addErpPay,
 * the bank account helpers and ExistsBill all come from the base class with the same status codes.
 */
using System;
using RALDALIN.Client.Business.Sync.ERP.Interface;
using RALDALIN.Client.Model;
using RALDALIN.SDK.JalveVan;
using RALDALIN.Client.Model.MethodResult;
using RALDALIN.SDK.JalveVan.Param;
using RALDALIN.Client.Infrastructure.DataBase;
using RALDALIN.Client.Infrastructure.Extension;
using RALDALIN.Client.Business.Sync.RALDALIN;
using RALDALIN.Client.Business.Sync.Utils;
using RALDALIN.Client.Model.RALDALINClientResult;
using RALDALIN.Client.Business.Sync.ERP.Version.JalveVan.V160;
using RALDALIN.Client.Business.Sync.MyDBHelper;
using RALDALIN.Client.Model.APIResult;

namespace RALDALIN.Client.Business.Sync.ERP.Version.JalveVan.V180
{
    public class ABill : V160.ABill
    {

    }
}
