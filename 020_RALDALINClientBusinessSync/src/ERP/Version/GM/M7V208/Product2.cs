/*
 * Product2 for this version derives from T9V208.Product2 and adds only an empty public
 * constructor. Construction therefore just runs the base class's parameterless constructor, and
 * every product method is inherited unchanged.
 */
using RALDALIN.Client.Business.Sync.ERP.Version.GM.T9V210;
using RALDALIN.Client.Business.Sync.ERP.Interface;
using RALDALIN.Client.Business.Sync.MyDBHelper;
using RALDALIN.Client.Business.Sync.RALDALIN;
using RALDALIN.Client.Business.Sync.Utils;
using RALDALIN.Client.Infrastructure;
using RALDALIN.Client.Infrastructure.DataBase;
using RALDALIN.Client.Infrastructure.Extension;
using RALDALIN.Client.Model;
using RALDALIN.Client.Model.APIResult;
using RALDALIN.Client.Model.MethodResult;
using System;
using System.Data.SqlClient;
using RALDALIN.SDK.FxS3;



namespace RALDALIN.Client.Business.Sync.ERP.Version.GM.M7V208
{
    public class Product2 : global::RALDALIN.Client.Business.Sync.ERP.Version.GM.T9V208.Product2
    {
        #region 构造函数

		public Product2()
		{

		}
		
		#endregion
    }
}
