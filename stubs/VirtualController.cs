// Stand-in for the console's game controller: a virtual SDL game controller whose buttons, sticks
// and triggers follow the keyboard, so the game can be played where no controller is connected.
// A real controller still works beside it. The keys are listed in the README.
using System;
using System.Runtime.InteropServices;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Input;

public class VirtualController : GameComponent
{
    const string Sdl = "libSDL2-2.0.so.0";
    const int JoystickTypeGameController = 1;

    [DllImport(Sdl)]
    static extern int SDL_JoystickAttachVirtual(int type, int naxes, int nbuttons, int nhats);

    [DllImport(Sdl)]
    static extern IntPtr SDL_JoystickOpen(int deviceIndex);

    [DllImport(Sdl)]
    static extern int SDL_JoystickSetVirtualAxis(IntPtr joystick, int axis, short value);

    [DllImport(Sdl)]
    static extern int SDL_JoystickSetVirtualButton(IntPtr joystick, int button, byte value);

    // SDL order: A, B, X, Y, Back, Guide, Start, LeftStick, RightStick, LeftShoulder,
    // RightShoulder, DPadUp, DPadDown, DPadLeft, DPadRight.
    static readonly Keys[][] buttonKeys =
    {
        new[] { Keys.Enter, Keys.Z },
        new[] { Keys.Escape, Keys.X },
        new[] { Keys.C },
        new[] { Keys.V },
        new[] { Keys.Back },
        new Keys[0],
        new[] { Keys.Space },
        new[] { Keys.F },
        new[] { Keys.H },
        new[] { Keys.Q },
        new[] { Keys.E },
        new[] { Keys.Up },
        new[] { Keys.Down },
        new[] { Keys.Left },
        new[] { Keys.Right },
    };

    readonly IntPtr joystick;
    bool waitRelease;
    // Keys a test holds down in place of the keyboard.
    internal Keys[] heldKeys;

    public VirtualController(Game game)
        : base(game)
    {
        joystick = SDL_JoystickOpen(SDL_JoystickAttachVirtual(JoystickTypeGameController, 6, 15, 0));
        UpdateOrder = int.MinValue;
        Set(new KeyboardState());
    }

    /// <summary>
    /// Follows the keyboard. While the Guide keyboard takes the typing, and after it until the
    /// keys are let go, the controller stays idle.
    /// </summary>
    public override void Update(GameTime gameTime)
    {
        KeyboardState keyboard = heldKeys != null ? new KeyboardState(heldKeys) : Keyboard.GetState();
        if (Guide.IsVisible)
        {
            waitRelease = true;
        }
        else if (waitRelease && keyboard.GetPressedKeyCount() == 0)
        {
            waitRelease = false;
        }
        Set(waitRelease ? new KeyboardState() : keyboard);
    }

    void Set(KeyboardState keyboard)
    {
        for (int i = 0; i < buttonKeys.Length; i++)
        {
            bool down = false;
            foreach (Keys key in buttonKeys[i])
            {
                down |= keyboard.IsKeyDown(key);
            }
            SDL_JoystickSetVirtualButton(joystick, i, (byte)(down ? 1 : 0));
        }
        SDL_JoystickSetVirtualAxis(joystick, 0, Axis(keyboard, Keys.A, Keys.D));
        SDL_JoystickSetVirtualAxis(joystick, 1, Axis(keyboard, Keys.W, Keys.S));
        SDL_JoystickSetVirtualAxis(joystick, 2, Axis(keyboard, Keys.J, Keys.L));
        SDL_JoystickSetVirtualAxis(joystick, 3, Axis(keyboard, Keys.I, Keys.K));
        SDL_JoystickSetVirtualAxis(joystick, 4, Trigger(keyboard, Keys.D1));
        SDL_JoystickSetVirtualAxis(joystick, 5, Trigger(keyboard, Keys.D3));
    }

    // SDL axes run from -32768 (left, up) to 32767 (right, down).
    static short Axis(KeyboardState keyboard, Keys negative, Keys positive)
    {
        int value = 0;
        if (keyboard.IsKeyDown(negative))
        {
            value -= 32768;
        }
        if (keyboard.IsKeyDown(positive))
        {
            value += 32767;
        }
        return (short)value;
    }

    // A trigger axis is released at -32768 and fully pulled at 32767.
    static short Trigger(KeyboardState keyboard, Keys key)
    {
        return keyboard.IsKeyDown(key) ? short.MaxValue : short.MinValue;
    }
}
