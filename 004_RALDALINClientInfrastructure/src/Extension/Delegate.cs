/*
 * Callback type turning a column name and JSON text into an object.
 */
namespace RALDALIN.Client.Infrastructure.Extension
{
    public delegate object DataTableColumnCallback(string columnName, string json);
}
