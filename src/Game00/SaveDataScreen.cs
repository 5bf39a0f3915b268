/*
 * Runs storage jobs for system data, ghost data and course edit data, each as a screen whose
 * LoadContent blocks in a loop until the job is done. Each pass first ends the job if the storage
 * device is missing or disconnected, or if the container was disposed. It then runs one step of
 * the shared Event sequence: begin opening the container, wait for the open, prepare (delete old
 * files, pick an index, or just move on), then read or write files and dispose the container. Any
 * exception disposes the container and ends the job without rethrowing. Results go to storage or
 * to Program.game fields, and the inherited HandleInput then closes the screen.
 */
using System;
using AsLib;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Storage;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using System.IO;

namespace Main.Game00
{
    /// <summary>
    /// 本体の自動保存
    /// </summary>
    class SystemDataAutoSaveScreen : SaveDataBaseScreen
    {
        /// <summary>
        /// コンストラクタ
        /// </summary>
        public SystemDataAutoSaveScreen(PlayerIndex index, EventHandler<PlayerIndexEventArgs> eEvent)
            : base(index, eEvent)
        {
        }

        /// <summary>
        /// ストレージを開く処理
        /// </summary>
        public override void LoadContent()
        {
            // The loop runs on the calling thread until Done. Each pass runs one step and sleeps
            // 100 ms, so a full save takes at least four passes and about 400 ms of sleep.
            while (strageRun != Event.Done)
            {
                // Setting Done here still lets the switch run once. No case matches Done, so the
                // pass only sleeps and the loop then ends.
                if (Program.game.storageDevice == null || !Program.game.storageDevice.IsConnected)
                {
                    // 切断されていたら終了
                    strageRun = Event.Done;
                }
                // Catches a container that was disposed outside this loop, since any further call
                // on it would fail.
                if (storageSaveLoadContainer != null && storageSaveLoadContainer.IsDisposed)
                {
                    // 切断された時点で閉じられていたら終了
                    strageRun = Event.Done;
                }

                try
                {
                    switch (strageRun)
                    {
                        // OpenContainerを起動
                        case Event.None:
                            // No callback is given; the returned IAsyncResult is polled in the
                            // next step.
                            strageResult = Program.game.storageDevice.BeginOpenContainer(SystemData.DISPLAY_NAME, null, null);
                            strageRun = Event.BeginOpenContainer;
                            break;
                        // 完了を確認
                        case Event.BeginOpenContainer:
                            // Until the open completes, the step stays the same and each pass
                            // polls again after its sleep.
                            if (strageResult.IsCompleted)
                            {
                                storageSaveLoadContainer = Program.game.storageDevice.EndOpenContainer(strageResult);
                                strageRun = Event.EndOpenContainer;
                            }
                            break;
                        // 履歴データを作成
                        case Event.EndOpenContainer:
                            // strageResult is already complete when this step is reached, so this
                            // test always passes.
                            if (strageResult.IsCompleted)
                            {
                                // The existing system data file is removed first. Either branch
                                // then moves on to the write step.
                                if (storageSaveLoadContainer.FileExists(SystemData.FILE_NAME))
                                {
                                    // 既にあるので消去
                                    storageSaveLoadContainer.DeleteFile(SystemData.FILE_NAME);
                                    strageRun = Event.SaveLoadFile;
                                }
                                else
                                {
                                    strageRun = Event.SaveLoadFile;
                                }
                            }
                            break;
                        // ファイルを作成
                        case Event.SaveLoadFile:
                            string fileName = SystemData.FILE_NAME;
                            // The stream has no using block. bw.Close closes it, both on success
                            // and in the catch, because closing a BinaryWriter closes its stream.
                            Stream fileStream = storageSaveLoadContainer.CreateFile(fileName);
                            BinaryWriter bw = new BinaryWriter(fileStream);
                            try
                            {
                                bw.Write(Program.game.systemData.GetBuffer());
                            }
                            catch
                            {
                                // If the write fails, the half-written file is deleted and the
                                // exception is rethrown. The outer catch then disposes the
                                // container and ends the loop.
                                bw.Close();
                                storageSaveLoadContainer.DeleteFile(fileName);
                                throw;
                            }
                            bw.Flush();
                            bw.Close();

                            // ファイルシステムを開放する
                            storageSaveLoadContainer.Dispose();
                            // Done is set in the same pass that released the container, so the
                            // IsDisposed check at the top never runs on it.
                            strageRun = Event.Done;
                            break;
                    }
                }
                catch
                {
                    // エラーが発生したら終了
                    if (storageSaveLoadContainer != null)
                    {
                        // Every step's exception lands here. The container is disposed only if it
                        // was opened, and Done ends the loop, so the caller is not told that the
                        // job failed.
                        storageSaveLoadContainer.Dispose();
                    }
                    strageRun = Event.Done;
                }

                // 100ms待つ
                System.Threading.Thread.Sleep(100);
            }
            // Resets the game's elapsed time, so the time spent blocked in this loop is not
            // counted into the next update.
            ScreenManager.Game.ResetElapsedTime();
        }
    }


