/*
 * Declares HHPGCustomerHelper as a standalone class with no base type and no members.
 */
using System;


using RALDALIN.Client.Infrastructure;
using RALDALIN.Client.Infrastructure.Extension;
using RALDALIN.Client.Model;
using RALDALIN.Client.Model.APIResult;
using RALDALIN.Client.Business.Sync.CustomEx;

namespace RALDALIN.Client.Business.Sync.ERP.Version.SYREREX.V150 {
public class HHPGCustomerHelper
{

}
}
