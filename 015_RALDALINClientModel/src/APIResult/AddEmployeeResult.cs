/*
 * Holds an employee-add result: two identifiers, an integer state and a message string.
 */
namespace RALDALIN.Client.Model.APIResult
{
    /// <summary>
    /// 添加员工结果
    /// </summary>
    public class AddEmployeeResult
    {
        public string outId { set; get; }

        public string employeeId { set; get; }

        public int state { set; get; }

        public string message { set; get; }
    }
}
