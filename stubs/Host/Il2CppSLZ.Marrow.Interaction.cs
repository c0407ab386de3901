// Stand-in for Il2CppSLZ.Marrow.Interaction (the game's entities and their bodies).
using Il2CppInterop.Runtime.InteropTypes.Arrays;
using UnityEngine;

namespace Il2CppSLZ.Marrow.Interaction
{
    public partial class MarrowBody : MonoBehaviour
    {
        public MarrowEntity Entity { get; set; }
        public bool TryGetRigidbody(ref Rigidbody rb)
        {
            rb = GetComponent<Rigidbody>();
            return rb != null;
        }
    }
    public partial class MarrowEntity : MonoBehaviour
    {
        public Il2CppReferenceArray<MarrowBody> Bodies { get; set; }
    }
}
