namespace RALDALIN.Client.UI.UI.User
{
    public partial class EmployeeCan
    {
        protected global::RALDALIN.Client.UI.UI.master.noneSync noneSync;
    }
}
