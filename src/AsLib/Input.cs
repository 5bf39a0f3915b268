/*
 * Gives button names whose values are the AsPad.Key bits themselves, so they can be ANDed directly
 * against a pad's trig or repeat masks.
 */
namespace AsLib
{
    /// <summary>
    /// Button bits, in the same layout as AsPad.Key.
    /// </summary>
    public static class Input
    {
        public static class Button
        {
            public const uint A = AsPad.Key.A;
            public const uint B = AsPad.Key.B;
            public const uint X = AsPad.Key.X;
            public const uint Y = AsPad.Key.Y;
            public const uint RT = AsPad.Key.R2;
            /// <summary>
            /// Left stick directions are tested as button bits, with the same masks as the face
            /// buttons.
            /// </summary>
            public const uint LS_UP = AsPad.Key.LStickUp;
            public const uint LS_DOWN = AsPad.Key.LStickDown;
            public const uint LS_LEFT = AsPad.Key.LStickLeft;
            public const uint LS_RIGHT = AsPad.Key.LStickRight;
        }
    }
}
