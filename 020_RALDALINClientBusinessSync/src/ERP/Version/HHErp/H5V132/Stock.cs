/*
 * Declares Stock for H5V132 on HH.V132.Stock; its only member is an empty public parameterless
 * constructor, which implicitly runs the base class's parameterless constructor.
 */
using System;

using RALDALIN.Client.Business.Sync.CustomEx;
using RALDALIN.Client.Model;
using RALDALIN.Client.Business.Sync.Utils;
using RALDALIN.Client.Infrastructure.DataBase;
using RALDALIN.Client.Model.APIResult;
using RALDALIN.Client.Infrastructure.Extension;
using RALDALIN.Client.Business.Sync.RALDALIN;
using RALDALIN.Client.Model.QueryParam;

namespace RALDALIN.Client.Business.Sync.ERP.Version.HHErp.H5V132
{
    public class Stock : HH.V132.Stock
    {
        public Stock() { }
    }
}
