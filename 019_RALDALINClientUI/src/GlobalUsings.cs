// The pages and handlers name 020's namespaces by their last part: MyDBHelper.DataBaseHelper,
// SyncHelper.SyncStorage and the like.
global using MyDBHelper = RALDALIN.Client.Business.Sync.MyDBHelper;
global using SyncHelper = RALDALIN.Client.Business.Sync.WinServiceWork.SyncHelper;
global using MethodResult = RALDALIN.Client.Model.MethodResult;
