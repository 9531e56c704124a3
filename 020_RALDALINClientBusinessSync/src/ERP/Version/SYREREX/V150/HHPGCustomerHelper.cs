using System;


using RALDALIN.Client.Application;
using RALDALIN.Client.Infrastructure;
using RALDALIN.Client.Infrastructure.Extension;
using RALDALIN.Client.Infrastructure.Logger;
using RALDALIN.Client.Model;
using RALDALIN.Client.Model.APIResult;
using RALDALIN.Client.Model.BaseBusiness;
using RALDALIN.Client.Model.WX.BaseBusinessApi;
using RALDALIN.Client.Model.WX.Shop;
using RALDALIN.Client.Model.WX.Supplier;
using RALDALIN.Client.Business.Sync.CustomEx;

namespace RALDALIN.Client.Business.Sync.ERP.Version.SYREREX.V150 {
/// <summary>
/// A class with no members; it is kept only as a named type.
/// </summary>
public class HHPGCustomerHelper
{

}
}
