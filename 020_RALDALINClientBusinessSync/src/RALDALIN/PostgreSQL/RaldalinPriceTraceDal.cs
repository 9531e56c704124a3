using RALDALIN.Client.Model;
using System.Data;
using RALDALIN.Client.Infrastructure.DataBase;
using RALDALIN.Client.Infrastructure.Extension;

namespace RALDALIN.Client.Business.Sync.RALDALIN.PostgreSQL
{
   /// <summary>
   /// Price rows are checked against column names read from the schema at run time.
   /// </summary>
   public class RaldalinPriceTraceDal : InterFace.RaldalinPriceTraceDal
   {
        /// <summary>
        /// 清除错误的数据
        /// </summary>
        public override bool ClearRaldalinPreSalePriceUploadFail(IDataBase db, int shopId)
        {
            //查询所有要清空的字段
            string sql = @"SELECT column_name FROM information_schema.columns WHERE table_name = 'raldalinproductprice' 
                        and column_name not in('id','qctupdatetime','shopid','productrelationsid','erpproductid','erpunit','erpunitid','ecshopskuid');";
            // Every column of RaldalinProductPrice outside the key and identity list is treated as a
            // price. For example, for columns a and b the condition becomes " a<0 or  b<0".
            var dt = db.GetDataTable(sql);

            string columns = "";
            foreach (DataRow row in dt.Rows)
            {
                if (!string.IsNullOrEmpty(columns))
                {
                    columns += " or ";
                }
                columns += string.Format(" {0}<0", row["column_name"].ToString());
            } 

            // If the table does not exist or has no such columns, nothing is deleted and true is
            // returned.
            if (string.IsNullOrEmpty(columns))
            {
                return true;
            }
            //拼接语句
            sql = string.Format("delete from RaldalinProductPrice where shopId={0} and ({1})", shopId, columns); 
           return db.ExecSQL(sql);
        }

        /// <summary>
        /// 物理删除售价表数据
        /// </summary>
        public override bool DeleteRaldalinPreSalePrice(IDataBase db,int shopId)
        {
            // The DO block checks that RaldalinProductPrice exists before deleting, so a missing table
            // does not raise an error. If the table is absent, nothing happens and the call still
            // runs.
            string sql = string.Format(
                            @"DO $$
                            BEGIN
                              IF EXISTS ( SELECT 1 FROM information_schema.tables WHERE table_name='raldalinproductprice') 
                              then
                                  delete from RaldalinProductPrice where shopId={0};
                              end if;
                            END $$;",shopId);
            return db.ExecSQL(sql);
        }
    }
} 
