/*
 * Keeps the V132 configuration behaviour unchanged for V133.
 */
using RALDALIN.Client.Business.Sync.ERP.Interface;
using System;

namespace RALDALIN.Client.Business.Sync.ERP.Version.SP.V133
{
    public class Config : SP.V132.Config
    {

    }
}
