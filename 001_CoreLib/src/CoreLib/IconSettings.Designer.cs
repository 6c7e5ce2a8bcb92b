using Jint;

namespace CoreLib
{
    public delegate void IconSettings(Engine engine, ComponentOptions loader, PluginInvoker result);
}
