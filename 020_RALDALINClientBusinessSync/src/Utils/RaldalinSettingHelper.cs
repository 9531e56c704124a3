using RALDALIN.Client.Infrastructure.DataBase;
using RALDALIN.Client.Infrastructure.Extension;
using RALDALIN.Client.Model;

namespace RALDALIN.Client.Business.Sync.Utils
{
    /// <summary>
    /// 店铺扩展设置与ERP存储过程参数的判断
    /// </summary>
    public static class RaldalinSettingHelper
    {
        /// <summary>
        /// 店铺扩展设置(ExtInfo)中该项是否开启（"true"或大于0的数字）
        /// </summary>
        public static bool IsOpen(RaldalinConfig cfg, EnumIdentification key)
        {
            // A null cfg, null ExtInfo or missing key all give false. The key is matched by the
            // enum name.
            var extConfig = cfg?.ExtInfo?.Find(x => x.KeyWord == key.ToString());
            return extConfig != null && extConfig.KeyValue.ToBoolean(false);
        }

        /// <summary>
        /// 存储过程是否有该参数（参数名可不带@）
        /// </summary>
        public static bool HasParamForProc(IDataBase db, string proc, string param)
        {
            db.AddInParam("procName", proc);
            // Names are normalized to one leading '@' as stored in sys.parameters, so "x" and "@x"
            // both become "@x".
            db.AddInParam("paramName", "@" + param.TrimStart('@'));
            // sys.parameters and sys.objects are SQL Server catalog views, so this check works
            // only on SQL Server.
            string sql = @"SELECT 1 FROM sys.parameters p 
                            JOIN sys.objects o ON p.object_id = o.object_id
                            WHERE o.type = 'P' AND o.name = @procName
                            AND p.name = @paramName";
            return db.GetBoolean(sql);
        }
    }
}
