// The library's resources class (what the resource designer generates for Resources.resx).
namespace torneTec.EIF.GUI.Library.Properties
{
    /// <summary>
    /// Strongly typed access to the icons in Resources.resx.
    /// </summary>
    internal class Resources
    {
        private static global::System.Resources.ResourceManager resourceMan;

        internal static global::System.Resources.ResourceManager ResourceManager
        {
            get
            {
                if (resourceMan == null)
                {
                    resourceMan = new global::System.Resources.ResourceManager("torneTec.EIF.GUI.Library.Properties.Resources", typeof(Resources).Assembly);
                }
                return resourceMan;
            }
        }

        internal static System.Drawing.Icon ApplIco
        {
            get { return (System.Drawing.Icon)ResourceManager.GetObject("ApplIco"); }
        }

        internal static System.Drawing.Icon ManageRootFolders
        {
            get { return (System.Drawing.Icon)ResourceManager.GetObject("ManageRootFolders"); }
        }
    }
}
