/*
 * Holds the shared state and file helpers for screens that run a storage container through the
 * Event steps and then close. Subclasses keep their current step in strageRun, the pending open in
 * strageResult and the opened container in storageSaveLoadContainer. Every helper here works on
 * that container, so it must be open before GetNewIndex, ReadOldFile or RestoreOldFile is called.
 * HandleInput ignores its input: each call raises ExitEvent, if one is set, with the stored player
 * index and then exits the screen. NumComparer sorts numbered save file names by their number.
 */
using System;
using System.Collections.Generic;
using System.Collections;
using System.IO;
using AsLib;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Storage;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;

namespace Main.Game00
{
    abstract class SaveDataBaseScreen : GameScreen
    {
        /// <summary>
        /// ストレージ処理のイベント
        /// </summary>
        protected enum Event
        {
            /// <summary>
            /// The steps advance in declaration order, starting from None; subclass loops stop at
            /// Done.
            /// </summary>
            None,
            BeginOpenContainer,
            EndOpenContainer,
            SaveLoadFile,
            Done,
        }
        /// <summary>
        /// Subclasses advance this one step per loop pass. They set it to Done on success, on an
        /// error or on a disconnect.
        /// </summary>
        protected Event strageRun = Event.None;
        protected IAsyncResult strageResult = null;
        protected StorageContainer storageSaveLoadContainer = null;
        protected PlayerIndex playerIndex;

        /// <summary>
        /// ExitEvents.
        /// </summary>
        public event EventHandler<PlayerIndexEventArgs> ExitEvent;

        /// <summary>
        /// Returns true to exit the Screen.
        /// </summary>
        public bool Exit
        { get; set; }

        /// <summary>
        /// コンストラクタ
        /// </summary>
        public SaveDataBaseScreen(PlayerIndex playerIndex, EventHandler<PlayerIndexEventArgs> ExitEvent)
        {
            this.playerIndex = playerIndex;
            // ExitEvent may be null, because HandleInput checks it before raising it.
            this.ExitEvent = ExitEvent;
        }

        /// <summary>
        /// 入力を処理する。
        /// </summary>
        /// <param name="input">入力情報</param>
        public override void HandleInput(AsPad[] input)
        {
            // 呼び出し先に戻る
            if (ExitEvent != null)
            {
                ExitEvent(this, new PlayerIndexEventArgs(playerIndex));
            }
            ExitScreen();
        }

        /// <summary>
        /// 有効なインデックスを取得する。
        /// </summary>
        /// <param name="editCourseData"></param>
        protected void GetNewIndex(ref EditCourseData editCourseData)
        {
            // 保存データの連番を取得する
            if (editCourseData.dataIndex < 0)
            {
                // Starting at -1 means that when no file name parses, the increment below gives 0.
                editCourseData.dataIndex = -1;

                // Names are listed with "*" in place of the number. Each name is cut down to the
                // text between the FILE_NAME_L prefix and the last FILE_NAME_R, and that text is
                // parsed as the number.
                string[] maskfiles = storageSaveLoadContainer.GetFileNames(string.Format(EditCourseData.FILE_NAME, "*"));
                foreach (string f in maskfiles)
                {
                    string p = f;
                    p = p.Remove(0, EditCourseData.FILE_NAME_L.Length);
                    int s = p.LastIndexOf(EditCourseData.FILE_NAME_R);
                    p = p.Remove(s);
                    try
                    {
                        // A name whose middle is not a number is skipped by the empty catch.
                        int index = Convert.ToInt32(p);
                        if (index > editCourseData.dataIndex)
                        {
                            editCourseData.dataIndex = index;
                        }
                    }
                    catch { }
                }

                // The next number is one past the largest found, so files numbered 2 and 5 give 6.
                // A dataIndex that is already zero or more is left as it is, so that slot is
                // overwritten.
                editCourseData.dataIndex++;
            }
        }

        /// <summary>
        /// Reads a file that a save is about to delete and write again, so that a failed write can
        /// put it back. Returns null when there is no such file.
        /// </summary>
        protected byte[] ReadOldFile(string fileName)
        {
            if (!storageSaveLoadContainer.FileExists(fileName))
            {
                return null;
            }
            // The buffer size comes from stream.Length, and ReadExactly throws if fewer bytes
            // arrive. The call therefore returns the whole file or fails.
            using (Stream stream = storageSaveLoadContainer.OpenFile(fileName, FileMode.Open, FileAccess.Read))
            {
                byte[] buffer = new byte[stream.Length];
                stream.ReadExactly(buffer);
                return buffer;
            }
        }

        /// <summary>
        /// Writes back a file read by ReadOldFile, after the write that replaced it failed.
        /// </summary>
        protected void RestoreOldFile(string fileName, byte[] buffer)
        {
            // A null buffer means there was no old file, so nothing is written back.
            if (buffer != null)
            {
                using (Stream stream = storageSaveLoadContainer.CreateFile(fileName))
                {
                    stream.Write(buffer, 0, buffer.Length);
                }
            }
        }

        /// <summary>
        /// Compares two file names by the number they hold, found the same way GetNewIndex finds
        /// it. A name numbered 9 sorts before one numbered 10, although plain text order puts "10"
        /// first. A number that does not parse counts as 0.
        /// </summary>
        protected class NumComparer : IComparer
        {
            int IComparer.Compare(object x, object y)
            {
                string xName = (string)x;
                string yName = (string)y;

                int xNum = 0;
                int yNum = 0;

                string xp = xName;
                xp = xp.Remove(0, EditCourseData.FILE_NAME_L.Length);
                int xs = xp.LastIndexOf(EditCourseData.FILE_NAME_R);
                xp = xp.Remove(xs);
                try { xNum = Convert.ToInt32(xp); }
                catch { }

                string yp = yName;
                yp = yp.Remove(0, EditCourseData.FILE_NAME_L.Length);
                int ys = yp.LastIndexOf(EditCourseData.FILE_NAME_R);
                yp = yp.Remove(ys);
                try { yNum = Convert.ToInt32(yp); }
                catch { }

                if (xNum < yNum) return -1;
                else if (xNum > yNum) return 1;
                else return 0;
            }
        }
    }
}
