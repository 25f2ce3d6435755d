namespace SolutionsFrameworkService.ELRITRA.Properties
{
    /// <summary>
    ///   A strongly-typed resource class, for looking up localized strings, etc.
    /// </summary>
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("System.Resources.Tools.StronglyTypedResourceBuilder", "16.0.0.0")]
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    [global::System.Runtime.CompilerServices.CompilerGeneratedAttribute()]
    internal class Resources
    {
        private static global::System.Resources.ResourceManager resourceMan;

        internal Resources()
        {
        }

        /// <summary>
        ///   Returns the cached ResourceManager instance used by this class.
        /// </summary>
        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
        internal static global::System.Resources.ResourceManager ResourceManager
        {
            get
            {
                if (object.ReferenceEquals(resourceMan, null))
                {
                    resourceMan = new global::System.Resources.ResourceManager("SolutionsFrameworkService.ELRITRA.Properties.Resources", typeof(Resources).Assembly);
                }
                return resourceMan;
            }
        }

        internal static System.Drawing.Icon HPSA_updater
        {
            get { return ((System.Drawing.Icon)(ResourceManager.GetObject("HPSA_updater"))); }
        }

        internal static System.Drawing.Bitmap Feedback
        {
            get { return ((System.Drawing.Bitmap)(ResourceManager.GetObject("Feedback"))); }
        }

        internal static System.Drawing.Bitmap Close
        {
            get { return ((System.Drawing.Bitmap)(ResourceManager.GetObject("Close"))); }
        }
    }
}
