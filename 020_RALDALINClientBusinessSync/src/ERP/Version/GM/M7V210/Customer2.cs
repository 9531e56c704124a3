/*
 * Customer2 for this version inherits T9V210.Customer2 unchanged. Its empty public constructor
 * implicitly runs the base parameterless constructor and adds no setup.
 */
using RALDALIN.Client.Business.Sync.ERP.Interface;
using RALDALIN.Client.Business.Sync.MyDBHelper;
using RALDALIN.Client.Business.Sync.RALDALIN;
using RALDALIN.Client.Infrastructure;
using RALDALIN.Client.Infrastructure.DataBase;
using RALDALIN.Client.Infrastructure.Extension;
using RALDALIN.Client.Model;
using RALDALIN.Client.Model.APIResult;
using RALDALIN.Client.Model.MethodResult;
using System;
using System.Data.SqlClient;


namespace RALDALIN.Client.Business.Sync.ERP.Version.GM.M7V210
{
    public class Customer2 : global::RALDALIN.Client.Business.Sync.ERP.Version.GM.T9V210.Customer2
    {
        public Customer2()
		{

		}
	}
}
