/*
 * Marker attribute with no members; AlertTemplateDataSource puts it on its Collector and
 * AlertAction properties.
 */
using System;

namespace CoreLib
{
	public class ConfigHelper : Attribute
    {
    }
}
