// Stand-in for Il2CppSLZ.Marrow.AI (the game's NPC brain; marks an enemy).
namespace Il2CppSLZ.Marrow.AI
{
    public partial class AIBrain : UnityEngine.MonoBehaviour
    {
        // The enemy's health, lowered by the game's damage; host/ prints it.
        public float health = 100f;
    }
}
