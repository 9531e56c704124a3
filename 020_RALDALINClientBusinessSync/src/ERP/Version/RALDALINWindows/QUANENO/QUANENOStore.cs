/*
 * Plain text holder for one store's code, name, address, contact person, phone, remark and id,
 * with no logic.
 */
using System;

namespace RALDALIN.Client.Business.Sync.ERP.Version.RALDALINWindows.QUANENO
{
    public class QUANENOStore
    {
        //门店代码{

        public string StoreCode{get;set;}

    //门店名称{

        public string StoreName{get;set;}

        //门店地址{

        public string StoreAddr{get;set;}

        //联系人{

        public string Contact{get;set;}

        //联系电话{

        public string Tel{get;set;}

        //备注{

        public string Remark{get;set;}

        //ID{

        public string Id{get;set;}

    }
}
