internal static class Resources {
    
    private static global::System.Resources.ResourceManager _resourceManager;
    
    private static global::System.Globalization.CultureInfo _resourceCulture;
    
    public static global::System.Resources.ResourceManager ResourceManager {
        get {
            if (object.ReferenceEquals(_resourceManager, null)) {
                global::System.Resources.ResourceManager temp = new global::System.Resources.ResourceManager("LogGrok.Controls.Properties.Resources", typeof(Resources).Assembly);
                _resourceManager = temp;
            }
            return _resourceManager;
        }
    }
    
    public static global::System.Globalization.CultureInfo ResourceCulture {
        get {
            return _resourceCulture;
        }
        set {
            _resourceCulture = value;
        }
    }
}
