// Stand-in for a game pad, which these machines do not have; the tests use it, the game does not.
// It plugs a pad in through SDL's own virtual joystick, in the libSDL2-2.0.so.0 that MonoGame
// loads, as a game controller, and keeps the motor values that it was last given. MonoGame
// registers it when it handles SDL's device-added event: in Run's loop, or when a game made after
// the pad is plugged in starts. Disposing the game (SDL_Quit) unplugs it.
using System;
using System.Runtime.InteropServices;

namespace BDE.Tests
{
    sealed class VirtualPad
    {
        /// <summary>
        /// SDL_VirtualJoystickDesc, version 1.
        /// </summary>
        [StructLayout(LayoutKind.Sequential)]
        struct Description
        {
            public ushort version, type, naxes, nbuttons, nhats, vendor_id, product_id, padding;
            public uint button_mask, axis_mask;
            public IntPtr name, userdata, Update, SetPlayerIndex, Rumble, RumbleTriggers, SetLED, SendEffect;
        }

        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        delegate int RumbleCallback(IntPtr userdata, ushort low, ushort high);

        const string Sdl = "libSDL2-2.0.so.0";
        const uint InitJoystick = 0x200, InitGameController = 0x2000;
        const ushort TypeGameController = 1;

        [DllImport(Sdl)] static extern int SDL_InitSubSystem(uint flags);
        [DllImport(Sdl)] static extern int SDL_JoystickAttachVirtualEx(ref Description description);

        // Kept here for as long as SDL may call them.
        readonly RumbleCallback mRumble, mRumbleTriggers;

        public float LeftMotor { get; private set; }
        public float RightMotor { get; private set; }

        public VirtualPad()
        {
            mRumble = (userdata, low, high) =>
            {
                LeftMotor = low / 65535f;
                RightMotor = high / 65535f;
                return 0;
            };
            mRumbleTriggers = (userdata, left, right) => 0;

            Description pad = new Description
            {
                version = 1,
                type = TypeGameController,
                naxes = 6,
                nbuttons = 15,
                Rumble = Marshal.GetFunctionPointerForDelegate(mRumble),
                RumbleTriggers = Marshal.GetFunctionPointerForDelegate(mRumbleTriggers),
            };
            if (SDL_InitSubSystem(InitJoystick | InitGameController) != 0 || SDL_JoystickAttachVirtualEx(ref pad) < 0)
                throw new InvalidOperationException("SDL could not plug the pad in.");
        }
    }
}
