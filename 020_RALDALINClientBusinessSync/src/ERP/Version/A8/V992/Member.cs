/*
 * Inherits all member behaviour from the V991 Member unchanged.
 */
using RALDALIN.Client.Infrastructure.DataBase;
using RALDALIN.Client.Model;
using RALDALIN.Client.Model.APIResult;
using System;

namespace RALDALIN.Client.Business.Sync.ERP.Version.A8.V992
{
    public class Member : A8.V991.Member
    {

    }
}
