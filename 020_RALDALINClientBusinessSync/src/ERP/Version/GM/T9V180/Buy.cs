/*
 * Declares this version's purchase class; it inherits Base.Buy and adds no members of its own.
 */
using RALDALIN.Client.Infrastructure.DataBase;
using RALDALIN.Client.Model;
using RALDALIN.Client.Model.APIResult;
using System;
using RALDALIN.Client.Infrastructure.Extension;
using System.Data.OleDb;
using RALDALIN.Client.Business.Sync.Utils;

namespace RALDALIN.Client.Business.Sync.ERP.Version.GM.T9V180
{
    public class Buy : Base.Buy
    {
    }
}
