// Stand-in: LabFusion.Utilities, a namespace the mod names in a `using` directive but takes nothing from.
namespace LabFusion.Utilities { internal static class Placeholder { } }
