[global::System.CodeDom.Compiler.GeneratedCodeAttribute("System.Resources.Tools.StronglyTypedResourceBuilder", "4.0.0.0")]
[global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
internal sealed class Resources2 {
    
    private static global::System.Resources.ResourceManager resourceMan;
    
    private static global::System.Globalization.CultureInfo resourceCulture;
    /// <summary>
    ///   Returns the cached ResourceManager instance used by this class.
    /// </summary>
    internal static global::System.Resources.ResourceManager GetResourceManager() {
        if (object.ReferenceEquals(resourceMan, null)) {
            global::System.Resources.ResourceManager temp = new global::System.Resources.ResourceManager(StringTable.GetString(-426045196), typeof(Resources2).Assembly);
            resourceMan = temp;
        }
        return resourceMan;
    }

    /// <summary>
    ///   Overrides the current thread's CurrentUICulture property for all
    ///   resource lookups using this strongly typed resource class.
    /// </summary>
    internal static global::System.Globalization.CultureInfo GetResourceCulture() {
        return resourceCulture;
    }

    internal static void SetResourceCulture(global::System.Globalization.CultureInfo value) {
        resourceCulture = value;
    }

    internal static global::System.Drawing.Bitmap GetBitmap1() {
        object obj = GetResourceManager().GetObject(StringTable.GetString(-426045205), resourceCulture);
        return ((global::System.Drawing.Bitmap)(obj));
    }
    /// <summary>
    ///   Looks up a localized resource of type System.Drawing.Bitmap.
    /// </summary>
    internal static global::System.Drawing.Bitmap GetBitmap2() {
        object obj = GetResourceManager().GetObject(StringTable.GetString(-426045217), resourceCulture);
        return ((global::System.Drawing.Bitmap)(obj));
    }
    
    /// <summary>
    ///   Looks up a localized resource of type System.Drawing.Bitmap.
    /// </summary>
    internal static global::System.Drawing.Bitmap GetBitmap3() {
        object obj = GetResourceManager().GetObject(StringTable.GetString(-426045230), resourceCulture);
        return ((global::System.Drawing.Bitmap)(obj));
    }
    
    /// <summary>
    ///   Looks up a localized resource of type System.Drawing.Bitmap.
    /// </summary>
    internal static global::System.Drawing.Bitmap GetBitmap4() {
        object obj = GetResourceManager().GetObject(StringTable.GetString(-426045249), resourceCulture);
        return ((global::System.Drawing.Bitmap)(obj));
    }
    
    /// <summary>
    ///   Looks up a localized resource of type System.Drawing.Bitmap.
    /// </summary>
    internal static global::System.Drawing.Bitmap GetBitmap5() {
        object obj = GetResourceManager().GetObject(StringTable.GetString(-426045260), resourceCulture);
        return ((global::System.Drawing.Bitmap)(obj));
    }
    
    /// <summary>
    ///   Looks up a localized resource of type System.Drawing.Bitmap.
    /// </summary>
    internal static global::System.Drawing.Bitmap GetBitmap6() {
        object obj = GetResourceManager().GetObject(StringTable.GetString(-426045280), resourceCulture);
        return ((global::System.Drawing.Bitmap)(obj));
    }
    
    /// <summary>
    ///   Looks up a localized resource of type System.Drawing.Bitmap.
    /// </summary>
    internal static global::System.Drawing.Bitmap GetBitmap7() {
        object obj = GetResourceManager().GetObject(StringTable.GetString(-426045294), resourceCulture);
        return ((global::System.Drawing.Bitmap)(obj));
    }
}
