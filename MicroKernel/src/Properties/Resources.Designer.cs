// Strongly typed access to the log texts of MicroKernel (src/Properties/Resources.resx), read from
// the embedded "MicroKernel.Properties.Resources" resource.
namespace MicroKernel.Properties {
    /// <summary>
    ///   A strongly-typed resource class, for looking up localized strings, etc.
    /// </summary>
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("System.Resources.Tools.StronglyTypedResourceBuilder", "18.0.0.0")]
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    [global::System.Runtime.CompilerServices.CompilerGeneratedAttribute()]
    internal class Resources {
        
        private static global::System.Resources.ResourceManager resourceMan;
        
        private static global::System.Globalization.CultureInfo resourceCulture;
        
        [global::System.Diagnostics.CodeAnalysis.SuppressMessageAttribute("Microsoft.Performance", "CA1811:AvoidUncalledPrivateCode")]
        internal Resources() {
        }
        
        /// <summary>
        ///   Returns the cached ResourceManager instance used by this class.
        /// </summary>
        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
        internal static global::System.Resources.ResourceManager ResourceManager {
            get {
                if (object.ReferenceEquals(resourceMan, null)) {
                    global::System.Resources.ResourceManager temp = new global::System.Resources.ResourceManager("MicroKernel.Properties.Resources", typeof(Resources).Assembly);
                    resourceMan = temp;
                }
                return resourceMan;
            }
        }
        
        /// <summary>
        ///   Overrides the current thread's CurrentUICulture property for all
        ///   resource lookups using this strongly typed resource class.
        /// </summary>
        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
        internal static global::System.Globalization.CultureInfo Culture {
            get {
                return resourceCulture;
            }
            set {
                resourceCulture = value;
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to UI library {0}: version {1} is replaced by version {2} of another major version, which may break the code built against the older one (old: {3}, new: {4}).
        /// </summary>
        internal static string Log_DifferentMajorVersionsOfUiAssembly {
            get {
                return ResourceManager.GetString("Log_DifferentMajorVersionsOfUiAssembly", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to UI library {0}: version {1} is replaced by the newer version {2} (old: {3}, new: {4}).
        /// </summary>
        internal static string Log_DifferentVersionsOfUiAssembly {
            get {
                return ResourceManager.GetString("Log_DifferentVersionsOfUiAssembly", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to Assembly {0} loaded into the plug-in context {1}.
        /// </summary>
        internal static string Log_LoadAssemblyToPluginContext {
            get {
                return ResourceManager.GetString("Log_LoadAssemblyToPluginContext", resourceCulture);
            }
        }
    }
}
