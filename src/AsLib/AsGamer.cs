namespace AsLib
{
    /// <summary>
    /// Gamer button bits, in the same layout as AsPad.Key.
    /// </summary>
    public class AsGamer
    {
        public const uint BUTTON_A = AsPad.Key.A;
        public const uint BUTTON_B = AsPad.Key.B;
        public const uint BUTTON_X = AsPad.Key.X;
        public const uint BUTTON_Y = AsPad.Key.Y;
    }
}
