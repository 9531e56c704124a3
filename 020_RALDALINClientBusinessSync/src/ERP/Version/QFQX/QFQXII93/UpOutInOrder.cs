/*
 * Declares UpOutOrder and UpInOrder for this version, inheriting all behavior unchanged from
 * QF.QFIII92.
 */
using RALDALIN.Client.Business.Sync.ERP.Version.QF.QFIII92;
using System;

namespace RALDALIN.Client.Business.Sync.ERP.Version.QFQX.QFQXII93
{ /// <summary>
  /// 启非 启享
  /// </summary>
    public class UpOutOrder : QF.QFIII92.UpOutOrder
    {

    }


    public class UpInOrder : QF.QFIII92.UpInOrder
    {

    }
}
