/*
 * Saves the system settings to a storage container and provides a base screen for that kind of
 * storage work. The base class holds the current step, the pending open result, the open container
 * and an exit callback; its HandleInput raises ExitEvent and exits, so the screen ends on its
 * first input update. It also parses the number out of course save file names, both to sort them
 * and to pick the next free index. SystemDataAutoSaveScreen does all its work inside LoadContent,
 * stepping a small state machine every 100 ms until the settings are written as XML or a failure
 * ends the loop.
 */
using System;
using System.IO;
using System.Collections;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Media;
using Microsoft.Xna.Framework.Storage;
using System.Xml.Serialization;

namespace Main.Game01
{
    /// <summary>
    /// システムデータ自動保存画面の基底クラス。
    /// </summary>
    internal abstract class SystemDataAutoSaveBaseScreen : AsLib.GameScreen
    {
        /// <summary>
        /// ストレージの挙動説明
        /// </summary>
        protected enum Event
        {
            /// <summary>動作待ち</summary>
            None,
            /// <summary>ファイルを開く</summary>
            BeginOpenContainer,
            /// <summary>ファイルを開く</summary>
            EndOpenContainer,
            /// <summary>セーブ・ロードを行う</summary>
            SaveLoadFile,
            /// <summary>終了</summary>
            Done,
        }

        /// <summary>ストレージの挙動</summary>
        protected Event strageRun;
        /// <summary>ファイルにアクセスする非同期結果情報を格納するオブエジェクトへの参照</summary>
        protected IAsyncResult strageResult;
        /// <summary>コンテナ</summary>
        protected StorageContainer storageSaveLoadContainer;
        /// <summary>コントローラのプレイヤー番号格納</summary>
        protected PlayerIndex playerIndex;
        /// <summary>ExitEventデリゲート</summary>
        public event System.EventHandler<PlayerIndexEventArgs> ExitEvent;
        /// <summary>終了してよいか</summary>
        public bool Exit { get; set; }

        #region Initialization

        /// <summary>
        /// Stores the controller index passed with the exit event and the handler to call on exit;
        /// a null handler means no call is made.
        /// </summary>
        public SystemDataAutoSaveBaseScreen(PlayerIndex playerIndex, System.EventHandler<PlayerIndexEventArgs> ExitEvent)
        {
            this.playerIndex = playerIndex;
            this.ExitEvent = ExitEvent;
        }

        /// <summary>
        /// Responds to user input, accepting or cancelling the message box.
        /// </summary>
        public override void HandleInput(AsLib.AsPad[] input)
        {
            // The callback runs with the stored playerIndex on the first HandleInput call, before
            // ExitScreen.
            if (ExitEvent != null)
            {
                ExitEvent(this, new PlayerIndexEventArgs(playerIndex));
            }
            ExitScreen();
        }
        #endregion

        #region セーブファイル名をソートする為のクラス

        /// <summary>
        /// 文字列比較クラスを実装するクラス
        /// </summary>
        protected class NumComparer : IComparer
        {
            /// <summary>
            /// Compares two course file names by the number that sits between FILE_NAME_L and the
            /// last FILE_NAME_R, so a file numbered 10 sorts after one numbered 9 and not before it
            /// as plain text would.
            /// </summary>
            int IComparer.Compare(Object x, Object y)
            {
                string str1 = (string)x;
                string str2 = (string)y;
                int comp1 = 0;
                int comp2 = 0;
                // Drops the prefix, then everything from the last FILE_NAME_R on, leaving only the
                // number text.
                string comptemp1 = str1.Remove(0, EditCourseData.FILE_NAME_L.Length);
                int comptempi1 = comptemp1.LastIndexOf(EditCourseData.FILE_NAME_R);
                comptemp1 = comptemp1.Remove(comptempi1);
                // Text that does not parse as a whole number counts as 0.
                try
                {
                    comp1 = Convert.ToInt32(comptemp1);
                }
                catch
                { }

                string comptemp2 = str2.Remove(0, EditCourseData.FILE_NAME_L.Length);
                int comptempi2 = comptemp2.LastIndexOf(EditCourseData.FILE_NAME_R);
                comptemp2 = comptemp2.Remove(comptempi2);
                try
                {
                    comp2 = Convert.ToInt32(comptemp2);
                }
                catch
                { }

                // Returns -1, 1 or 0 for a smaller, larger or equal number.
                if (comp1 < comp2) { return -1; }
                if (comp1 > comp2) { return 1; }
                return 0;
            }
        }

