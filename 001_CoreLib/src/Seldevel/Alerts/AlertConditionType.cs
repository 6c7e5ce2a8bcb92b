/*
 * Registry entry for one alert condition type: its identity, package data, a Constructor factory
 * for new AlertConditions, and UI file names.
 */
using System;
using Newtonsoft.Json.Linq;

namespace Seldevel.Alerts
{
    public class AlertConditionType
    {
        public string ID;
        public string Name;
        public string Path;
        public JObject Package;
        public Func<AlertCondition> Constructor;
        public string EditorIncludeFilename;
        public string MetaIncludeFilename;
        public string ClientJSFilename;
    }
}
