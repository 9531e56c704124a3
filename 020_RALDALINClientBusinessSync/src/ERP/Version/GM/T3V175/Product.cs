/*
 * Product for this version derives directly from Base.Product rather than from another version's
 * class. It adds only an empty public constructor, so all product behaviour is inherited
 * unchanged.
 */
using RALDALIN.Client.Business.Sync.ERP.Version.GM.Base;
using RALDALIN.Client.Business.Sync.MyDBHelper;
using RALDALIN.Client.Business.Sync.RALDALIN;
using RALDALIN.Client.Infrastructure;
using RALDALIN.Client.Infrastructure.DataBase;
using RALDALIN.Client.Infrastructure.Extension;
using RALDALIN.Client.Model;
using RALDALIN.Client.Model.APIResult;
using RALDALIN.Client.Model.MethodResult;
using System;

namespace RALDALIN.Client.Business.Sync.ERP.Version.GM.T3V175
{
    public class Product : global::RALDALIN.Client.Business.Sync.ERP.Version.GM.Base.Product
    {
        #region 构造函数

        public Product()
        {

        }

        #endregion
    }
}
