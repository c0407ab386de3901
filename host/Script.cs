// The script: one command per line, `TIME command...` (seconds; `#` starts a comment). Values hold until changed.
//   left|right trigger V | grip V | aim X Y Z (forward, world) | hand X Y Z [SECONDS] (from the feet, world axes)
//   left|right grab prop|gun|none      head X Y Z (look)      a|b|x|y down|up (X/Y: left controller)
//   stick left|right X Y      touchpad left|right X Y [press]      curl left|right V      controller quest|index
//   gamemenu open|close      menu "PATH" VALUE      press "PATH"      level load BARCODE [TITLE] | level unload
//   teleport X Y Z (feet)      light INTENSITY (the sun)      print      end
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text.RegularExpressions;
using BoneLib;
using Il2CppSLZ.Marrow;
using Il2CppSLZ.Marrow.Input;
using UnityEngine;

namespace HostApp;

public static class Script
{
    public sealed record Cmd(float Time, string[] Args, string Line);

    public static List<Cmd> Parse(string[] lines)
    {
        var list = new List<Cmd>();
        foreach (var raw in lines)
        {
            var line = raw.Split('#')[0].Trim();
            if (line.Length == 0) continue;
            var toks = Regex.Matches(line, "\"[^\"]*\"|\\S+").Select(m => m.Value.Trim('"')).ToArray();
            list.Add(new Cmd(F(toks[0]), toks.Skip(1).ToArray(), line));
        }
        return list.OrderBy(c => c.Time).ToList();   // stable: same-time lines keep their order
    }

    static float F(string s) => float.Parse(s, CultureInfo.InvariantCulture);
    static Vector3 V(string[] a, int i) => new Vector3(F(a[i]), F(a[i + 1]), F(a[i + 2]));
    static Rig R => Program.Player;

    // Runs one command; false ends the run.
    public static bool Run(Cmd c)
    {
        var a = c.Args;
        try
        {
            switch (a[0])
            {
                case "left": case "right": Hand(a[0] == "left", a); break;
                case "head": R.Look(V(a, 1)); break;
                case "a": case "b": case "x": case "y": Button(a[0], a[1] == "down"); break;
                case "stick": Ctrl(a[1]).Stick = new Vector2(F(a[2]), F(a[3])); break;
                case "touchpad":
                {
                    var k = Ctrl(a[1]);
                    k.TouchPad = new Vector2(F(a[2]), F(a[3]));
                    k.TouchPadDown = a.Length > 4 && a[4] == "press";
                    k.TouchPadTouched = k.TouchPadDown || k.TouchPad.sqrMagnitude > 0f;
                    break;
                }
                case "curl": { var k = Ctrl(a[1]); k.MiddleCurl = k.RingCurl = k.PinkyCurl = F(a[2]); break; }
                case "controller":
                    R.LeftC.Type = R.RightC.Type = Enum.Parse<XRControllerType>(a[1], true); break;
                case "gamemenu": Level.OpenMenu(a[1] == "open"); break;
                case "menu": Menu(a[1]).SetValue(string.Join(" ", a.Skip(2))); break;
                case "press": Menu(a[1]).Press(); break;
                case "level":
                    if (a[1] == "load") LoadLevel(a[2], a.Length > 3 ? string.Join(" ", a.Skip(3)) : a[2]);
                    else { Console.WriteLine("[host] level unloaded"); Hooking.RaiseLevelUnloaded(); }
                    break;
                case "teleport": R.Teleport(V(a, 1)); break;
                case "light": Looks.Light(F(a[1])); break;
                case "print": Report.Print(); break;
                case "end": return false;
                default: throw new FormatException("unknown command");
            }
        }
        catch (Exception e) when (e is not OutOfMemoryException)
        {
            Console.WriteLine($"[host] bad script line '{c.Line}': {e.Message}");
        }
        return true;
    }

    static BaseController Ctrl(string side) => side == "left" ? R.LeftC : R.RightC;

    static BoneLib.BoneMenu.Element Menu(string path)
        => BoneLib.BoneMenu.Menu.Find(path) ?? throw new ArgumentException("no menu element " + path);

    static void Hand(bool left, string[] a)
    {
        var k = left ? R.LeftC : R.RightC;
        switch (a[1])
        {
            case "trigger": k.Trigger = F(a[2]); break;
            case "grip": k.Grip = F(a[2]); break;
            case "aim": R.Aim(left, null, V(a, 2)); break;
            case "hand":
                if (a.Length > 5) R.MoveHand(left, V(a, 2), F(a[5])); else R.Aim(left, V(a, 2), null);
                break;
            case "grab": Grab(left ? R.LeftH : R.RightH, a[2]); break;
            default: throw new FormatException("unknown hand command");
        }
    }

    static void Button(string b, bool down)
    {
        var k = b == "a" || b == "b" ? R.RightC : R.LeftC;
        bool menuButton = b == "b" || b == "y";
        if (menuButton)
        {
            // The game's own tap handling opens its menu on a fresh B / Y press unless disabled.
            if (down && !k.B && !R.Controllers.IsMenuTapDisabled) OpenGameMenu(k);
            k.B = down;
        }
        else k.A = down;
    }

    static void OpenGameMenu(BaseController k)
    {
        Level.OpenMenu(true);
        Console.WriteLine($"game menu opened ({(k.Left ? "left" : "right")})");
    }

    // A tap the mod granted through _menuTap opens the game's menu, as the game does.
    public static void GameMenuTap()
    {
        foreach (var k in new[] { R.LeftC, R.RightC })
            if (k._menuTap) { k._menuTap = false; OpenGameMenu(k); }
    }

    static readonly Dictionary<GameObject, MonoBehaviour> _receivers = new();

    // The hand takes hold of an object as the game's grab does, or lets go of it.
    static void Grab(Il2CppSLZ.Marrow.Hand h, string what)
    {
        Rigidbody rb = what switch { "prop" => Level.Prop, "gun" => Level.TakeGun(), "none" => null, _ => throw new FormatException("grab prop|gun|none") };
        var go = rb != null ? rb.gameObject : null;
        if (go != null && !_receivers.ContainsKey(go)) _receivers[go] = go.AddComponent<MonoBehaviour>();
        h.m_CurrentAttachedGO = go;
        h.AttachedReceiver = go != null ? _receivers[go] : null;
    }

    // Held objects go with the hand.
    public static void CarryHeld()
    {
        foreach (var h in new[] { R.LeftH, R.RightH })
        {
            var go = h.m_CurrentAttachedGO;
            var rb = go != null ? go.GetComponent<Rigidbody>() : null;
            if (rb == null) continue;
            var at = h.transform.position + h.transform.forward * 0.1f;
            rb.position = at; rb.transform.position = at;
            rb.velocity = h.rb.velocity;
        }
    }

    // The game's hand pose from the controller: index from the trigger, the rest from grip and curl.
    public static void Fingers(BaseController k, HandPoseAnimator anim)
    {
        float g(float curl) => Mathf.Max(k.Grip, curl);
        anim.SetFingers(k.Grip, k.Trigger, g(k.MiddleCurl), g(k.RingCurl), g(k.PinkyCurl));
    }

    public static void LoadLevel(string barcode, string title)
    {
        Console.WriteLine($"[host] level load {barcode} ({title})");
        Hooking.RaiseLevelUnloaded();
        Hooking.RaiseLevelLoaded(new LevelInfo(barcode, title));
    }
}
