/*
 * Builds a SymeVia SDK client from the API URL stored in the sysdata table plus the app key,
 * secret, shop ID and database name taken from the config. Before returning the client, it saves
 * those login details as an extension config record. Any failure is logged and rethrown as a new
 * exception.
 */
using RALDALIN.Client.Business.Sync.RALDALIN;
using RALDALIN.Client.Infrastructure;
using RALDALIN.Client.Infrastructure.DataBase;
using RALDALIN.Client.Infrastructure.Extension;
using RALDALIN.Client.Model;
using RALDALIN.Client.Model.ErpAPI;
using RALDALIN.SDK.SymeVia;
using System;
using System.Linq;
using System.Text;

namespace RALDALIN.Client.Business.Sync.ERP.Version.SymeVia
{
    public class SymeViaSDKHelper
    {
        public SymeViaSDK GetSymeViaSDK(IDataBase db,RaldalinConfig cfg)
        {
            try
            {
                // The database name is the value of the ExtInfo entry keyed "dbname", or null if
                // ExtInfo is null or has no such entry.
                string EoApi = db.GetString("select SubValue from sysdata where SubName='EoApi'");
                SymeViaLoginUser symeViaLoginUser = new SymeViaLoginUser {
                    apiUrl = EoApi,
                    appId = cfg.appKey,
                    secret = cfg.appSecret,
                    database = cfg.ExtInfo?.Find(i => i.KeyWord == "dbname")?.KeyValue,
                    shopId = cfg.shopID
                };
                // Saving comes before the SDK is built, so a save failure reaches the catch block
                // and no client is returned.
                SaveSymeViaApiInfo(db, symeViaLoginUser);
                return new SymeViaSDK(symeViaLoginUser);
            }
            catch (Exception ex)
            {
                ILog logger = LogHelper.GetLogger();
                logger.Caption = "SymeViaSDK获取异常";
                logger.Content.AppendNewLine(ex.Message);
                logger.WriteTraceLog(ex);
                logger.WriteLog(LogType.Error);
                // Callers get only the message; the stack trace goes to the trace log.
                throw new Exception("获取辉煌定制版接口配置失败," + ex.Message);
            }
        }

        public void SaveSymeViaApiInfo(IDataBase db, SymeViaLoginUser marsLoginUser)
        {
            // A null user saves nothing and returns without error.
            if (marsLoginUser == null) return;
            RaldalinDal raldalinDal = new RaldalinDal();

            // The record is stored under the SymeVia enum name for this shop, with the whole login
            // object serialized as JSON.
            RaldalinExtConfig marsLoginUserConfig = new RaldalinExtConfig
            {
                ShopId = marsLoginUser.shopId,
                KeyWord = EnumIdentification.SymeVia.ToString(),
                KeyValue = marsLoginUser.GetJsonByObj(),
                KeyDesc = EnumHelper.GetMemberDescription<EnumIdentification>(EnumIdentification.SymeVia)
            };
            raldalinDal.SaveExtConfig(db, marsLoginUserConfig);
        }
    }
}
