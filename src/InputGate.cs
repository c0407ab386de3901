using System.Collections.Generic;
using BoneLib;
using Il2CppInterop.Runtime;
using Il2CppSLZ.Bonelab;
using Il2CppSLZ.Marrow;
using UnityEngine;

namespace WebSlinger
{
    public static class InputGate
    {
        private static int _frame = -1;
        private static bool _menu;
        private static readonly bool[] _uiHand = new bool[2];
        private static readonly List<LaserCursor> _cursors = new List<LaserCursor>();
        private static float _nextScan;

        // the pop-up menu or one of its panels is showing
        public static bool MenuOpen { get { Refresh(); return _menu; } }

        // a menu, a 2D UI controller or a laser cursor owns this hand
        public static bool MenuFor(bool left) => MenuOpen || _uiHand[left ? 0 : 1];

        private static void Refresh()
        {
            // results are computed once per frame, however often they are queried.
            if (_frame == Time.frameCount) return;
            _frame = Time.frameCount;
            _menu = false;
            // flags reset before reading, so a failure part-way never leaves last frame's values
            // standing.
            _uiHand[0] = _uiHand[1] = false;
            try
            {
                var ui = UIRig.Instance;
                var pm = ui != null ? ui.popUpMenu : null;
                if (pm != null)
                    _menu = pm.m_IsActivated || pm.isActive || pm.m_IsCursorShown
                         || Shown(pm.preferencesPanelView) || Shown(pm.spawnablesPanelView)
                         || Shown(pm.levelsPanelView) || Shown(pm.avatarsPanelView)
                         || Shown(pm.itemSlotsPanelView);
                // 2D menus hijack the hand's ray-cast controller: owned per hand
                if (ui != null)
                {
                    if (ui.leftUIController != null && ui.leftUIController.m_IsMenuActive) _uiHand[0] = true;
                    if (ui.rightUIController != null && ui.rightUIController.m_IsMenuActive) _uiHand[1] = true;
                }
            }
            catch { }
            // a separate try, so a fault in the pop-up menu checks does not skip the world-space
            // cursors.
            try { WorldMenus(); } catch { }
        }

        private static bool Shown(Component c) => c != null && c.gameObject.activeInHierarchy;

        // world-space menus (the spawn wheel) drive a hand with a laser cursor.
        // scan for cursors every couple of seconds (the wheel rebuilds and tears
        // its cursors down, so a once-only list dies); check live ones per frame.
        private static void WorldMenus()
        {
            if (Time.unscaledTime >= _nextScan)
            {
                // a newly built cursor can go unnoticed for up to 2 s until the next full-scene
                // search.
                _nextScan = Time.unscaledTime + 2f;
                _cursors.Clear();
                foreach (var c in Object.FindObjectsOfType<LaserCursor>())
                    if (c != null) _cursors.Add(c);
            }
            if (_cursors.Count == 0) return;
            var lc = Player.LeftController;
            var rc = Player.RightController;
            foreach (var cursor in _cursors)
            {
                if (cursor == null || !cursor.isActiveAndEnabled) continue;
                // any of the three activity flags counts as the cursor being in use.
                if (!cursor.m_isActive && !cursor.m_IsActiveThisFrame && !cursor.isOnPlane) continue;
                if (cursor.cursorHidden) continue;
                var ac = cursor.activeController;
                // null = a cursor without a source controller: no hand can be
                // singled out, so both stand down while one shows.
                if (ac == null) { _uiHand[0] = _uiHand[1] = true; continue; }
                // controllers are compared by native pointer, since two interop wrappers can stand
                // for one object.
                if (lc != null && ac.Pointer == lc.Pointer) _uiHand[0] = true;
                if (rc != null && ac.Pointer == rc.Pointer) _uiHand[1] = true;
            }
        }

        // does the hand actually hold an attached object/receiver right now?
        public static bool HandBusy(Hand h, float grip)
        {
            // a null hand counts as busy, which blocks webs.
            if (h == null) return true;
            try
            {
                if (h.m_CurrentAttachedGO != null || h.AttachedReceiver != null || h.HasAttachedObject())
                    return true;
                // far hovering only counts once the grip passes 0.25.
                if (grip > 0.25f && h.farHoveringReciever != null) return true;
            }
            catch { }
            return false;
        }

        // ...or is this a deliberate grab: hovering an inventory slot or ammo
        // pouch, gripping on a hovered receiver, or reaching into your own body.
        public static bool Grabbing(Hand h, float grip)
        {
            if (h == null) return true;
            try
            {
                var hr = h.HoveringReceiver;
                if (hr != null)
                {
                    // inventory slots and ammo pouches always count as a grab.
                    if (hr.TryCast<InventorySlotReceiver>() != null) return true;
                    if (hr.TryCast<InventoryAmmoReceiver>() != null) return true;
                    // near hovering needs a grip above 0.35, a higher bar than the 0.25 for far
                    // hovering.
                    if (grip > 0.35f) return true;
                    // your own body counts on approach: reaching INTO your torso is
                    // always picking at yourself, which must never assert a strand.
                    // a squared distance of 0.25 means within 0.5 m of the chest.
                    if ((h.transform.position - PlayerBody.Chest).sqrMagnitude < 0.25f) return true;
                }
                if (h.farHoveringReciever != null && grip > 0.25f) return true;
            }
            catch { }
            // errors count as not grabbing.
            return false;
        }

        // does the hand actually hold a prop?
        public static bool Holds(Hand h) => HandBusy(h, 0f);

        // ...and is what it holds fixed to the world: a kinematic or bodiless
        // hold whose colliders sit within reach of the hand.
        public static bool HoldsWorld(Hand h)
        {
            try
            {
                var go = h != null ? h.m_CurrentAttachedGO : null;
                if (go == null) return false;
                var rb = go.GetComponentInParent<Rigidbody>();
                // a non-kinematic rigidbody means a movable prop, not the world.
                if (rb != null && !rb.isKinematic) return false;
                var root = go.transform;
                // a 0.3 m sphere ignoring triggers. The player's own colliders are skipped below.
                foreach (var col in Physics.OverlapSphere(h.transform.position, 0.3f, PlayerBody.Mask, QueryTriggerInteraction.Ignore))
                {
                    if (col == null || PlayerBody.IsSelf(col)) continue;
                    var t = col.transform;
                    // a hit counts if it is the held object, one of its children, or one of its
                    // ancestors.
                    if (t == root || t.IsChildOf(root) || root.IsChildOf(t)) return true;
                }
                return false;
            }
            catch { return false; }
        }

        /// <summary>
        /// zeroing the timer forces a rescan on the next check.
        /// </summary>
        public static void Clear() { _cursors.Clear(); _nextScan = 0f; }

        /// <summary>
        /// only menus and held objects block here. Grabbing is a separate check.
        /// </summary>
        public static bool Blocked(Hand h, float grip) => MenuOpen || HandBusy(h, grip);
    }
}
