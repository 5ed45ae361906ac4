namespace Bratatra.dQ.Client.NotLocalizable {
    
    
    /// <summary>
    /// The ribbon XML and the WCF client configuration, which are not localized.
    /// </summary>
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("System.Resources.Tools.StronglyTypedResourceBuilder", "4.0.0.0")]
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    [global::System.Runtime.CompilerServices.CompilerGeneratedAttribute()]
    internal class Resources {
        
        private static global::System.Resources.ResourceManager resourceMan;
        
        private static global::System.Globalization.CultureInfo resourceCulture;
        
        internal Resources() {
        }
        
        /// <summary>
        /// Returns the cached ResourceManager instance used by this class.
        /// </summary>
        internal static global::System.Resources.ResourceManager ResourceManager {
            get {
                if (object.ReferenceEquals(resourceMan, null)) {
                    global::System.Resources.ResourceManager temp = new global::System.Resources.ResourceManager("Bratatra.dQ.Client.NotLocalizable.Resources", typeof(Resources).Assembly);
                    resourceMan = temp;
                }
                return resourceMan;
            }
        }
        
        /// <summary>
        /// Overrides the current thread's CurrentUICulture property for all resource lookups.
        /// </summary>
        internal static global::System.Globalization.CultureInfo Culture {
            get {
                return resourceCulture;
            }
            set {
                resourceCulture = value;
            }
        }

        /// <summary>
        /// The text of Explorer2010Ribbon.
        /// </summary>
        internal static string Explorer2010Ribbon {
            get {
                return ResourceManager.GetString("Explorer2010Ribbon", resourceCulture);
            }
        }

        /// <summary>
        /// The text of Explorer2010RibbonSpamReporter.
        /// </summary>
        internal static string Explorer2010RibbonSpamReporter {
            get {
                return ResourceManager.GetString("Explorer2010RibbonSpamReporter", resourceCulture);
            }
        }

        /// <summary>
        /// The text of Explorer2010RibbonSpamReporterCloud.
        /// </summary>
        internal static string Explorer2010RibbonSpamReporterCloud {
            get {
                return ResourceManager.GetString("Explorer2010RibbonSpamReporterCloud", resourceCulture);
            }
        }

        /// <summary>
        /// The text of Inspector2007Ribbon.
        /// </summary>
        internal static string Inspector2007Ribbon {
            get {
                return ResourceManager.GetString("Inspector2007Ribbon", resourceCulture);
            }
        }

        /// <summary>
        /// The text of Inspector2010Ribbon.
        /// </summary>
        internal static string Inspector2010Ribbon {
            get {
                return ResourceManager.GetString("Inspector2010Ribbon", resourceCulture);
            }
        }

        /// <summary>
        /// The text of Inspector2010RibbonSpamReporter.
        /// </summary>
        internal static string Inspector2010RibbonSpamReporter {
            get {
                return ResourceManager.GetString("Inspector2010RibbonSpamReporter", resourceCulture);
            }
        }

        /// <summary>
        /// The text of Inspector2010RibbonSpamReporterCloud.
        /// </summary>
        internal static string Inspector2010RibbonSpamReporterCloud {
            get {
                return ResourceManager.GetString("Inspector2010RibbonSpamReporterCloud", resourceCulture);
            }
        }

        /// <summary>
        /// The text of Wcf.
        /// </summary>
        internal static string Wcf {
            get {
                return ResourceManager.GetString("Wcf", resourceCulture);
            }
        }
    }
}
