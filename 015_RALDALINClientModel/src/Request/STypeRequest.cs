/*
 * Paged department lookup filtered by department full name.
 */
namespace RALDALIN.Client.Model.Request
{
    public class STypeRequest : BasePageRequest
    {
        /// <summary>
        /// 部门名称
        /// </summary>
        public string STypeFullName { get; set; }
    }
}
