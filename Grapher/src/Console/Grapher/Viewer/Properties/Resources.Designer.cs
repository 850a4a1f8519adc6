namespace dorraNo.Console.Grapher.Viewer.Properties {
    using System;

    /// <summary>
    /// The Grapher's resources: its window icon.
    /// </summary>
    internal class Resources {
        private static global::System.Resources.ResourceManager resourceMan;

        internal static global::System.Resources.ResourceManager ResourceManager {
            get {
                if (object.ReferenceEquals(resourceMan, null)) {
                    resourceMan = new global::System.Resources.ResourceManager("dorraNo.Console.Grapher.Viewer.Properties.Resources", typeof(Resources).Assembly);
                }
                return resourceMan;
            }
        }

        internal static System.Drawing.Icon Icon {
            get {
                return ((System.Drawing.Icon)(ResourceManager.GetObject("Icon")));
            }
        }
    }
}
