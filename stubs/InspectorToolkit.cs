// Stand-in for the inspector toolkit: the attributes that mark inspector buttons and foldouts. The
// example presses the buttons that ButtonMethod marks, as the inspector would.
using System;

namespace InspectorToolkit
{
    public enum PlayModeVisibility
    {
        PlayModeOnly
    }

    public enum ButtonMethodDrawOrder
    {
        BeforeInspector
    }

    public class ButtonMethodAttribute : Attribute
    {
        public ButtonMethodAttribute(PlayModeVisibility visibility, ButtonMethodDrawOrder drawOrder)
        {
        }
    }

    public class FoldoutAttribute : Attribute
    {
        public FoldoutAttribute(string name, bool foldEverything)
        {
        }
    }
}
