// Stand-in for XNA 4.0 avatars (Microsoft.Xna.Framework.GamerServices in
// Microsoft.Xna.Framework.Avatar.dll; the Xbox 360 draws avatars itself). The renderer draws
// nothing. Enum values are XNA's.
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;

namespace Microsoft.Xna.Framework.GamerServices
{
    public enum AvatarBone
    {
        Root = 0,
        BackLower = 1,
        HipLeft = 2,
        HipRight = 3,
        BackUpper = 5,
        KneeLeft = 6,
        KneeRight = 8,
        AnkleLeft = 11,
        CollarLeft = 12,
        Neck = 14,
        AnkleRight = 15,
        CollarRight = 16,
        Head = 19,
        ShoulderLeft = 20,
        ToeLeft = 21,
        ShoulderRight = 22,
        ToeRight = 23,
        ElbowLeft = 25,
        ElbowRight = 28,
        WristLeft = 33,
        WristRight = 36,
        FingerIndexLeft = 37,
        FingerMiddleLeft = 38,
        FingerRingLeft = 39,
        FingerSmallLeft = 40,
        PropLeft = 41,
        SpecialLeft = 42,
        FingerThumbLeft = 43,
        FingerIndexRight = 44,
        FingerMiddleRight = 45,
        FingerRingRight = 46,
        FingerSmallRight = 47,
        PropRight = 48,
        SpecialRight = 49,
        FingerThumbRight = 50,
        FingerIndex2Left = 51,
        FingerMiddle2Left = 52,
        FingerRing2Left = 53,
        FingerSmall2Left = 54,
        FingerThumb2Left = 55,
        FingerIndex2Right = 56,
        FingerMiddle2Right = 57,
        FingerRing2Right = 58,
        FingerSmall2Right = 59,
        FingerThumb2Right = 60,
        FingerIndex3Left = 61,
        FingerMiddle3Left = 62,
        FingerRing3Left = 63,
        FingerSmall3Left = 64,
        FingerThumb3Left = 65,
        FingerIndex3Right = 66,
        FingerMiddle3Right = 67,
        FingerRing3Right = 68,
        FingerSmall3Right = 69,
        FingerThumb3Right = 70,
    }

    public enum AvatarEye
    {
        Neutral,
        Sad,
        Angry,
        Confused,
        Laughing,
        Shocked,
        Happy,
        Yawning,
        Sleeping,
        LookUp,
        LookDown,
        LookLeft,
        LookRight,
        Blink,

        // A name the game uses that XNA's list does not have.
        Surprised,
    }

    public enum AvatarEyebrow
    {
        Neutral,
        Sad,
        Angry,
        Confused,
        Raised,
    }

    public enum AvatarMouth
    {
        Neutral,
        Sad,
        Angry,
        Confused,
        Laughing,
        Shocked,
        Happy,
        PhoneticO,
        PhoneticAi,
        PhoneticEe,
        PhoneticFv,
        PhoneticW,
        PhoneticL,
        PhoneticDth,

        // A name the game uses that XNA's list does not have.
        Surprised,
    }

    public struct AvatarExpression
    {
        public AvatarEye LeftEye { get; set; }
        public AvatarEye RightEye { get; set; }
        public AvatarEyebrow LeftEyebrow { get; set; }
        public AvatarEyebrow RightEyebrow { get; set; }
        public AvatarMouth Mouth { get; set; }
    }

    public class AvatarDescription
    {
        const int DescriptionSize = 1021;
        static readonly Random random = new Random();

        public AvatarDescription(byte[] data)
        {
            Description = data;
        }

        public byte[] Description { get; private set; }

        public static AvatarDescription CreateRandom()
        {
            // Fills every byte at random instead of building a valid avatar, as XNA's CreateRandom
            // does.
            byte[] data = new byte[DescriptionSize];
            lock (random)
            {
                random.NextBytes(data);
            }
            return new AvatarDescription(data);
        }

        /// <summary>
        /// A local profile has no avatar of its own, so it gets a fixed one made from its gamertag.
        /// </summary>
        public static IAsyncResult BeginGetFromGamer(Gamer gamer, AsyncCallback callback, object state)
        {
            int seed = 0;
            foreach (char c in gamer.Gamertag)
            {
                seed = seed * 31 + c;
            }
            byte[] data = new byte[DescriptionSize];
            new Random(seed).NextBytes(data);
            // The callback runs inside this call, before it returns, whereas XNA fetches the
            // gamer's avatar asynchronously.
            return new CompletedResult(new AvatarDescription(data), callback, state);
        }

        public static AvatarDescription EndGetFromGamer(IAsyncResult result)
        {
            return (AvatarDescription)((CompletedResult)result).Value;
        }
    }

    public class AvatarRenderer : IDisposable
    {
        public AvatarRenderer(AvatarDescription description)
            : this(description, true)
        {
        }

        /// <summary>
        /// Both arguments are ignored here, and only the lighting and matrices get defaults; XNA's
        /// renderer loads the avatar the description gives.
        /// </summary>
        public AvatarRenderer(AvatarDescription description, bool useLoadingEffect)
        {
            LightDirection = new Vector3(0f, -1f, 0f);
            LightColor = Vector3.One;
            AmbientLightColor = new Vector3(0.5f, 0.5f, 0.5f);
            World = Matrix.Identity;
            View = Matrix.Identity;
            Projection = Matrix.Identity;
        }

        public Vector3 LightDirection { get; set; }
        public Vector3 LightColor { get; set; }
        public Vector3 AmbientLightColor { get; set; }
        public Matrix World { get; set; }
        public Matrix View { get; set; }
        public Matrix Projection { get; set; }
        public bool IsDisposed { get; private set; }

        /// <summary>
        /// Empty in this stub, so nothing is drawn; XNA's renderer draws the avatar with the given
        /// bones and expression.
        /// </summary>
        public void Draw(IList<Matrix> bones, AvatarExpression expression)
        {
        }

        public void Dispose()
        {
            IsDisposed = true;
        }
    }
}
