namespace Banking.Properties {
    
    
    /// <summary>
    ///   A strongly-typed resource class for Resources.resx, as Visual Studio generates it.
    /// </summary>
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("System.Resources.Tools.StronglyTypedResourceBuilder", "17.0.0.0")]
    internal class Resources {
        
        private static global::System.Resources.ResourceManager resourceMan;
        
        internal static global::System.Resources.ResourceManager ResourceManager {
            get {
                if (object.ReferenceEquals(resourceMan, null)) {
                    resourceMan = new global::System.Resources.ResourceManager("Banking.Properties.Resources", typeof(Resources).Assembly);
                }
                return resourceMan;
            }
        }
        
        internal static System.Drawing.Bitmap Wait2 {
            get {
                return ((System.Drawing.Bitmap)(ResourceManager.GetObject("Wait2")));
            }
        }
    }
}