    /// <summary>
    /// ゴーストデータの自動保存
    /// </summary>
    class GhostDataAutoSaveScreen : SaveDataBaseScreen
    {
        /// <summary>
        /// Either ghost may be null, which skips it in both the delete step and the write step. If
        /// both are null, the container is opened and closed without touching any file.
        /// </summary>
        private GhostData? ghostLocalData;
        private GhostData? ghostOnlineData;

        /// <summary>
        /// コンストラクタ
        /// </summary>
        public GhostDataAutoSaveScreen(PlayerIndex index, GhostData? ghostLocalData, GhostData? ghostOnlineData, EventHandler<PlayerIndexEventArgs> eEvent)
            : base(index, eEvent)
        {
            this.ghostLocalData = ghostLocalData;
            this.ghostOnlineData = ghostOnlineData;
        }

        /// <summary>
        /// ストレージを開く処理
        /// </summary>
        public override void LoadContent()
        {
            while(strageRun != Event.Done)
            {
                if (Program.game.storageDevice == null || !Program.game.storageDevice.IsConnected)
                {
                    // 切断されていたら終了
                    strageRun = Event.Done;
                }
                if (storageSaveLoadContainer != null && storageSaveLoadContainer.IsDisposed)
                {
                    // 切断された時点で閉じられていたら終了
                    strageRun = Event.Done;
                }

                try
                {
                    switch (strageRun)
                    {
                    // OpenContainerを起動
                    case Event.None:
                        strageResult = Program.game.storageDevice.BeginOpenContainer(GhostData.DISPLAY_NAME, null, null);
                        strageRun = Event.BeginOpenContainer;
                        break;
                    // 完了を確認
                    case Event.BeginOpenContainer:
                        if (strageResult.IsCompleted)
                        {
                            storageSaveLoadContainer = Program.game.storageDevice.EndOpenContainer(strageResult);
                            strageRun = Event.EndOpenContainer;
                        }
                        break;
                    // 履歴データを作成
                    case Event.EndOpenContainer:
                        if (strageResult.IsCompleted)
                        {
                            // ゴーストデータ
                            if (ghostLocalData != null)
                            {
                                // Each file name comes from GhostData.GetFileName. Both old files
                                // are deleted here, before either one is written in the next step.
                                string gFileName = GhostData.GetFileName(ghostLocalData.Value);
                                if (storageSaveLoadContainer.FileExists(gFileName))
                                {
                                    // 既にあるので消去
                                    storageSaveLoadContainer.DeleteFile(gFileName);
                                }
                            }
                            if (ghostOnlineData != null)
                            {
                                string gFileName = GhostData.GetFileName(ghostOnlineData.Value);
                                if (storageSaveLoadContainer.FileExists(gFileName))
                                {
                                    // 既にあるので消去
                                    storageSaveLoadContainer.DeleteFile(gFileName);
                                }
                            }

                            strageRun = Event.SaveLoadFile;
                        }
                        break;
                    // ファイルを作成
                    case Event.SaveLoadFile:
                        // The local ghost is written before the online one. If the local write
                        // fails, that file is deleted and the exception rethrown, so the online
                        // write below is skipped.
                        if (ghostLocalData != null)
                        {
                            string gFileName = GhostData.GetFileName(ghostLocalData.Value);
                            Stream gFileStream = storageSaveLoadContainer.CreateFile(gFileName);
                            BinaryWriter gbw = new BinaryWriter(gFileStream);
                            try
                            {
                                gbw.Write(ghostLocalData.Value.GetBuffer());
                            }
                            catch
                            {
                                gbw.Close();
                                storageSaveLoadContainer.DeleteFile(gFileName);
                                throw;
                            }
                            gbw.Flush();
                            gbw.Close();
                        }

                        // The online ghost is written with the same write-then-close steps. If it
                        // fails, only the online file is deleted.
                        if (ghostOnlineData != null)
                        {
                            string gFileName = GhostData.GetFileName(ghostOnlineData.Value);
                            Stream gFileStream = storageSaveLoadContainer.CreateFile(gFileName);
                            BinaryWriter gbw = new BinaryWriter(gFileStream);
                            try
                            {
                                gbw.Write(ghostOnlineData.Value.GetBuffer());
                            }
                            catch
                            {
                                gbw.Close();
                                storageSaveLoadContainer.DeleteFile(gFileName);
                                throw;
                            }
                            gbw.Flush();
                            gbw.Close();
                        }

                        // ファイルシステムを開放する
                        storageSaveLoadContainer.Dispose();
                        strageRun = Event.Done;
                        break;
                    }
                }
                catch
                {
                    // エラーが発生したら終了
                    if (storageSaveLoadContainer != null)
                    {
                        // As in the other jobs, the container is disposed and the loop ends.
                        storageSaveLoadContainer.Dispose();
                    }
                    strageRun = Event.Done;
                }

                // 100ms待つ
                System.Threading.Thread.Sleep(100);
            }
            ScreenManager.Game.ResetElapsedTime();
        }
    }


