/*
 * A fixed table of named look presets for the web bodies. Each preset overrides only the fields
 * that differ from the defaults in WebSkinStyle, and Get maps any integer onto that table so a
 * selection index can wrap in either direction.
 */
namespace WebSlinger
{
    /// <summary>
    /// How the web bodies look: colours, transparency, width and the amount of
    /// squirm, flicker and glow.
    /// </summary>
    public sealed class WebSkinStyle
    {
        /// <summary>
        /// Name is the only field every preset sets. Classic sets nothing else, so it shows exactly
        /// the defaults below.
        /// </summary>
        public string Name;
        public float[] Core = { .90f, .91f, .93f };        // rgb, 0..1
        public float[] Shadow = { .72f, .74f, .78f };
        public float[] Wisp = { .92f, .93f, .96f };
        public float[] Shine = { 1, 1, 1 };
        public float BodyAlpha = .42f;
        public float Wisps = 1;
        public float Width = 1;
        /// <summary>
        /// Squirm, Flicker and Glow default to zero. Among the presets, only Electric and Nano Tech
        /// set Flicker, and only Electric and Toxic set Glow.
        /// </summary>
        public float Squirm;
        public float Flicker;
        public float Glow;
    }

    public static class WebSkins
    {
        /// <summary>
        /// Builds a fresh three-element array on each call, so every preset owns its own colour
        /// arrays and editing one skin's colours leaves the others unchanged.
        /// </summary>
        static float[] C(float r, float g, float b) => new[] { r, g, b };

        /// <summary>
        /// All available skins, in selection order.
        /// </summary>
        public static readonly WebSkinStyle[] All =
        {
            new WebSkinStyle { Name = "Classic" },
            new WebSkinStyle { Name = "Organic",
                Core = C(.93f, .92f, .86f), Shadow = C(.70f, .68f, .60f),
                Wisp = C(.90f, .88f, .80f), Shine = C(1, 1, .95f),
                BodyAlpha = .80f, Wisps = .4f, Width = 1.25f, Squirm = .15f },
            new WebSkinStyle { Name = "Symbiote",
                Core = C(.06f, .06f, .08f), Shadow = C(.01f, .01f, .02f),
                Wisp = C(.10f, .10f, .13f), Shine = C(.55f, .60f, .75f),
                BodyAlpha = .90f, Wisps = 1.6f, Width = 1.35f, Squirm = 1.0f },
            new WebSkinStyle { Name = "Crimson Symbiote",
                Core = C(.62f, .04f, .05f), Shadow = C(.20f, .01f, .02f),
                Wisp = C(.75f, .08f, .06f), Shine = C(1, .45f, .35f),
                BodyAlpha = .85f, Wisps = 1.8f, Width = 1.3f, Squirm = 1.3f },
            new WebSkinStyle { Name = "Electric",
                Core = C(.85f, .95f, 1), Shadow = C(.25f, .55f, 1),
                Wisp = C(.35f, .75f, 1), Shine = C(1, 1, 1),
                BodyAlpha = .60f, Wisps = 1.4f, Width = 1.10f, Flicker = 1, Glow = .5f, Squirm = .00f },
            new WebSkinStyle { Name = "Nano Tech",
                Core = C(.85f, .65f, .25f), Shadow = C(.55f, .10f, .08f),
                Wisp = C(.95f, .80f, .40f), Shine = C(1, .95f, .75f),
                BodyAlpha = .85f, Wisps = .3f, Width = .9f, Flicker = .15f, Squirm = .00f },
            new WebSkinStyle { Name = "Noir",
                Core = C(.62f, .60f, .56f), Shadow = C(.25f, .24f, .23f),
                Wisp = C(.50f, .48f, .45f), Shine = C(.85f, .83f, .80f),
                BodyAlpha = .5f, Wisps = 1.2f, Squirm = .00f },
            new WebSkinStyle { Name = "Toxic",
                Core = C(.55f, 1, .35f), Shadow = C(.10f, .45f, .12f),
                Wisp = C(.40f, .90f, .30f), Shine = C(.9f, 1, .8f),
                BodyAlpha = .75f, Wisps = 1.0f, Width = 1.15f, Squirm = .5f, Glow = .2f },
        };

        /// <summary>
        /// The double modulo keeps the index in 0..Length-1 even for negative input. With the eight
        /// skins, i = -1 gives -1 % 8 = -1, plus 8 is 7, and 7 % 8 = 7, which is Toxic. i = 9 gives
        /// 1, which is Organic.
        /// </summary>
        public static WebSkinStyle Get(int i)
            => All[(i % All.Length + All.Length) % All.Length];
    }
}
