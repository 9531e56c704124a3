// The pages and handlers name 020's database helpers as MyDBHelper.DataBaseHelper, MyDBHelper.DBScriptInitHelper.
global using MyDBHelper = RALDALIN.Client.Business.Sync.MyDBHelper;
