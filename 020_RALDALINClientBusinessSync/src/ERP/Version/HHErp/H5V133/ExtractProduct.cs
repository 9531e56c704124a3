/*
 * Exposes the HH Base ExtractProduct unchanged in H5V133. It declares only an empty parameterless
 * constructor, so all of its behaviour is inherited.
 */
using System;
using RALDALIN.Client.Business.Sync.ERP.Version.HH.Base;
using RALDALIN.Client.Infrastructure.DataBase;
using RALDALIN.Client.Model.Price;
using RALDALIN.Client.Business.Sync.CustomEx;
using RALDALIN.Client.Infrastructure.Extension;
using RALDALIN.Client.Model;

namespace RALDALIN.Client.Business.Sync.ERP.Version.HHErp.H5V133
{
    public class ExtractProduct : HH.Base.ExtractProduct
    {
        public ExtractProduct() { }
    }
}
