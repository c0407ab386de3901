using UnityEngine;
namespace WebSlinger;
// SKELETON — to be written (issue 5)
public static class WebTextures
{
    public static Texture2D Strand(int skin) => null;
    public static Texture2D Cable(int skin) => null;
    public static Texture2D Fibre(int skin) => null;
    public static Texture2D Splat(int skin, int seed) => null;
    public static Texture2D AimIcon() => null;
}
