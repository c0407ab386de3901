// The test level, built in code: ground, wall, building with a ledge, pillar, a loose prop, an enemy, a light, the game's menus.
using Il2CppSLZ.Bonelab;
using Il2CppSLZ.Marrow.AI;
using Il2CppSLZ.Marrow.Interaction;
using UnityEngine;

namespace HostApp;

/// <summary>
/// Build must run once before Report.Print reads Prop, Enemy, Brain and Menu; Gun stays null until
/// the first TakeGun call.
/// </summary>
public static class Level
{
    public static Rigidbody Prop, Enemy, Gun;
    public static AIBrain Brain;
    public static UIRig Menu;

    public static void Build()
    {
        foreach (var s in new[] { "Universal Render Pipeline/Unlit", "Universal Render Pipeline/Lit", "Universal Render Pipeline/Simple Lit" })
            Shader.Register(s);
        // Box gives each piece only a collider, with no Rigidbody, so these are fixed colliders on
        // layer 0; the ground's top face sits at y = 0 (centre -0.5, height 1).
        Box("Ground", new Vector3(0, -0.5f, 0), new Vector3(400, 1, 400));
        Box("Wall", new Vector3(0, 2.5f, 6.5f), new Vector3(8, 5, 1));            // face at z = 6
        Box("Building", new Vector3(0, 25, 35), new Vector3(30, 50, 20));         // face at z = 25, 50 m tall
        // Depth 3 about z = 23.5 spans z 22 to 25, so the ledge juts out from the building's face
        // at z = 25, and its top is at 19.75 + 0.25 = 20.
        Box("Ledge", new Vector3(0, 19.75f, 23.5f), new Vector3(30, 0.5f, 3));    // stands out 3 m at 20 m up
        Box("Pillar", new Vector3(8, 7.5f, 14), new Vector3(1, 15, 1));

        // A 0.5 m cube centred at y = 0.25 starts resting exactly on the ground.
        Prop = Body("Prop", new Vector3(2, 0.25f, 3), 5f);
        Prop.gameObject.AddComponent<BoxCollider>().size = new Vector3(0.5f, 0.5f, 0.5f);
        Entity(Prop);

        // The 1.8 m capsule centred at y = 0.9 touches the ground at its bottom.
        Enemy = Body("Enemy", new Vector3(-2.5f, 0.9f, 3.5f), 60f);
        var ec = Enemy.gameObject.AddComponent<CapsuleCollider>();
        // direction 1 stands the capsule along the Y axis.
        ec.radius = 0.3f; ec.height = 1.8f; ec.direction = 1;
        Brain = Enemy.gameObject.AddComponent<AIBrain>();
        Entity(Enemy);

        var sun = new GameObject("Sun").AddComponent<Light>();
        sun.type = LightType.Directional;
        sun.color = Color.white;
        sun.intensity = 1f;
        sun.transform.rotation = Quaternion.LookRotation(new Vector3(0.3f, -1f, 0.5f));
        RenderSettings.ambientLight = new Color(0.4f, 0.4f, 0.45f);

        // The game's pop-up menu and its per-hand UI controllers.
        var ui = new GameObject("UIRig");
        Menu = ui.AddComponent<UIRig>();
        Menu.popUpMenu = ui.AddComponent<PopUpMenuView>();
        Menu.leftUIController = ui.AddComponent<UIControllerInput>();
        Menu.rightUIController = ui.AddComponent<UIControllerInput>();
        // Setting the static lets code that finds the menu through UIRig.Instance reach this rig.
        UIRig.Instance = Menu;
    }

    // A gun lying aside until a hand takes it.
    public static Rigidbody TakeGun()
    {
        // The gun is cached, so it is spawned at most once and later calls return the same body.
        if (Gun != null) return Gun;
        // It appears 3 m behind the origin where the player starts, just above the ground, so it
        // drops a little and settles.
        Gun = Body("Gun", new Vector3(0, 0.1f, -3), 2f);
        Gun.gameObject.AddComponent<BoxCollider>().size = new Vector3(0.05f, 0.15f, 0.3f);
        return Gun;
    }

    /// <summary>
    /// Both flags are set together; Report reads only m_IsActivated to print "game menu open".
    /// </summary>
    public static void OpenMenu(bool open) => Menu.popUpMenu.m_IsActivated = Menu.popUpMenu.isActive = open;

    static void Box(string name, Vector3 center, Vector3 size)
    {
        var go = new GameObject(name);
        go.transform.position = center;
        go.AddComponent<BoxCollider>().size = size;
    }

    static Rigidbody Body(string name, Vector3 at, float mass)
    {
        var go = new GameObject(name);
        go.transform.position = at;
        var rb = go.AddComponent<Rigidbody>();
        rb.mass = mass;
        rb.useGravity = true;
        return rb;
    }

    /// <summary>
    /// Links both ways: the body points to its entity, and the entity's Bodies array holds that one
    /// body.
    /// </summary>
    static void Entity(Rigidbody rb)
    {
        var e = rb.gameObject.AddComponent<MarrowEntity>();
        var b = rb.gameObject.AddComponent<MarrowBody>();
        b.Entity = e;
        e.Bodies = new[] { b };
    }
}
