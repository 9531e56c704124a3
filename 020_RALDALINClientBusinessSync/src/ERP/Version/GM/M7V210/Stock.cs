/*
 * Stock handling for this version is T9V210.Stock unchanged. The only member is an empty public
 * constructor, which implicitly runs the base parameterless constructor and adds no state or setup
 * of its own.
 */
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
using System.Data.Common;

namespace RALDALIN.Client.Business.Sync.ERP.Version.GM.M7V210
{
    public class Stock : global::RALDALIN.Client.Business.Sync.ERP.Version.GM.T9V210.Stock
    {
        #region 构造函数
        public Stock()
		{

		}
		#endregion

        
    }
}
