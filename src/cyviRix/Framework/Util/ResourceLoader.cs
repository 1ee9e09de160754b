using System;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Xml;

namespace cyviRix.Framework.Util
{
    /// <summary>
    /// Reads resources embedded in the product's assemblies.
    /// </summary>
    public static class ResourceLoader
    {
        /// <summary>
        /// Loads an XML resource embedded in the assembly of <paramref name="type"/>. The name is
        /// looked up as given, after the type's namespace, and as the end of a resource name
        /// ("WebServices.LicenseVerification.xml" finds "FrameworkBO.WebServices.LicenseVerification.xml").
        /// </summary>
        /// <exception cref="FileNotFoundException">The assembly has no such resource.</exception>
        public static XmlDocument GetEmbeddedXmlDocument(Type type, string name)
        {
            Assembly assembly = type.Assembly;
            using (Stream stream = OpenManifestResource(assembly, type.Namespace + "." + name) ?? OpenManifestResource(assembly, name))
            {
                if (stream == null)
                {
                    throw new FileNotFoundException(
                        string.Format("The resource '{0}' is not embedded in {1}.", name, assembly.GetName().Name), name);
                }

                var document = new XmlDocument { XmlResolver = null };
                document.Load(stream);
                return document;
            }
        }

        /// <summary>
        /// Opens a product resource (an image such as "WatermarkLogo.png"): embedded in the framework
        /// or the program assembly, or else a file of that name in the application folder. The caller
        /// disposes the stream.
        /// </summary>
        /// <exception cref="FileNotFoundException">No such resource or file.</exception>
        public static Stream GetProductResource(string name)
        {
            Stream stream = OpenManifestResource(typeof(ResourceLoader).Assembly, name);
            Assembly entryAssembly = Assembly.GetEntryAssembly();
            if (stream == null && entryAssembly != null)
            {
                stream = OpenManifestResource(entryAssembly, name);
            }
            if (stream != null)
            {
                return stream;
            }

            string path = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, name);
            if (File.Exists(path))
            {
                return File.OpenRead(path);
            }
            throw new FileNotFoundException(string.Format("The product resource '{0}' was not found.", name), name);
        }

        /// <summary>
        /// The resource whose name is <paramref name="name"/> or ends with "." + name (ignoring
        /// case), or null.
        /// </summary>
        private static Stream OpenManifestResource(Assembly assembly, string name)
        {
            string resourceName = assembly.GetManifestResourceNames()
                .OrderBy(n => n.Length)
                .FirstOrDefault(n => string.Equals(n, name, StringComparison.OrdinalIgnoreCase)
                    || n.EndsWith("." + name, StringComparison.OrdinalIgnoreCase));
            return resourceName == null ? null : assembly.GetManifestResourceStream(resourceName);
        }
    }
}
