// Stand-in for Il2CppSLZ.VRMK (the game's avatar: arm length and its humanoid Animator).
using UnityEngine;

namespace Il2CppSLZ.VRMK
{
    public partial class Avatar : MonoBehaviour
    {
        public float _armLength;
        public Animator animator;
    }
}
