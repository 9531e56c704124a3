/*
 * Two enums: deployment kind, numbered 0 and 1, and how request parameters are sent, numbered 0 to
 * 2.
 */
using System;

namespace RALDALIN.SDK.RENMETRA.Enum
{
    public enum RENMETRAStructureType
    { 
        BS=0,//云
        CS=1,//本地
    }
    public enum RENMETRAPostType
    {
        UrlQueryParam=0,
        x_www_form_urlencoded=1,
        RawJson = 2
    }
}
