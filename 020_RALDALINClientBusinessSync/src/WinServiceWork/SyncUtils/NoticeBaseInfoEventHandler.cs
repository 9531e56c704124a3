/*
 * Delegates that pass a config, a mode or bill type, and a JSON string, and return a Boolean.
 */
using RALDALIN.Client.Model;
using System;

namespace RALDALIN.Client.Business.Sync.WinServiceWork.SyncUtils
{
    public delegate Boolean NoticeBaseInfoEventHandler(RaldalinConfig cfg, string cmode, string json);
    public delegate Boolean NoticeBillEventHandler(RaldalinConfig cfg, string billType, string json);
}
