namespace LabFusion.Utilities { internal static class Placeholder { } }
