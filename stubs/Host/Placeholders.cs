// Stand-in: namespaces the mod names in `using` directives but takes nothing from.
namespace Il2CppInterop.Runtime { internal static class Placeholder { } }
namespace Il2CppInterop.Runtime.Attributes { internal static class Placeholder { } }
namespace Il2CppInterop.Runtime.InteropTypes.Fields { internal static class Placeholder { } }
namespace Il2CppSLZ.Marrow.Zones { internal static class Placeholder { } }
namespace Il2CppSLZ.Marrow.Pool { internal static class Placeholder { } }
