namespace RALDALIN.Client.UI.UI.User
{
    public partial class EmployeeCanNot
    {
        protected global::RALDALIN.Client.UI.UI.master.noneSync noneSync;
    }
}
