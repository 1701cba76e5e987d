/*
 * Loads a companion assembly stored as a manifest resource of the executing assembly, then uses it
 * to answer assembly and resource lookups. The static constructor hooks both AppDomain resolve
 * events before it calls Assembly.Load, so that load is answered by OnAssemblyResolve reading the
 * resource. Calling the empty Initialize only forces that constructor to run.
 */
using System;
using System.Reflection;
using System.IO;
namespace App {
    internal sealed class EmbeddedAssemblyLoader {
        private static readonly Assembly embeddedAssembly;
        static EmbeddedAssemblyLoader() {
            AppDomain.CurrentDomain.ResourceResolve += new ResolveEventHandler(OnResourceResolve);
            AppDomain.CurrentDomain.AssemblyResolve += new ResolveEventHandler(OnAssemblyResolve);
            Assembly executingAssembly = Assembly.GetExecutingAssembly();
            string embeddedName = GetEmbeddedName(executingAssembly);
            embeddedAssembly = Assembly.Load(embeddedName);
        }
        public EmbeddedAssemblyLoader() {
        }
        internal static void Initialize() { }
        private static Assembly OnAssemblyResolve(object sender, ResolveEventArgs args) {
            Assembly executingAssembly = Assembly.GetExecutingAssembly();
            string embeddedName = GetEmbeddedName(executingAssembly);
            // Any requested name that begins with this prefix is loaded from the resource. Other
            // names fall through to null.
            if (args.Name.StartsWith(embeddedName)) {
                Stream resourceStream = executingAssembly.GetManifestResourceStream(embeddedName);
                byte[] rawAssembly = StreamUtil.ReadBytes(0, resourceStream);
                return Assembly.Load(rawAssembly);
            }
    	    return null;
        }
        private static string GetEmbeddedName(Assembly assembly) {
            string name = assembly.FullName;
            int commaIndex = name.IndexOf(',');
            if (commaIndex >= 0) {
                name = name.Substring(0, commaIndex);
            }
            return name + '&';
        }
        private static Assembly OnResourceResolve(object sender, ResolveEventArgs args) {
            if (embeddedAssembly != null) {
                foreach (string resourceName in embeddedAssembly.GetManifestResourceNames()) {
                    if (resourceName == args.Name) {
                       return embeddedAssembly;
                    }
                }
                return null;
            }
    	    return embeddedAssembly;
        }
    }
}
