/*
 * Defines a generic message envelope of interface type, receiving-system identifier and a payload
 * of type T, each tagged with a Chinese JSON name.
 */
using Newtonsoft.Json;

namespace RALDALIN.SDK.BelvaLix.Param
{
    public interface IBaseData<T>
    {
           [JsonProperty(PropertyName = "接口类型")]
         string  InterfaceType { get; set; }
             [JsonProperty(PropertyName = "接收系统标识")]
        string ReceivingSystemIdentification { get; set; }
            [JsonProperty(PropertyName = "接口数据")]
        T InterfaceData { get; set; }
            
    }
}
