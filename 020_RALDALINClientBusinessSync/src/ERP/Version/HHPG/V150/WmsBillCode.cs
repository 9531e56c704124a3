/*
 * Keeps the HH.V133 WmsBillCode behaviour unchanged for this version.
 */
using System;
using RALDALIN.Client.Infrastructure.DataBase;
using RALDALIN.Client.Model;

namespace RALDALIN.Client.Business.Sync.ERP.Version.HHPG.V150
{
    public class WmsBillCode : HH.V133.WmsBillCode
    {
    }
}