    /// <summary>
    /// ゴーストデータの自動読込
    /// </summary>
    class GhostDataAutoLoadScreen : SaveDataBaseScreen
    {
        private GhostData.Mode mode;
        private string courseName;

        /// <summary>
        /// コンストラクタ
        /// </summary>
        public GhostDataAutoLoadScreen(PlayerIndex index, GhostData.Mode mode, string courseName, EventHandler<PlayerIndexEventArgs> eEvent)
            : base(index, eEvent)
        {
            // mode and courseName are kept to build both file names in the read step.
            this.mode = mode;
            this.courseName = courseName;

            // ゴーストデータクリア
            Program.game.ghostLocalData = null;
            // Both shared ghost fields are cleared here, before loading. A ghost whose file is
            // missing, or whose read fails, therefore stays null.
            Program.game.ghostOnlineData = null;
        }

        /// <summary>
        /// ストレージを開く処理
        /// </summary>
        public override void LoadContent()
        {
            while (strageRun != Event.Done)
            {
                if (Program.game.storageDevice == null || !Program.game.storageDevice.IsConnected)
                {
                    // 切断されていたら終了
                    strageRun = Event.Done;
                }
                if (storageSaveLoadContainer != null && storageSaveLoadContainer.IsDisposed)
                {
                    // 切断された時点で閉じられていたら終了
                    strageRun = Event.Done;
                }

                try
                {
                    switch (strageRun)
                    {
                        // OpenContainerを起動
                        case Event.None:
                            strageResult = Program.game.storageDevice.BeginOpenContainer(GhostData.DISPLAY_NAME, null, null);
                            strageRun = Event.BeginOpenContainer;
                            break;
                        // 完了を確認
                        case Event.BeginOpenContainer:
                            if (strageResult.IsCompleted)
                            {
                                storageSaveLoadContainer = Program.game.storageDevice.EndOpenContainer(strageResult);
                                strageRun = Event.EndOpenContainer;
                            }
                            break;
                        // A read has nothing to prepare, so once the open is complete the next
                        // pass reads.
                        case Event.EndOpenContainer:
                            if (strageResult.IsCompleted)
                            {
                                strageRun = Event.SaveLoadFile;
                            }
                            break;
                        // ファイルを読込
                        case Event.SaveLoadFile:
                            // ローカル
                            string gLocalFileName = string.Format(GhostData.FILE_NAME, mode, GhostData.Type.Local, courseName);
                            // The local name is FILE_NAME formatted with mode, Type.Local and
                            // courseName, the same pattern the delete job uses. If the file is
                            // missing it is skipped.
                            if (storageSaveLoadContainer.FileExists(gLocalFileName))
                            {
                                Stream fileStream = storageSaveLoadContainer.OpenFile(gLocalFileName, FileMode.Open, FileAccess.Read);
                                BinaryReader br = new BinaryReader(fileStream);
                                // The stream has just been opened at position 0, so Length minus
                                // Position is the whole file. The cast to int is needed for
                                // ReadBytes.
                                Program.game.ghostLocalData = new GhostData(br.ReadBytes((int)(br.BaseStream.Length - br.BaseStream.Position)));
                                br.Close();
                            }

                            // オンライン
                            string gOnlineFileName = string.Format(GhostData.FILE_NAME, mode, GhostData.Type.Online, courseName);
                            // The online ghost is read the same way. An exception in the local
                            // read skips this read.
                            if (storageSaveLoadContainer.FileExists(gOnlineFileName))
                            {
                                Stream fileStream = storageSaveLoadContainer.OpenFile(gOnlineFileName, FileMode.Open, FileAccess.Read);
                                BinaryReader br = new BinaryReader(fileStream);
                                Program.game.ghostOnlineData = new GhostData(br.ReadBytes((int)(br.BaseStream.Length - br.BaseStream.Position)));
                                br.Close();
                            }

                            // ファイルシステムを開放する
                            storageSaveLoadContainer.Dispose();
                            strageRun = Event.Done;
                            break;
                    }
                }
                catch
                {
                    // エラーが発生したら終了
                    if (storageSaveLoadContainer != null)
                    {
                        // After a read error, any ghost already read stays in Program.game and the
                        // other stays null.
                        storageSaveLoadContainer.Dispose();
                    }
                    strageRun = Event.Done;
                }

                // 100ms待つ
                System.Threading.Thread.Sleep(100);
            }
            ScreenManager.Game.ResetElapsedTime();
        }
    }


