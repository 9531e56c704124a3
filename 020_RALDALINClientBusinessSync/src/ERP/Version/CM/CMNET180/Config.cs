using RALDALIN.Client.Business.Sync.ERP.Version.CM.CMSQIIV170;
using RALDALIN.Client.Model;
using System;
using System.Security.Cryptography;
using RALDALIN.Client.Infrastructure.Extension;
using RALDALIN.Client.Infrastructure.DataBase;
using RALDALIN.Client.Business.Sync.Utils;
using RALDALIN.Client.Model.APIResult;

namespace RALDALIN.Client.Business.Sync.ERP.Version.CM.CMNET180
{
    /// <summary>
    /// 配置（企业的ERP表数据转换）
    /// </summary>
    public class Config
        : CMSQIIV180.Config
    {
    

    }
}
