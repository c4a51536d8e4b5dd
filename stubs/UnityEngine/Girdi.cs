// Unity API'sinin yerine geçen düz kütüphane (stand-in): Input System'in klavye ve faresi. Gerçek aygıt
// okunmaz; tuşlar ve düğmeler koddan basılıp bırakılır (Press/Release, fare için MoveBy), bir aygıtın
// yapacağı gibi: basış bir sonraki karede wasPressedThisFrame olur.
using System.Collections.Generic;
using UnityEngine.InputSystem.Controls;

namespace UnityEngine.InputSystem.Controls
{
    public class ButtonControl
    {
        bool bekleyen;
        public bool isPressed { get; private set; }
        public bool wasPressedThisFrame { get; private set; }

        /// <summary>
        /// The state changes only through these calls, not from a device as in the Input System,
        /// and a press shows in wasPressedThisFrame only after the next KareBasi.
        /// </summary>
        public void Press() { if (!isPressed) bekleyen = true; isPressed = true; }
        public void Release() { isPressed = false; }

        internal void KareBasi() { wasPressedThisFrame = bekleyen; bekleyen = false; }
        internal void Sifirla() { isPressed = wasPressedThisFrame = bekleyen = false; }
    }

    public sealed class KeyControl : ButtonControl { }

    public sealed class Vector2Control
    {
        Vector2 birikim, deger;
        public Vector2 ReadValue() => deger;
        /// Farenin bu kareden sonraki hareketine ekler.
        public void MoveBy(Vector2 d) => birikim += d;
        internal void KareBasi() { deger = birikim; birikim = Vector2.zero; }
        internal void Sifirla() { deger = birikim = Vector2.zero; }
    }
}

namespace UnityEngine.InputSystem
{
    public static class InputSystem
    {
        internal static void KareBasi()
        {
            foreach (var t in Keyboard.current.tuslar) t.KareBasi();
            Mouse.current.leftButton.KareBasi();
            Mouse.current.delta.KareBasi();
        }
        internal static void Sifirla()
        {
            foreach (var t in Keyboard.current.tuslar) t.Sifirla();
            Mouse.current.leftButton.Sifirla();
            Mouse.current.delta.Sifirla();
        }
    }

    public sealed class Keyboard
    {
        public static Keyboard current { get; } = new Keyboard();
        internal readonly List<KeyControl> tuslar = new List<KeyControl>();
        KeyControl T() { var k = new KeyControl(); tuslar.Add(k); return k; }
        Keyboard()
        {
            // Only these ten keys exist, while the Input System's Keyboard offers every key.
            wKey = T(); aKey = T(); sKey = T(); dKey = T(); eKey = T(); gKey = T();
            spaceKey = T(); leftShiftKey = T(); escapeKey = T(); digit1Key = T();
        }
        public KeyControl wKey { get; }
        public KeyControl aKey { get; }
        public KeyControl sKey { get; }
        public KeyControl dKey { get; }
        public KeyControl eKey { get; }
        public KeyControl gKey { get; }
        public KeyControl spaceKey { get; }
        public KeyControl leftShiftKey { get; }
        public KeyControl escapeKey { get; }
        public KeyControl digit1Key { get; }
    }

    public sealed class Mouse
    {
        public static Mouse current { get; } = new Mouse();
        public ButtonControl leftButton { get; } = new ButtonControl();
        public Vector2Control delta { get; } = new Vector2Control();
    }
}
