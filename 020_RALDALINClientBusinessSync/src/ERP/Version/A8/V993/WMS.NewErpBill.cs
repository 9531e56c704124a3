/*
 * AddNewErpBill creates a new ERP bill from callback data. The number comes from the callback bill
 * number and the bill count via SetBillNumber. The index row is inserted first, because the
 * logistics step and the upload-order step both need its id. An id of 0 stops the process with
 * code -2 before either step runs. The delegates only declare the signatures used for the
 * detail-table steps.
 */
using System;
using System.Collections.Generic;
using RALDALIN.Client.Business.Sync.ERP.Interface;
using RALDALIN.Client.Business.Sync.ERP.Version.A8.V992;
using RALDALIN.Client.Model;
using System.Data;
using RALDALIN.Client.Infrastructure.DataBase;
using RALDALIN.Client.Business.Sync.CustomEx;
using System.Data.SqlClient;
using RALDALIN.Client.Infrastructure;
using RALDALIN.Client.Infrastructure.Extension;
using RALDALIN.Client.Model.APIParam;
using RALDALIN.Client.Business.Sync.Utils;
using RALDALIN.SDK.SymeVia;
using QueryResult = RALDALIN.Client.Model.QueryResult;

namespace RALDALIN.Client.Business.Sync.ERP.Version.A8.V993
{
    public partial class WMS : V992.WMS
    {
          public override void AddNewErpBill(IDataBase db, AddDataParam addDataParam, DataSet addDataSet)
        {
            {
                string newBillNO = SetBillNumber(addDataParam.ParamCallBack.ERPBillNo, addDataParam.ErpBillCount);

                //添加主表
                int indexId = AddBillIndex(db, newBillNO, addDataParam, addDataSet.Tables[indexTableName]);
                // Nothing after this runs without a real index id.
                if (indexId == 0)
                    throw new WMSException(-2, "添加主表错误");

                //物流信息
                AddBakDly(db, indexId, addDataParam, addDataSet);

                // The up-order record receives the new bill number and the index id as a string.
                AddUpOrder(db, addDataParam, addDataSet, newBillNO, indexId.ToString());
            }
        }

        public delegate void AddDetialTable(IDataBase db, int indexId, AddDataParam addDataParam, DataSet addDataSet);
        public delegate void SetDetialTable(IDataBase db, int shopId, AddDataParam addDataParam, ParamCallBackDetail detail, DataRow rowDetail, DataTable returnDetialTable,
            RaldalinProductRelations raldalinProduct, DataTable unitTable, List<QueryResult.GoodsBatchQuery> goodsBatches);
        public delegate DataTable SetNewDetialTable(IDataBase db, DataTable unitTable, ParamCallBackDetail detail, RaldalinProductRelations raldalinProduct,
           DataRow rowNew, List<QueryResult.GoodsBatchQuery> goodsBatches);
        
    }

    /// <summary>
    /// Implements IWmsBillCode with no members of its own.
    /// </summary>
    public class WmsBillCode : IWmsBillCode
    {
    }
}
