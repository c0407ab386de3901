// Stand-in for Il2CppSLZ.Marrow.Input (the game's controller types).
namespace Il2CppSLZ.Marrow.Input
{
    public enum XRControllerType
    {
        Quest = 1,
        Index = 2,
    }
}
