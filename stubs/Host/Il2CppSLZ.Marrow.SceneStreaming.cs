// Stand-in for Il2CppSLZ.Marrow.SceneStreaming (the game's level loader; host/ does the loading).
using Il2CppSLZ.Marrow.Warehouse;

namespace Il2CppSLZ.Marrow.SceneStreaming
{
    public partial class SceneStreamer : UnityEngine.MonoBehaviour
    {
        // Set by host/: loads the level with this barcode id.
        public static System.Action<string> Loader;
        public static void Load(Barcode levelBarcode, Barcode loadLevelBarcode) => Loader?.Invoke(levelBarcode?.ID);
    }
}
