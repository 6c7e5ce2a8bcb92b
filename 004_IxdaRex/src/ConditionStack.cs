using System;
using System.IO;
using System.Reflection;
using System.Security;
using System.Security.Permissions;

namespace IxdaRex;

class ConditionStack
{
    private static readonly Assembly embeddedAssembly;

    /// <summary>
    /// Both handlers are attached before Assembly.Load. A load by short name that fails on disk can
    /// then be served from the manifest resource by ResolveAssembly.
    /// </summary>
    static ConditionStack()
    {
        AppDomain.CurrentDomain.ResourceResolve += ResolveResource;
        AppDomain.CurrentDomain.AssemblyResolve += ResolveAssembly;
        Assembly assembly = Assembly.GetExecutingAssembly();
        string name = GetResourceName(assembly);
        embeddedAssembly = Assembly.Load(name);
    }

    internal static void PublishGroup()
    {
    }

    private static Assembly ResolveAssembly(object sender, ResolveEventArgs args)
    {
        Assembly assembly = Assembly.GetExecutingAssembly();
        string name = GetResourceName(assembly);
        // The match is by prefix, so a full display name that starts with the short name is also
        // served from the resource.
        if (args.Name.StartsWith(name))
        {
            Stream stream = assembly.GetManifestResourceStream(name);
            byte[] data = ContextStream.AllocateFile(97L, stream);
            return Assembly.Load(data);
        }

        return null;
    }

    /// <summary>
    /// The short name is the text before the first comma of the full name. A name without a comma
    /// is used whole.
    /// </summary>
    private static string GetResourceName(Assembly assembly)
    {
        string name = assembly.FullName;
        int index = name.IndexOf(',');
        if (index >= 0)
        {
            name = name.Substring(0, index);
        }

        return AssistantDesigner.PublishGroup(name, (object)'&');
    }

    /// <summary>
    /// A resource request that arrives while the static constructor is still loading finds the
    /// field null and gets null back.
    /// </summary>
    private static Assembly ResolveResource(object sender, ResolveEventArgs args)
    {
        if (embeddedAssembly != null)
        {
            string[] names = embeddedAssembly.GetManifestResourceNames();
            int index = 0;
            while (index < ClientFactory.PublishGroup(names))
            {
                string name = names[index];
                if (VectorSerializer.PublishGroup(name, args.Name))
                {
                    return embeddedAssembly;
                }

                index++;
            }

            return null;
        }

        return embeddedAssembly;
    }
}
