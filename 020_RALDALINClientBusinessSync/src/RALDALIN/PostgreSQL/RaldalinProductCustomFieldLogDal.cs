/*
 * Declares a class that adds no members to its base InterFace.RaldalinProductCustomFieldLogDal.
 */
using RALDALIN.Client.Model;
using RALDALIN.Client.Infrastructure.DataBase;
using RALDALIN.Client.Infrastructure.Extension;

namespace RALDALIN.Client.Business.Sync.RALDALIN.PostgreSQL
{
  public  class RaldalinProductCustomFieldLogDal : InterFace.RaldalinProductCustomFieldLogDal
  { 
  }
} 
