/*
 * Worker loop on processor 5: each time collisionMapThreadStart5 is signalled, it updates every
 * character in threadCharacter5 with threadGameTime5, then sets collisionMapThreadEnd5 to report
 * that the batch is done.
 */
namespace Main.Game00
{
    using System.Threading;

    public class CharacterCollisionMapThread5
    {
        public static void Run()
        {
            Thread.CurrentThread.SetProcessorAffinity(new[] { 5 });

            while (true)
            {
                // 準備完了を待つ.
                GameMain.collisionMapThreadStart5.WaitOne();
                // Waking with a null list ends the thread; this is the loop's only return.
                if (GameMain.threadCharacter5 == null) return;

                // 全てのキャラクターチェック.
                foreach (var c in GameMain.threadCharacter5)
                {
                    c.CollisionCharEffect(GameMain.threadGameTime5);
                    c.CollisionMap();
                    c.ModelUpdate(GameMain.threadGameTime5);
                }

                // 処理終了.
                GameMain.collisionMapThreadEnd5.Set();
            }
        }
    }
}
