using RALDALIN.Client.Business.Sync.RALDALIN.InterFace;
using RALDALIN.Client.Infrastructure.DataBase;
using RALDALIN.Client.Model;
using System.Collections.Generic;

namespace RALDALIN.Client.Business.Sync.RALDALIN
{
    /// <summary>
    /// 国内订单调度
    /// </summary>
    public class RaldalinOrderFullJobbatchDal
    {
        /// <summary>
        /// 插入国内订单调度数据
        /// </summary>
        ///<param name="db">db</param>
        ///<param name="model">国内订单调度实体</param>
        /// <returns></returns>
        public int Add(IDataBase db, RaldalinOrderFullJobbatch model)
        {
            // The model's ShopId picks the backend, so it must be set before inserting. The return
            // value is whatever the backend Insert returns.
            var dal=FactoryQCTDB.GetRaldalinOrderFullJobbatchDal(model.ShopId).Insert(db, model);
            return dal;
        }
        /// <summary>
        ///更新国内订单调度数据
        /// </summary>
        ///<param name="db">db</param>
        ///<param name="model">国内订单调度实体</param>
        ///<returns></returns>
        public bool Update(IDataBase db, RaldalinOrderFullJobbatch model)
        {
            // The model's ShopId picks the backend, so an update made under the wrong shop goes to
            // the wrong store.
            var dal = FactoryQCTDB.GetRaldalinOrderFullJobbatchDal(model.ShopId).Update(db, model);
            return dal;
        }
        /// <summary>
        /// 获取国内订单调度信息
        /// </summary>
        /// <param name="db">db</param>
        /// <param name="shopID">店铺Id</param>
        /// <param name="pageSize">每页数据</param>
        /// <param name="pageCurrent">当前页</param>
        /// <param name="rowCount">数据总量</param>
        /// <param name="pageCount">页数</param>
        /// <returns>国内订单数据</returns>
        public List<RaldalinOrderFullJobbatch> GetList(IDataBase db, int shopID, int pageSize, int pageCurrent, out int rowCount, out int pageCount)
        {
            // rowCount and pageCount are set by the backend and passed straight back to the
            // caller.
            var par = FactoryQCTDB.GetRaldalinOrderFullJobbatchDal(shopID)
                .GetList(db, shopID, pageSize, pageCurrent, out rowCount, out pageCount);
            return par;
        }
    }
}
