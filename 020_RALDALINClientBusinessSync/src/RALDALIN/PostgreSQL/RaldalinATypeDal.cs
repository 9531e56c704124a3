/*
 * PostgreSQL RaldalinATypeDal with no members; everything comes from its base class.
 */
namespace RALDALIN.Client.Business.Sync.RALDALIN.PostgreSQL
{
    using RALDALIN.InterFace;
    using global::RALDALIN.Client.Infrastructure.DataBase;

    public class RaldalinATypeDal : InterFace.RaldalinATypeDal
    {

    }
}
