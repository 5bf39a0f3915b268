using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;

namespace AsLib
{
    /// <summary>
    /// One controller: held (press), newly pressed (trig) and auto-repeated (repeat) button bits,
    /// plus the left stick and the analog triggers. A negative index is a virtual (COM) pad that
    /// only holds what the game writes into it.
    /// </summary>
    public class AsPad
    {
        /// <summary>
        /// Button bits. Key, KeyBit, Button, Input.Button and AsGamer.BUTTON_* share this layout.
        /// </summary>
        public static class Key
        {
            public const uint Up = 1u;
            public const uint Down = 2u;
            public const uint Left = 4u;
            public const uint Right = 8u;
            public const uint Y = 16u;
            public const uint A = 32u;
            public const uint X = 64u;
            public const uint B = 128u;
            public const uint L1 = 256u;
            public const uint L2 = 512u;
            public const uint R1 = 1024u;
            public const uint R2 = 2048u;
            public const uint Start = 4096u;
            public const uint Select = 16384u;
            public const uint LStickUp = 65536u;
            public const uint LStickDown = 131072u;
            public const uint LStickLeft = 262144u;
            public const uint LStickRight = 524288u;
            public const uint RStickLeft = 1048576u;
            public const uint RStickRight = 2097152u;
        }

        public static class KeyBit
        {
            public const uint Up = Key.Up;
            public const uint Down = Key.Down;
            public const uint Left = Key.Left;
            public const uint Right = Key.Right;
            public const uint A = Key.A;
            public const uint B = Key.B;
            public const uint X = Key.X;
            public const uint Y = Key.Y;
        }

        public static class Button
        {
            public const uint Up = Key.Up;
            public const uint Down = Key.Down;
            public const uint A = Key.A;
            public const uint B = Key.B;
            public const uint X = Key.X;
            public const uint Y = Key.Y;
            public const uint Start = Key.Start;
            public const uint Select = Key.Select;
            public const uint CStickLeft = Key.RStickLeft;
            public const uint CStickRight = Key.RStickRight;
        }

        // Frames before auto-repeat starts, and frames between repeats.
        internal const int RepeatDelay = 24;
        internal const int RepeatInterval = 6;

        const float StickThreshold = 0.5f;
        const float TriggerThreshold = 0.5f;

        public PlayerIndex index;

        public uint press;
        public uint trig;
        public uint repeat;

        public float lsx;
        public float lsy;
        public float lt;
        public float rt;

        /// <summary>
        /// Left stick directions set the LStick* bits.
        /// </summary>
        public bool LStick2TrigButton = true;
        /// <summary>
        /// Analog LT/RT set the L2/R2 bits.
        /// </summary>
        public bool Trigger2TrigButton = true;

        bool wasConnected;
        bool isConnected;
        int repeatCount;

        bool vibrating;
        float vibrationLeft;
        float vibrationLeftAdd;
        float vibrationRight;
        float vibrationRightAdd;

        public AsPad(PlayerIndex index)
        {
            this.index = index;
        }

        /// <summary>
        /// True while a pad that was connected is no longer connected.
        /// </summary>
        public bool IsDisconnected
        {
            get { return wasConnected && !isConnected; }
        }

        /// <summary>
        /// Reads the controller once a frame.
        /// </summary>
        public void Update()
        {
            if ((int)index < 0)
                return;

            GamePadState state = GamePad.GetState(index);
            isConnected = state.IsConnected;
            if (isConnected)
                wasConnected = true;

            lsx = state.ThumbSticks.Left.X;
            lsy = state.ThumbSticks.Left.Y;
            lt = state.Triggers.Left;
            rt = state.Triggers.Right;

            uint bits = 0;
            if (state.DPad.Up == ButtonState.Pressed) bits |= Key.Up;
            if (state.DPad.Down == ButtonState.Pressed) bits |= Key.Down;
            if (state.DPad.Left == ButtonState.Pressed) bits |= Key.Left;
            if (state.DPad.Right == ButtonState.Pressed) bits |= Key.Right;
            if (state.Buttons.Y == ButtonState.Pressed) bits |= Key.Y;
            if (state.Buttons.A == ButtonState.Pressed) bits |= Key.A;
            if (state.Buttons.X == ButtonState.Pressed) bits |= Key.X;
            if (state.Buttons.B == ButtonState.Pressed) bits |= Key.B;
            if (state.Buttons.LeftShoulder == ButtonState.Pressed) bits |= Key.L1;
            if (state.Buttons.RightShoulder == ButtonState.Pressed) bits |= Key.R1;
            if (state.Buttons.Start == ButtonState.Pressed) bits |= Key.Start;
            if (state.Buttons.Back == ButtonState.Pressed) bits |= Key.Select;
            if (state.ThumbSticks.Right.X <= -StickThreshold) bits |= Key.RStickLeft;
            if (state.ThumbSticks.Right.X >= StickThreshold) bits |= Key.RStickRight;

            if (LStick2TrigButton)
            {
                if (lsy >= StickThreshold) bits |= Key.LStickUp;
                if (lsy <= -StickThreshold) bits |= Key.LStickDown;
                if (lsx <= -StickThreshold) bits |= Key.LStickLeft;
                if (lsx >= StickThreshold) bits |= Key.LStickRight;
            }
            if (Trigger2TrigButton)
            {
                if (lt >= TriggerThreshold) bits |= Key.L2;
                if (rt >= TriggerThreshold) bits |= Key.R2;
            }

            SetBits(bits);

            if (vibrating)
            {
                GamePad.SetVibration(index, vibrationLeft, vibrationRight);
                vibrationLeft = MathHelper.Clamp(vibrationLeft + vibrationLeftAdd, 0, 1);
                vibrationRight = MathHelper.Clamp(vibrationRight + vibrationRightAdd, 0, 1);
                vibrating = vibrationLeft > 0 || vibrationRight > 0;
                if (!vibrating)
                    GamePad.SetVibration(index, 0, 0);
            }
        }

        /// <summary>
        /// Takes this frame's held bits and works out trig and repeat from the previous frame.
        /// </summary>
        internal void SetBits(uint bits)
        {
            trig = bits & ~press;
            if (bits == 0 || trig != 0)
                repeatCount = 0;
            else
                repeatCount++;

            repeat = trig;
            if (repeatCount >= RepeatDelay && (repeatCount - RepeatDelay) % RepeatInterval == 0)
                repeat |= bits;

            press = bits;
        }

        /// <summary>
        /// Clears the bits and the sticks.
        /// </summary>
        public void Clear()
        {
            press = 0;
            trig = 0;
            repeat = 0;
            lsx = 0;
            lsy = 0;
        }

        /// <summary>
        /// Starts the motors at left/right; each frame leftAdd/rightAdd is added until they stop.
        /// </summary>
        public void SetVibration(float left, float leftAdd, float right, float rightAdd)
        {
            vibrationLeft = MathHelper.Clamp(left, 0, 1);
            vibrationLeftAdd = leftAdd;
            vibrationRight = MathHelper.Clamp(right, 0, 1);
            vibrationRightAdd = rightAdd;
            vibrating = true;
        }

        /// <summary>
        /// Left stick as a numpad direction: 8 up, 2 down, 4 left, 6 right, 5 neutral.
        /// </summary>
        public int GetLStick2LPad4()
        {
            if (lsx * lsx + lsy * lsy < StickThreshold * StickThreshold)
                return 5;
            if (Math.Abs(lsx) > Math.Abs(lsy))
                return lsx > 0 ? 6 : 4;
            return lsy > 0 ? 8 : 2;
        }
    }
}
