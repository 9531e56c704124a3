/*
 * Defines two result shapes: a status envelope with a success flag, code and message bound to
 * lowercase keys, and a generic page wrapper with counts and a typed list of rows.
 */
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace RALDALIN.SDK.BelvaLix.Model
{
    [DataContract]
    public class BaseApiResult : IBaseApiResult
    {
        [DataMember(Name = "success")]
        public bool Success { get; set; }
        [DataMember(Name = "code")]
        public Enum.CodeEnum Code { get; set; }
        [DataMember(Name = "message")]
        public string Message { get; set; }
    }

    /// <summary>
    /// This class has no DataContract attribute, so its keys follow the property names exactly as
    /// written.
    /// </summary>
    public class BasePageApiResult<T> : IBasePageApiResult<T> 
    {
        public int totalcount { get; set; }
        public int DataCount { get; set; }

        public int CurrentPage { get; set; }

        public int TotalPage { get; set; }

        public List<T> Details { get; set; }
    }
}
