// Stand-in for the InputSimulator package, which NuGet doesn't serve, with only what the program calls.
// In place of Windows' input queue it writes each key event as a line on standard output.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using WindowsInput.Native;

namespace WindowsInput
{
    public class InputSimulator
    {
        public KeyboardSimulator Keyboard { get; } = new KeyboardSimulator();
    }

    public class KeyboardSimulator
    {
        public void KeyPress(VirtualKeyCode keyCode)
        {
            Send("KeyDown", keyCode);
            Send("KeyUp", keyCode);
        }

        // Holds the modifiers down in order, presses each key, then lets the modifiers up in reverse order.
        public void ModifiedKeyStroke(IEnumerable<VirtualKeyCode> modifierKeyCodes, IEnumerable<VirtualKeyCode> keyCodes)
        {
            foreach (var modifier in modifierKeyCodes)
            {
                Send("KeyDown", modifier);
            }
            foreach (var key in keyCodes)
            {
                KeyPress(key);
            }
            foreach (var modifier in modifierKeyCodes.Reverse())
            {
                Send("KeyUp", modifier);
            }
        }

        public void Sleep(int millisecondsTimeout)
        {
            Thread.Sleep(millisecondsTimeout);
        }

        private static void Send(string keyEvent, VirtualKeyCode keyCode)
        {
            Console.WriteLine(keyEvent + " " + keyCode);
        }
    }
}

namespace WindowsInput.Native
{
    // Windows' virtual-key codes, under the names that preset files write.
    public enum VirtualKeyCode
    {
        BACK = 0x08, TAB = 0x09, RETURN = 0x0D,
        SHIFT = 0x10, CONTROL = 0x11, MENU = 0x12, ESCAPE = 0x1B, SPACE = 0x20,
        PRIOR = 0x21, NEXT = 0x22, END = 0x23, HOME = 0x24,
        LEFT = 0x25, UP = 0x26, RIGHT = 0x27, DOWN = 0x28, INSERT = 0x2D, DELETE = 0x2E,
        VK_0 = 0x30, VK_1, VK_2, VK_3, VK_4, VK_5, VK_6, VK_7, VK_8, VK_9,
        VK_A = 0x41, VK_B, VK_C, VK_D, VK_E, VK_F, VK_G, VK_H, VK_I, VK_J, VK_K, VK_L, VK_M,
        VK_N, VK_O, VK_P, VK_Q, VK_R, VK_S, VK_T, VK_U, VK_V, VK_W, VK_X, VK_Y, VK_Z,
        NUMPAD0 = 0x60, NUMPAD1, NUMPAD2, NUMPAD3, NUMPAD4, NUMPAD5, NUMPAD6, NUMPAD7, NUMPAD8, NUMPAD9,
        F1 = 0x70, F2, F3, F4, F5, F6, F7, F8, F9, F10, F11, F12,
        F13, F14, F15, F16, F17, F18, F19, F20, F21, F22, F23, F24,
        LSHIFT = 0xA0, RSHIFT, LCONTROL, RCONTROL, LMENU, RMENU,
    }
}
