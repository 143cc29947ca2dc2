#pragma warning disable 1591

namespace ZenneBex.Droid {
    /// <summary>
    ///  A collection of meta-data used to load the resources associated with this application.
    ///  This data is generated from the resources included in the application during build.
    /// </summary>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("Xamarin.Android.Build.Tasks", "13.2.0.93")]
    public partial class Resource {
        static Resource() {
            Android.Runtime.ResourceIdManager.UpdateIdValues();
        }

        /// <summary>
        ///  A collection of resources associated with style/Theme
        /// </summary>
        public partial class Style
        {
            static Style()
            {
                global::Android.Runtime.ResourceIdManager.UpdateIdValues();
            }

            private Style()
            {
            }
        }
    }
}
#pragma warning restore 1591
