/*
 * Keeps the HH.V133 WMS behaviour unchanged for this version.
 */
using System;
using RALDALIN.Client.Infrastructure.DataBase;
using RALDALIN.Client.Model;

namespace RALDALIN.Client.Business.Sync.ERP.Version.HHPG.V150
{
    public class WMS : HH.V133.WMS
    {
    }
}
