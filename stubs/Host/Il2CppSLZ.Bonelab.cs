// Stand-in for Il2CppSLZ.Bonelab (the game's menus: UIRig pop-up menu, UI controllers, laser cursors).
using Il2CppSLZ.Marrow;
using UnityEngine;

namespace Il2CppSLZ.Bonelab
{
    public partial class LaserCursor : MonoBehaviour
    {
        public BaseController activeController;
        public bool cursorHidden;
        public bool isOnPlane;
        public bool m_isActive;
        public bool m_IsActiveThisFrame;
    }
    public partial class PopUpMenuView : MonoBehaviour
    {
        public MonoBehaviour avatarsPanelView;
        public bool isActive;
        public MonoBehaviour itemSlotsPanelView;
        public MonoBehaviour levelsPanelView;
        public bool m_IsActivated;
        public bool m_IsCursorShown;
        public MonoBehaviour preferencesPanelView;
        public MonoBehaviour spawnablesPanelView;
    }
    public partial class UIControllerInput : MonoBehaviour
    {
        public bool m_IsMenuActive;
    }
    public partial class UIRig : MonoBehaviour
    {
        public static UIRig Instance { get; set; }
        public UIControllerInput leftUIController;
        public PopUpMenuView popUpMenu;
        public UIControllerInput rightUIController;
    }
}
