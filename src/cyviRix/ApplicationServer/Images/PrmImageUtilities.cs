using System;
using System.IO;
using System.Linq;
using System.Reflection;

namespace cyviRix.ApplicationServer.Images
{
    /// <summary>
    /// Loading of the imaging assemblies.
    /// </summary>
    public static class PrmImageUtilities
    {
        /// <summary>
        /// Resolves a LEADTOOLS assembly from the application folder or its Leadtools subfolder; any
        /// other assembly, or one not found there, is left to the default resolution (null).
        /// </summary>
        public static Assembly CurrentDomain_AssemblyResolve(object sender, ResolveEventArgs args)
        {
            string name = new AssemblyName(args.Name).Name;
            if (!name.StartsWith("Leadtools", StringComparison.OrdinalIgnoreCase))
            {
                return null;
            }

            string baseFolder = AppDomain.CurrentDomain.BaseDirectory;
            string path = new[] { Path.Combine(baseFolder, name + ".dll"), Path.Combine(baseFolder, "Leadtools", name + ".dll") }
                .FirstOrDefault(File.Exists);
            return path == null ? null : Assembly.LoadFrom(path);
        }
    }
}
