// A plain stand-in for the Unity packages that src/ calls: the Input System, scene management, UI and
// TextMeshPro text. The host (example/) presses and releases the controls and registers the scenes.
using System;
using System.Collections.Generic;

namespace UnityEngine.InputSystem
{
    public class ButtonControl
    {
        public bool isPressed;
        int pressedFrame = -1;
        public bool wasPressedThisFrame => pressedFrame == Time.frameCount;

        // Held from the next frame on; "this frame" holds for that frame alone.
        public void Press()
        {
            isPressed = true;
            pressedFrame = Time.frameCount + 1;
        }

        public void Release() => isPressed = false;
    }

    public class Keyboard
    {
        public static Keyboard current = new();
        public readonly ButtonControl eKey = new(), leftShiftKey = new();
    }

    public class Mouse
    {
        public static Mouse current = new();
        public readonly ButtonControl leftButton = new(), rightButton = new();
    }

    public class InputAction : ButtonControl
    {
        public object value;
        public T ReadValue<T>() => value is T v ? v : default;
        public bool WasPressedThisFrame() => wasPressedThisFrame;
    }

    public class InputActionReference
    {
        public readonly InputAction action = new();
    }
}

namespace UnityEngine.SceneManagement
{
    public static class SceneManager
    {
        // Registered by the host by build index.
        public static readonly List<Action> scenes = new();
        internal static int pending = -1;

        // The current scene's objects are destroyed and the one asked for is built at the end of the frame.
        public static void LoadScene(int sceneBuildIndex) => pending = sceneBuildIndex;
    }
}

namespace UnityEngine.UI
{
    public class Slider : Behaviour
    {
        public float value;
    }

    public class Image : Behaviour { }
}

namespace TMPro
{
    public class TMP_Text : UnityEngine.Behaviour
    {
        public string text;
    }
}
