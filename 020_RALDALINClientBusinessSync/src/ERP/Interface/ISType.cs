using RALDALIN.Client.Infrastructure.DataBase;
using RALDALIN.Client.Model;
using RALDALIN.Client.Model.Request;
using RALDALIN.Client.Model.Result;
using System.Collections.Generic;

namespace RALDALIN.Client.Business.Sync.ERP.Interface
{
    /// <summary>
    /// 商品的接口 
    /// </summary>
    public interface ISType
    {
        /// <summary>
        /// 获取商品分页信息
        /// </summary>
        /// <param name="request"></param>
        /// <param name="db"></param>
        /// <returns></returns>
        PageResult<List<STypeResult>> GetSTypePageList(STypeRequest request, IDataBase db);

        /// <summary>
        /// 批量增加商品默认库存
        /// </summary>
        /// <param name="request"></param>
        /// <param name="db"></param>
        /// <returns></returns>
        bool AddRaldalinStypeDefaultStock(AddRaldalinStypeDefaultStockRequest request, IDataBase db);

        /// <summary>
        /// Counterpart of AddRaldalinStypeDefaultStock. It takes its own request type and returns a
        /// bool in the same way. Both calls take the IDataBase to work on rather than opening their
        /// own, so the caller decides which database is used.
        /// </summary>
        bool DeleteRaldalinStypeDefaultStock(DeleteRaldalinStypeDefaultStockRequest request, IDataBase db);
    }
}
