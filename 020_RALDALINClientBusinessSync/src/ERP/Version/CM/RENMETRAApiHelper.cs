/*
 * Builds the ERP SDK client for a shop and keeps its connection info in the shop's extension
 * config. The info is read from stored JSON and is rebuilt when missing or when its DBName differs
 * from the dbname setting. Its structure type is refreshed from the ERP version table on every
 * call. The configured version picks CMSQAPI225 or CMSQAPI. The client's ApiInfo is then saved
 * back as JSON, so the next call starts from it. Failures are logged to file and rethrown as a new
 * exception.
 */
using RALDALIN.SDK.RENMETRA;
using RALDALIN.SDK.RENMETRA.Enum;
using RALDALIN.SDK.RENMETRA.Model;
using RALDALIN.Client.Business.Sync.RALDALIN;
using RALDALIN.Client.Infrastructure;
using RALDALIN.Client.Infrastructure.DataBase;
using RALDALIN.Client.Infrastructure.Extension;
using RALDALIN.Client.Model;
using System;
using System.Text;

namespace RALDALIN.Client.Business.Sync.ERP.Version.CM
{
    public class RENMETRAApiHelper
    {
        /// <summary>
        /// 获取 供应链API操作对象
        /// </summary>
        /// <param name="db">数据库</param>
        /// <param name="cfg">客户端配置</param>
        /// <returns></returns>
        public CMSQAPI GetCMSQSDK(IDataBase db, RaldalinConfig cfg)
        {
            #region 获取配置、对象
            RENMETRAApiInfo info;
            try
            {
                info = GetRENMETRAApiInfo(db, cfg);
                //判断版本
                string version = WebConfigHelper.GetappSettings(cfg.shopID.ToString(), "Version");
                // Only the last three characters of the version are used. For example, "V225"
                // gives 225, which is at least 220, so CMSQAPI225 is built; a string shorter than
                // three characters is used whole.
                string versionNo = version != null && version.Length >= 3 ? version.Substring(version.Length - 3, 3) : version;
                // ToInt32IfNullOrEmpty is given 215 as its fallback, which is below 220 and so
                // selects CMSQAPI.
                int versionTmp = versionNo.ToInt32IfNullOrEmpty(215);
                CMSQAPI api = null;
                if (versionTmp >= 220)
                {
                    api = new CMSQAPI225(info);
                }
                else
                {
                    api = new CMSQAPI(info);
                }
                // Persists whatever ApiInfo the client holds after construction, replacing the
                // stored JSON.
                SaveRENMETRAApiInfo(db, cfg.shopID, api.ApiInfo);
                return api;
            }
            catch (Exception ex)
            {
                ILog log = LogHelper.GetLogger();
                log.Caption = "CMSDK获取异常";
                log.Content.AppendNewLine(ex.Message);
                log.WriteTraceLog(ex);
                log.WriteLog(LogType.File);

                // Only the message text is kept; the caught exception is not attached as the inner
                // exception.
                throw new Exception("获取ERP接口配置失败," + ex.Message);
            }
            #endregion
        }

        /// <summary>
        /// 获取CMSQ配置信息
        /// </summary>
        public RENMETRAApiInfo GetRENMETRAApiInfo(IDataBase db, RaldalinConfig cfg)
        {
            var info = cfg.ExtInfo?.Find(i => i.KeyWord == EnumIdentification.RENMETRAApiInfo.ToString())?.KeyValue?.ParseFormJson<RENMETRAApiInfo>();
            var dbName = cfg.ExtInfo?.Find(i => i.KeyWord == "dbname")?.KeyValue;
            // Stored info is discarded when it does not parse or its DBName no longer matches the
            // dbname extension value, including when that value is absent.
            if (info == null || info.DBName != dbName)
            {
                info = new RENMETRAApiInfo()
                {
                    UserId = db.GetString("Select AccountId From T_Gbl_OnlineCompanyInfo Where AccountId <> '' order by id desc "),
                    DBName = dbName ?? WebConfigHelper.GetappSettings(cfg.shopID.ToString(), "dbname")
                };
            }

            // Recomputed every time, even for cached info, so a changed ERP version is picked up.
            info.structureType = GetStructure(db);

            return info;
        }

        /// <summary>
        /// 保存CMSQ配置信息
        /// </summary>
        public void SaveRENMETRAApiInfo(IDataBase db, int shopId, RENMETRAApiInfo newApiInfo)
        {
            // A null ApiInfo leaves the stored config as it was.
            if (newApiInfo == null)
            {
                return;
            }

            RaldalinDal dal = new RaldalinDal();
            var config = new RaldalinExtConfig
            {
                ShopId = shopId,
                KeyWord = EnumIdentification.RENMETRAApiInfo.ToString(),
                KeyValue = newApiInfo.GetJsonByObj(),
                KeyDesc = EnumHelper.GetMemberDescription<EnumIdentification>(EnumIdentification.RENMETRAApiInfo),
            };
            dal.SaveExtConfig(db, config);
        }


        /// <summary>
        /// 获取Erp
        /// </summary>
        /// <param name="db"></param>
        /// <returns></returns>
        public virtual RENMETRAStructureType GetStructure(IDataBase db)
        {
            // A version2 value in the listed set maps to BS and anything else maps to CS. It is
            // virtual, so subclasses can supply their own query.
            string sql = @"
                        SELECT (CASE WHEN SubValue in ('680','2180','4180','4280','7680','8680','9680') THEN 'BS' ELSE 'CS' END) as structure
                        FROM t_gbl_sysdatacw where subname = 'version2'";
            // A missing row or unparsable text falls back to CS.
            return db.GetString(sql).ToEnum<RENMETRAStructureType>(RENMETRAStructureType.CS);
        }
    }
}
