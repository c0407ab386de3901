// Joins host/ to the LabFusion stand-in when a run asks for multiplayer (--fusion host|join PORT).
// PLACEHOLDER: filled in by the multiplayer work.
namespace HostApp;

public static class FusionLink
{
    // Called once, after the level and the local rig are built and before the mod is loaded.
    public static void Start(string role, int port) { }
    // Called once a frame, after the script's input and before OnFixedUpdate.
    public static void Frame() { }
    // Appends the network messages since the last print.
    public static void Print(System.Text.StringBuilder sb) { }
}