        /// <summary>
        /// 編集データ(User)の新規インデックスを取得する
        /// </summary>
        protected void GetNewIndex(ref EditCourseData editCourseData)
        {
            // A new index is picked only for data with a negative dataIndex; data that already has
            // an index keeps it.
            if (editCourseData.dataIndex < 0)
            {
                editCourseData.dataIndex = -1;

                // Lists the container's course files by filling the file name pattern with a
                // wildcard.
                string[] searchEditCourseFileArray = storageSaveLoadContainer.GetFileNames(String.Format(
                    EditCourseData.FILE_NAME,
                    "*"));

                foreach (string searchEditCourseFile in searchEditCourseFileArray)
                {
                    string indexString = searchEditCourseFile;
                    indexString = indexString.Remove(0, EditCourseData.FILE_NAME_L.Length);
                    int indexStringLastIndex = indexString.LastIndexOf(EditCourseData.FILE_NAME_R);
                    indexString = indexString.Remove(indexStringLastIndex);
                    try
                    {
                        // Each file's number is parsed the same way as in NumComparer, and names
                        // that do not parse are skipped.
                        int indexStringInt = Convert.ToInt32(indexString);
                        if (indexStringInt > editCourseData.dataIndex)
                        {
                            editCourseData.dataIndex = indexStringInt; //最大値より大きなものがあれば更新
                        }
                    }
                    catch { }
                }

                // The result is one past the largest number found: with files 0, 3 and 7 the new
                // index is 8, and with no files -1 + 1 gives 0. Gaps are not reused.
                editCourseData.dataIndex += 1;
            }
        }
        #endregion
    }

    /// <summary>
    /// システムデータ自動保存画面
    /// </summary>
    internal class SystemDataAutoSaveScreen : SystemDataAutoSaveBaseScreen
    {
        public SystemDataAutoSaveScreen(PlayerIndex index, System.EventHandler<PlayerIndexEventArgs> eEvent) : base(index, eEvent) { }

        /// <summary>
        /// Loads graphics content for this screen. 
        /// </summary>
        public override void LoadContent()
        {
            // The whole save runs inside LoadContent and blocks until strageRun reaches Done. Each
            // pass moves at most one step, with a 100 ms sleep between passes. Afterwards the
            // game's elapsed time is reset so the blocked time is not counted as one long frame.
            while (this.strageRun != Event.Done)
            {
                // A missing or disconnected device ends the loop, and with Done the switch matches
                // no case and does nothing.
                if (Program.game.storageDevice == null || !Program.game.storageDevice.IsConnected)
                {
                    this.strageRun = Event.Done;
                }
                // A disposed container also ends the loop, so it is never used again.
                if (storageSaveLoadContainer != null && storageSaveLoadContainer.IsDisposed)
                {
                    this.strageRun = Event.Done;
                }
                try
                {
                    switch (this.strageRun)
                    {
                        case Event.None:
                            // Starts opening the container named by SystemData.DISPLAY_NAME with
                            // no callback; completion is polled on later passes.
                            this.strageResult = Program.game.storageDevice.BeginOpenContainer(SystemData.DISPLAY_NAME, null, null);
                            this.strageRun = Event.BeginOpenContainer;
                            break;
                        //コンテナを開けたか確認
                        case Event.BeginOpenContainer:
                            // This step repeats every 100 ms until the open has completed.
                            if (this.strageResult.IsCompleted)
                            {
                                this.storageSaveLoadContainer = Program.game.storageDevice.EndOpenContainer(this.strageResult);
                                this.strageRun = Event.EndOpenContainer;
                            }
                            break;
                        //ファイル存在確認
                        case Event.EndOpenContainer:
                            if (this.strageResult.IsCompleted)
                            {
                                //ファイルが存在していたら、ファイルを削除
                                if (this.storageSaveLoadContainer.FileExists(SystemData.FILE_NAME))
                                {
                                    // An existing settings file is deleted so the save always
                                    // writes a new file; both branches go on to SaveLoadFile.
                                    this.storageSaveLoadContainer.DeleteFile(SystemData.FILE_NAME);
                                    //次に進む
                                    this.strageRun = Event.SaveLoadFile;
                                }
                                else
                                {
                                    //ファイルがない場合でも新規でセーブするので、保存に進む
                                    this.strageRun = Event.SaveLoadFile;
                                }
                            }
                            break;
                        //ファイルの保存
                        case Event.SaveLoadFile:
                            //データファイルを新規作成
                            Stream stream = storageSaveLoadContainer.CreateFile(SystemData.FILE_NAME);
                            //ファイルに保存する
                            XmlSerializer serializer = new XmlSerializer(typeof(SystemData));
                            // The stream is closed in finally even if serialization fails; the
                            // exception then reaches the outer catch.
                            try
                            {
                                serializer.Serialize(stream, Program.game.systemData);
                            }
                            finally
                            {
                                stream.Close();
                            }

                            // The container is disposed only after the stream has been closed.
                            storageSaveLoadContainer.Dispose(); //コンテナを閉じる

                            this.strageRun = Event.Done;
                            break;
                    }
                }
                catch
                {
                    // Any failure closes the container if one was opened and ends the loop, so the
                    // settings are simply left unsaved.
                    if (storageSaveLoadContainer != null) storageSaveLoadContainer.Dispose();
                    this.strageRun = Event.Done;
                }
                //待機時間は100ms
                System.Threading.Thread.Sleep(100);
            }
            //経過時間を0にリセットすることで経過時間が０に戻る。
            ScreenManager.Game.ResetElapsedTime();
        }
    }
}
