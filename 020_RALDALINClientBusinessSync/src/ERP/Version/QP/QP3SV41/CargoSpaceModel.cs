/*
 * Plain data holder with three settable string properties and no logic.
 */
namespace RALDALIN.Client.Business.Sync.ERP.Version.QP.QP3SV41
{
    public class CargoSpaceModel
    {
        public string PTypeID { get; set; }
        public string KTypeID { get; set; }
        public string FullName { get; set; }
    }
}
