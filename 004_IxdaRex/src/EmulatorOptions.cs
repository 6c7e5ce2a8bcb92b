using System;
using System.IO;
using System.Security;
using System.Security.AccessControl;
using System.Security.Permissions;

namespace IxdaRex;

public static class EmulatorOptions
{
    /// <summary>
    /// Checks write access to path against the domain's permission set. If that check throws, it
    /// falls back to really rewriting the file.
    /// </summary>
    public static bool PublishGroup(string path)
    {
        try
        {
            PermissionSet permissionSet = new PermissionSet(PermissionState.None);
            FileIOPermission permission = new FileIOPermission(FileIOPermissionAccess.Write, path);
            permissionSet.AddPermission(permission);
            if (permissionSet.IsSubsetOf(AppDomain.CurrentDomain.PermissionSet))
            {
                return true;
            }

            return false;
        }
        catch
        {
            // Any exception, including one caused by a malformed path, leads to the write probe.
            return TryWriteFile(path);
        }
    }

    private static bool TryWriteFile(string path)
    {
        try
        {
            // Existing bytes are written back unchanged, so a successful probe leaves an existing
            // file as it was. A missing file gets created.
            byte[] data = ((!File.Exists(path)) ? ActivatorResolver.PublishGroup(0) : File.ReadAllBytes(path));
            byte[] contents = data;
            File.WriteAllBytes(path, contents);
            return true;
        }
        catch
        {
            return false;
        }
    }

    /// <summary>
    /// Returns false for a null, empty or missing directory, and also when the rules cannot be
    /// read.
    /// </summary>
    public static bool NavigateControl(string path)
    {
        if (string.IsNullOrEmpty(path) || !Directory.Exists(path))
        {
            return false;
        }

        bool result = false;
        try
        {
            DirectoryInfo directoryInfo = new DirectoryInfo(path);
            global::System.Collections.IEnumerator enumerator = directoryInfo.GetAccessControl(AccessControlSections.Access).GetAccessRules(includeExplicit: true, includeInherited: true, Type.GetTypeFromHandle(LineManager.PublishGroup())).GetEnumerator();
            try
            {
                while (enumerator.MoveNext())
                {
                    FileSystemAccessRule rule = ContextSerializer.PublishGroup(enumerator.Current);
                    // OR-ing in Modify leaves the value unchanged only if every Modify bit is
                    // already set. FullControl therefore also qualifies.
                    if (rule.FileSystemRights == (rule.FileSystemRights | FileSystemRights.Modify))
                    {
                        // Rules are taken in enumeration order. Allow sets true and keeps
                        // scanning. The first qualifying Deny ends the scan with false, even after
                        // earlier Allow rules.
                        if (rule.AccessControlType == AccessControlType.Allow)
                        {
                            result = true;
                            continue;
                        }

                        result = false;
                        break;
                    }
                }
            }
            finally
            {
                IDisposable disposable = TreeNodeResolver.PublishGroup(enumerator);
                if (disposable != null)
                {
                    disposable.Dispose();
                }
            }
        }
        catch
        {
        }

        return result;
    }
}
