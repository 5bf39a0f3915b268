/*
 * Worker loop on processor 4: each time collisionMapThreadStart4 is signalled, it updates every
 * character in threadCharacter4 with threadGameTime4, then sets collisionMapThreadEnd4 to report
 * that the batch is done.
 */
namespace Main.Game00
{
    using System.Threading;

    public class CharacterCollisionMapThread4
    {
        public static void Run()
        {
            Thread.CurrentThread.SetProcessorAffinity(new[] { 4 });

            while (true)
            {
                // 準備完了を待つ.
                GameMain.collisionMapThreadStart4.WaitOne();
                // Waking with a null list ends the thread; this is the loop's only return.
                if (GameMain.threadCharacter4 == null) return;

                // 全てのキャラクターチェック.
                foreach (var c in GameMain.threadCharacter4)
                {
                    c.CollisionCharEffect(GameMain.threadGameTime4);
                    c.CollisionMap();
                    c.ModelUpdate(GameMain.threadGameTime4);
                }

                // 処理終了.
                GameMain.collisionMapThreadEnd4.Set();
            }
        }
    }
}
