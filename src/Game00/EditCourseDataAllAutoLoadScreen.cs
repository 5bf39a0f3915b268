/*
 * Loads every saved user course from the storage container into Program.game.editCourseDataAll
 * while the loading screen waits. LoadContent is a polled state machine: each pass checks the
 * device and container, runs one step, then sleeps 100 ms. The steps start opening the container,
 * finish opening it, list and sort the course files, and read them all. An exception, a lost
 * device or a disposed container ends the loop, keeping any courses already added.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading;

using Microsoft.Xna.Framework;
using DorvaBex.Main.Localization;


namespace Main.Game00
{
	internal class EditCourseDataAllAutoLoadScreen : SaveDataBaseScreen
	{
		private string[] names;

		public EditCourseDataAllAutoLoadScreen(PlayerIndex playerIndex, EventHandler<PlayerIndexEventArgs> eEvent)
		 : base(playerIndex, eEvent)
		{
			// Starts from an empty list, so a failed or empty load leaves no stale courses behind.
			Program.game.editCourseDataAll = new List<EditCourseData>();
			Program.game.editCourseDataAllUpdateIndex.Clear();
		}

		public override void LoadContent()
		{
			// The normal path takes at least four passes, so about 400 ms of sleep: None, then
			// BeginOpenContainer until the open completes, then EndOpenContainer, then
			// SaveLoadFile, which sets Done.
			while (strageRun != Event.Done)
			{
				// Setting Done here makes the switch below match no case, so the loop ends after
				// this pass's sleep.
				if (Program.game.storageDevice == null || !Program.game.storageDevice.IsConnected)
				{ //ストレージデバイス変更または接続切れ
					strageRun = Event.Done;
				}
				if (storageSaveLoadContainer != null && storageSaveLoadContainer.IsDisposed)
				{
					strageRun = Event.Done;
				}
				try
				{
					switch (strageRun)
					{
						//「コンテナを開く」 非同期開始
						case Event.None:
							strageResult = Program.game.storageDevice.BeginOpenContainer(EditCourseData.DISPLAY_NAME, null, null);
							strageRun = Event.BeginOpenContainer;
							break;
						//「コンテナを開く」 非同期待ち
						case Event.BeginOpenContainer:
							if (strageResult.IsCompleted)
							{
								storageSaveLoadContainer = Program.game.storageDevice.EndOpenContainer(strageResult);
								//保存/読込用ファイル操作へ
								strageRun = Event.EndOpenContainer;
							}
							break;
						//ファイル名の一覧を取得
						case Event.EndOpenContainer:
							if (strageResult.IsCompleted)
							{
								// FILE_NAME with its number slot filled by a wildcard matches
								// every course file, and the names are then ordered by
								// NumComparer.
								names = storageSaveLoadContainer.GetFileNames(string.Format(EditCourseData.FILE_NAME, "*"));

								//ファイル名を順番に並び替え
								System.Array.Sort(names, new NumComparer());

								//配列作成
								if (names.Length > 0)
								{
									Program.game.editCourseDataAll = new List<EditCourseData>(names.Length);
									Program.game.editCourseDataAllUpdateIndex = new List<int>(names.Length);
									strageRun = Event.SaveLoadFile;
								}
								else
								{
									storageSaveLoadContainer.Dispose();
									strageRun = Event.Done;
								}
							}
							break;
						//ファイルの読み書き
						case Event.SaveLoadFile:
							//ファイルを読み込んで配置
							for (int i = 0; i < names.Length; ++i)
							{
								string filename = names[i];

								if (storageSaveLoadContainer.FileExists(filename))
								{
									Stream stream = storageSaveLoadContainer.OpenFile(filename, FileMode.Open, FileAccess.Read);
									BinaryReader reader = new BinaryReader(stream);
									try
									{
										// Names that no longer exist are skipped, so the list can
										// end up shorter than names. Each course is built from all
										// bytes left in its file.
										Program.game.editCourseDataAll.Add(new EditCourseData(reader.ReadBytes((int)(reader.BaseStream.Length - reader.BaseStream.Position)), true));
									}
									finally
									{
										reader.Close();
									}
								}
							}

							storageSaveLoadContainer.Dispose();
							strageRun = Event.Done;
							break;
					}
				}
				catch
				{
					if (storageSaveLoadContainer != null) storageSaveLoadContainer.Dispose();
					strageRun = Event.Done;
				}
				Thread.Sleep(100);
			}

			ScreenManager.Game.ResetElapsedTime();
		}
	}
}
