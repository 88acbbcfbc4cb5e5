// Stand-ins for the namespaces Sce.PlayStation.HighLevel.UI.Gum, .Gum.BaseWidgets and .Gum.DataStructures, which
// SettingsScreen.cs imports without using any type from them: each holds one placeholder type so that it exists.
namespace Sce.PlayStation.HighLevel.UI.Gum { public static class GumPlaceholder { } }

namespace Sce.PlayStation.HighLevel.UI.Gum.BaseWidgets { public static class BaseWidgetsPlaceholder { } }

namespace Sce.PlayStation.HighLevel.UI.Gum.DataStructures { public static class DataStructuresPlaceholder { } }
