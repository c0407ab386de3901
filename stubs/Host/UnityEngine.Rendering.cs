// Stand-in for UnityEngine.Rendering: the index format and shadow mode enums the mod sets on meshes and renderers.
namespace UnityEngine.Rendering
{
    public enum IndexFormat
    {
        UInt32 = 1,
    }
    public enum ShadowCastingMode
    {
        Off = 0,
        On = 1,
    }
}
