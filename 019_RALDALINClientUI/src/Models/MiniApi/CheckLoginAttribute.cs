/*
 * Declares CheckLoginAttribute, an attribute with no members or logic.
 */
using System;

namespace RALDALIN.Client.UI.Models.MiniApi
{
    public class CheckLoginAttribute:Attribute
    {
    }
}
