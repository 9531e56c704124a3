/*
 * Declares QCTAPILogDal for PostgreSQL with no members of its own, so all behaviour comes from its
 * base class.
 */
namespace RALDALIN.Client.Business.Sync.RALDALIN.PostgreSQL
{
    using System.Data.Common;
    using System.Data.SqlClient;
    using global::RALDALIN.Client.Infrastructure.DataBase;
    using global::RALDALIN.Client.Business.Sync.RALDALIN.InterFace;

    public class QCTAPILogDal : RALDALIN.InterFace.QCTAPILogDal
    {
    }
}
