using System.Globalization;
using System.Resources;

[System.Diagnostics.DebuggerNonUserCodeAttribute()]
[System.CodeDom.Compiler.GeneratedCodeAttribute("System.Resources.Tools.StronglyTypedResourceBuilder", "4.0.0.0")]
internal sealed class Messages {

    private static ResourceManager resourceManager;

    private static CultureInfo resourceCulture;

    internal static ResourceManager GetResourceManager() {

        if(ReferenceEquals(resourceManager, null)) {

            var manager = new ResourceManager(StringTable.GetString(-426045309), typeof(Messages).Assembly);
            resourceManager = manager;
        }

        return resourceManager;
    }

    internal static CultureInfo GetResourceCulture() {

        return resourceCulture;
    }

    internal static void SetResourceCulture(CultureInfo culture) {

        resourceCulture = culture;
    }

    internal static string LocalizedString01() {

        return GetResourceManager().GetString(StringTable.GetString(-426045322), resourceCulture);
    }

    internal static string LocalizedString02() {

        return GetResourceManager().GetString(StringTable.GetString(-426045345), resourceCulture);
    }

    internal static string LocalizedString03() {

        return GetResourceManager().GetString(StringTable.GetString(-426045386), resourceCulture);
    }

    internal static string LocalizedString04() {

        return GetResourceManager().GetString(StringTable.GetString(-426045407), resourceCulture);
    }

    internal static string LocalizedString05() {

        return GetResourceManager().GetString(StringTable.GetString(-426045437), resourceCulture);
    }

    internal static string LocalizedString06() {

        return GetResourceManager().GetString(StringTable.GetString(-426020898), resourceCulture);
    }

    internal static string LocalizedString07() {

        return GetResourceManager().GetString(StringTable.GetString(-426020926), resourceCulture);
    }

    internal static string LocalizedString08() {

        return GetResourceManager().GetString(StringTable.GetString(-426020947), resourceCulture);
    }

    internal static string LocalizedString09() {

        return GetResourceManager().GetString(StringTable.GetString(-426020978), resourceCulture);
    }

    internal static string LocalizedString10() {

        return GetResourceManager().GetString(StringTable.GetString(-426021017), resourceCulture);
    }

    internal static string LocalizedString11() {

        return GetResourceManager().GetString(StringTable.GetString(-426021046), resourceCulture);
    }

    internal static string LocalizedString12() {

        return GetResourceManager().GetString(StringTable.GetString(-426021079), resourceCulture);
    }

    internal static string LocalizedString13() {

        return GetResourceManager().GetString(StringTable.GetString(-426021106), resourceCulture);
    }

    internal static string LocalizedString14() {

        return GetResourceManager().GetString(StringTable.GetString(-426021121), resourceCulture);
    }

    internal static string CheckingLatest() {

        return "Checking for the latest version...";
    }

    internal static string DetectingPreviousUninstallSettings() {

        return "Detecting previous uninstall settings...";
    }

    internal static string RemovingApplication() {

        return "Removing {0}...";
    }

    internal static string RestoringAddRemovePrograms() {

        return "Restoring Add/Remove Programs to its previous state...";
    }

    internal static string AddRemoveProgramsFailed() {

        return "Could not update Add/Remove Programs: {0}";
    }
}
