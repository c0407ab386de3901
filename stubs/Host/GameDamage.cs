// Stand-in for the game's damage on an NPC (Il2CppSLZ.Marrow.AI.AIBrain), as WebShots.Hurt calls it.
namespace Il2CppSLZ.Marrow.AI
{
    public partial class AIBrain
    {
        public void TakeDamage(float amount) => health -= amount;
    }
}
