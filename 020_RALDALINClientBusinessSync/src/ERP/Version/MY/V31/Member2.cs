/*
 * Declares the V31 Member2 as an empty subclass of FZ.FZNET10.Member2. With no members of its own,
 * every call runs the base class code. Base class changes therefore take effect here with no edit.
 */
using System;

using RALDALIN.Client.Model;
using RALDALIN.Client.Infrastructure.DataBase;
using RALDALIN.Client.Infrastructure.Extension;
using RALDALIN.Client.Infrastructure;
using RALDALIN.Client.Model.QueryParam;
using RALDALIN.Client.Model.Request;
using RALDALIN.Client.Business.Sync.ERP.Interface;
using  RALDALIN.Client.Business.Sync.ERP.Version.FZ.FZNET10;
using  RALDALIN.Client.Business.Sync.ERP.Version.QP;
using  RALDALIN.Client.Business.Sync.ERP.Version.FZ;
using  RALDALIN.Client.Business.Sync.ERP.Version.MY;
using Newtonsoft.Json;

namespace RALDALIN.Client.Business.Sync.ERP.Version.MY.V31
{
    public class Member2 : FZ.FZNET10.Member2
    {
    }
}
