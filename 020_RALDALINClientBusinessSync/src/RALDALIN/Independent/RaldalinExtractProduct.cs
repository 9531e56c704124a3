using RALDALIN.Client.Business.Sync.RALDALIN.InterFace;
using RALDALIN.Client.Infrastructure;
using RALDALIN.Client.Infrastructure.DataBase;
using RALDALIN.Client.Infrastructure.Extension;
using RALDALIN.Client.Model;
using RALDALIN.SDK;

namespace RALDALIN.Client.Business.Sync.RALDALIN.Independent
{
    /// <summary>
    /// 抽佣匹配商品
    /// </summary>
    public class RaldalinExtractProduct : IRaldalinExtractProduct
    {
        /// <summary>
        /// Points commission product matching at raldalin_sys_data. The trailing ".." is kept so that
        /// it can serve as a database prefix in front of table names.
        /// </summary>
        protected override string DBName
        {
            get { return "raldalin_sys_data.."; }
        }
    }
}
