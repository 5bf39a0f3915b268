/*
 * Value type holding a game's scoring mode and whether it runs as a normal game, in Edit or in
 * HowToPlay.
 */
namespace Main
{
    public struct RunData
    {
        public enum GameMode
        {
            ScoreAttack,
            TimeAttack,
        }

        public enum RunMode
        {
            Game,
            Edit,
            HowToPlay,
        }

        public GameMode gameMode;
        public RunMode runMode;
    }
}
