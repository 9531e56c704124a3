/*
 * Inherits the HH V133 product extraction and overrides nothing.
 */
using RALDALIN.Client.Infrastructure;
using RALDALIN.Client.Infrastructure.DataBase;
using RALDALIN.Client.Model;
using RALDALIN.Client.Model.QueryParam;
using System;

namespace RALDALIN.Client.Business.Sync.ERP.Version.HHPG.V150
{
    public class ExtractProduct : Version.HH.V133.ExtractProduct
    {
    }
}