    /// <summary>
    /// ゴーストデータの削除
    /// </summary>
    class GhostDataDeleteScreen : SaveDataBaseScreen
    {
        private GhostData.Mode mode;
        private string courseName;

        /// <summary>
        /// コンストラクタ
        /// </summary>
        public GhostDataDeleteScreen(PlayerIndex playerIndex, GhostData.Mode mode, string courseName, EventHandler<PlayerIndexEventArgs> eEvent)
            : base(playerIndex, eEvent)
        {
            // mode and courseName select the local and online ghost files to delete.
            this.mode = mode;
            this.courseName = courseName;
        }

        /// <summary>
        /// ストレージを開く処理
        /// </summary>
        public override void LoadContent()
        {
            while(strageRun != Event.Done)
            {
                if (Program.game.storageDevice == null || !Program.game.storageDevice.IsConnected)
                {
                    // 切断されていたら終了
                    strageRun = Event.Done;
                }
                if (storageSaveLoadContainer != null && storageSaveLoadContainer.IsDisposed)
                {
                    // 切断された時点で閉じられていたら終了
                    strageRun = Event.Done;
                }

                try
                {
                    switch(strageRun)
                    {
                    // OpenContainerを起動
                    case Event.None:
                        strageResult = Program.game.storageDevice.BeginOpenContainer(GhostData.DISPLAY_NAME, null, null);
                        strageRun = Event.BeginOpenContainer;
                        break;
                    // 完了を確認
                    case Event.BeginOpenContainer:
                        if (strageResult.IsCompleted)
                        {
                            storageSaveLoadContainer = Program.game.storageDevice.EndOpenContainer(strageResult);
                            strageRun = Event.EndOpenContainer;
                        }
                        break;
                    // ファイル削除
                    case Event.EndOpenContainer:
                        // This job finishes inside the EndOpenContainer step and never uses the
                        // SaveLoadFile step.
                        if (strageResult.IsCompleted)
                        {
                            // The local and online files for this mode and course are each deleted
                            // only if present, so a delete with no files is not an error.
                            string fileName = string.Format(GhostData.FILE_NAME,  mode,  GhostData.Type.Local,  courseName);
                            if (storageSaveLoadContainer.FileExists(fileName))
                            {
                                // 既にあるので消去
                                storageSaveLoadContainer.DeleteFile(fileName);
                            }

                            fileName = string.Format(GhostData.FILE_NAME,  mode,  GhostData.Type.Online,  courseName);
                            if (storageSaveLoadContainer.FileExists(fileName))
                            {
                                // 既にあるので消去
                                storageSaveLoadContainer.DeleteFile(fileName);
                            }

                            // ファイルシステムを開放する
                            storageSaveLoadContainer.Dispose();
                            strageRun = Event.Done;
                        }
                        break;
                    }
                }
                catch
                {
                    // エラーが発生したら終了
                    if (storageSaveLoadContainer != null)
                    {
                        // The container is disposed and the loop ends, as in the other jobs.
                        storageSaveLoadContainer.Dispose();
                    }
                    strageRun = Event.Done;
                }

                // 100ms待つ
                System.Threading.Thread.Sleep(100);
            }
            ScreenManager.Game.ResetElapsedTime();
        }
    }


    /// <summary>
    /// コースデータ編集の自動保存
    /// </summary>
    class EditCourseDataAutoSaveScreen : SaveDataBaseScreen
    {
        /// <summary>
        /// コース編集データ
        /// </summary>
        private EditCourseData editCourseData;

        /// <summary>
        /// 上書き前のファイル
        /// </summary>
        private byte[] oldFile;

