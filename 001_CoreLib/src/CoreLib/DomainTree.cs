/*
 * Interface returning MenuConverter lists for two integers and a pair of DateTime values.
 */
using System;
using System.Collections.Generic;
using Seldevel.Model;

namespace CoreLib
{
    public interface DomainTree
    {
        List<MenuConverter> PublishGroup(int colorInstance, int nextAddress, DateTime rootNode, DateTime nameAvailable);
    }
}
