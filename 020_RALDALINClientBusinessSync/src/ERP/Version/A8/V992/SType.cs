/*
 * Declares the V992 SType class, whose constructor only calls the V991.SType base, so every member
 * behaves exactly as in V991.
 */
using System;
using RALDALIN.Client.Infrastructure.DataBase;
using RALDALIN.Client.Infrastructure.Extension;
using RALDALIN.Client.Model;
using RALDALIN.Client.Model.QueryParam;
using RALDALIN.Client.Model.LANMENEX;

namespace RALDALIN.Client.Business.Sync.ERP.Version.A8.V992
{
    public class SType : V991.SType
    {
        public SType() : base()
        {
        }
        
    }
}