        /// <summary>
        /// コンストラクタ
        /// </summary>
        public EditCourseDataAutoSaveScreen(PlayerIndex playerIndex, EditCourseData editCourseData, EventHandler<PlayerIndexEventArgs> eEvent)
            : base(playerIndex, eEvent)
        {
            // editCourseData.dataIndex selects the slot. A negative value asks GetNewIndex for a
            // new number; zero or more overwrites that slot.
            this.editCourseData = editCourseData;
        }

        /// <summary>
        /// ストレージを開く処理
        /// </summary>
        public override void LoadContent()
        {
            while (strageRun != Event.Done)
            {
                if (Program.game.storageDevice == null || !Program.game.storageDevice.IsConnected)
                {
                    // 切断されていたら終了
                    strageRun = Event.Done;
                }
                if (storageSaveLoadContainer != null && storageSaveLoadContainer.IsDisposed)
                {
                    // 切断された時点で閉じられていたら終了
                    strageRun = Event.Done;
                }

                try
                {
                    switch (strageRun)
                    {
                        // OpenContainerを起動
                        case Event.None:
                            strageResult = Program.game.storageDevice.BeginOpenContainer(EditCourseData.DISPLAY_NAME, null, null);
                            strageRun = Event.BeginOpenContainer;
                            break;
                        // 完了を確認
                        case Event.BeginOpenContainer:
                            if (strageResult.IsCompleted)
                            {
                                storageSaveLoadContainer = Program.game.storageDevice.EndOpenContainer(strageResult);
                                strageRun = Event.EndOpenContainer;
                            }
                            break;
                        // 履歴データを作成
                        case Event.EndOpenContainer:
                            if (strageResult.IsCompleted)
                            {
                                // インデックスを取得
                                GetNewIndex(ref editCourseData);

                                // The target file's current bytes are saved before the file is
                                // deleted, so a failed write can put them back. For a new slot
                                // this is null.
                                oldFile = ReadOldFile(string.Format(EditCourseData.FILE_NAME, editCourseData.dataIndex));
                                // If the file exists, this is an overwrite and the matching entry
                                // in Program.game.editCourseDataAll is replaced; a new slot is
                                // appended instead. The list changes here, before the write step,
                                // and a failed write does not undo the change.
                                if (storageSaveLoadContainer.FileExists(string.Format(EditCourseData.FILE_NAME, editCourseData.dataIndex)))
                                {
                                    // 既にあるので消去
                                    storageSaveLoadContainer.DeleteFile(string.Format(EditCourseData.FILE_NAME, editCourseData.dataIndex));
                                    strageRun = Event.SaveLoadFile;

                                    // 配列を更新
                                    for (int i = 0; i < Program.game.editCourseDataAll.Count; i++)
                                    {
                                        if (Program.game.editCourseDataAll[i].dataIndex == editCourseData.dataIndex)
                                        {
                                            Program.game.editCourseDataAll[i] = editCourseData;
                                            break;
                                        }
                                    }
                                }
                                else
                                {
                                    strageRun = Event.SaveLoadFile;

                                    // 配列を更新
                                    Program.game.editCourseDataAll.Add(editCourseData);
                                }
                            }
                            break;
                        // 履歴ファイルを作成
                        case Event.SaveLoadFile:
                            string fileName = string.Format(EditCourseData.FILE_NAME, editCourseData.dataIndex);
                            Stream fileStream = storageSaveLoadContainer.CreateFile(fileName);
                            BinaryWriter bw = new BinaryWriter(fileStream);
                            try
                            {
                                // GetBuffer is called with true here, while the system and ghost
                                // jobs call GetBuffer with no argument.
                                bw.Write(editCourseData.GetBuffer(true));
                            }
                            catch
                            {
                                // On failure, the partial file is removed and the old bytes are
                                // written back before the rethrow. For a new slot oldFile is null,
                                // so nothing is restored. If the restore itself throws, that
                                // exception reaches the outer catch instead.
                                bw.Close();
                                storageSaveLoadContainer.DeleteFile(fileName);
                                RestoreOldFile(fileName, oldFile);
                                throw;
                            }
                            bw.Flush();
                            bw.Close();

                            // ファイルシステムを開放する
                            storageSaveLoadContainer.Dispose();
                            strageRun = Event.Done;
                            break;
                    }
                }
                catch
                {
                    // エラーが発生したら終了
                    if (storageSaveLoadContainer != null)
                    {
                        // The container is disposed and the loop ends.
                        storageSaveLoadContainer.Dispose();
                    }
                    strageRun = Event.Done;
                }

                // 100ms待つ
                System.Threading.Thread.Sleep(100);
            }
            // Keeps the time spent blocked in this loop out of the next update's elapsed time.
            ScreenManager.Game.ResetElapsedTime();
        }
    }
}
