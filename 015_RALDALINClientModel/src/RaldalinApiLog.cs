/*
 * Holds one ApiResult with the same payload type under a Result property.
 */
namespace RALDALIN.Client.Model
{
    public class RaldalinApiLog<T>
    {
        public ApiResult<T> Result { get; set; }
    }
}
