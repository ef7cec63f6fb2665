// Stands in for AsNum.XFControls (not served): namespaces and a type the code only names in
// `using` directives; nothing in them is used, so each holds one empty type.

namespace AsNum.XFControls
{
    /// <summary>Only named by `using static`; it has no members.</summary>
    public static class SelectListView { }
}

namespace AsNum.XFControls.RefreshListView
{
    public static class RefreshListViewNamespace { }
}

namespace AsNum.XFControls.MVVM
{
    public static class MvvmNamespace { }
}

namespace AsNum.XFControls.InternalRes
{
    public static class InternalResNamespace { }
}

namespace AsNum.XFControls.Options
{
    public static class OptionsNamespace { }
}

namespace XFControls.Features
{
    public static class FeaturesNamespace { }
}
