using RALDALIN.Client.Business.Sync.RALDALIN.InterFace;

namespace RALDALIN.Client.Business.Sync.RALDALIN.Independent
{
    /// <summary>
    /// Points the inherited log data access at the raldalin_sys_data database.
    /// </summary>
    public class QCTAPILogDal : InterFace.QCTAPILogDal
    {
        /// <summary>
        /// The trailing ".." suggests it is used as a database prefix in front of table names.
        /// </summary>
        protected override string DBName
        {
            get { return "raldalin_sys_data.."; }
        }
    }
}
