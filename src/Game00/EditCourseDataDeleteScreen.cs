/*
 * Deletes one user course from the storage container, identified by its stored course number. It
 * then removes the course from the in-memory list and deletes its local and online ghost files.
 * LoadContent polls the container open like the other storage screens, does all the deleting in
 * the EndOpenContainer step and then disposes the container. If the course file is absent, nothing
 * is deleted and the in-memory list stays as it is.
 */
using System;
using System.Threading;

using Microsoft.Xna.Framework;
using DorvaBex.Main.Localization;


namespace Main.Game00
{
	internal class EditCourseDataDeleteScreen : SaveDataBaseScreen
	{
		/// <summary>
		/// A course number (dataIndex) used in file names, not a position in editCourseDataAll.
		/// </summary>
		private int savedataIndex;

		public EditCourseDataDeleteScreen(PlayerIndex playerIndex, int savedataIndex, EventHandler<PlayerIndexEventArgs> eEvent)
		 : base(playerIndex, eEvent)
		{
			this.savedataIndex = savedataIndex;
		}

		public override void LoadContent()
		{
			while (strageRun != Event.Done)
			{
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

						case Event.EndOpenContainer:
							if (strageResult.IsCompleted)
							{
								//ファイル削除
								if (storageSaveLoadContainer.FileExists(string.Format(EditCourseData.FILE_NAME, savedataIndex)))
								{
									storageSaveLoadContainer.DeleteFile(string.Format(EditCourseData.FILE_NAME, savedataIndex));

									//メモリ上のEditCourseDataのリストから削除
									if (Program.game.editCourseDataAll != null)
									{
										for (int i = 0; i < Program.game.editCourseDataAll.Count; ++i)
										{
											if (Program.game.editCourseDataAll[i].dataIndex == savedataIndex)
											{
												// Only the first entry with this number is removed.
												// The loop stops so it does not walk the indexes
												// that shifted after RemoveAt.
												Program.game.editCourseDataAll.RemoveAt(i);
												break;
											}
										}
									}


									//対応するゴーストデータも削除
									//ローカル
									string pathLocal = string.Format(GhostData.FILE_NAME, GhostData.Mode.Edit, GhostData.Type.Local, savedataIndex.ToString());
									// Ghost file names are built from FILE_NAME with the Edit
									// mode, the ghost type and the course number as text.
									if (storageSaveLoadContainer.FileExists(pathLocal))
									{
										storageSaveLoadContainer.DeleteFile(pathLocal);
									}

									//オンライン
									string pathOnline = string.Format(GhostData.FILE_NAME, GhostData.Mode.Edit, GhostData.Type.Online, savedataIndex.ToString());
									if (storageSaveLoadContainer.FileExists(pathOnline))
									{
										storageSaveLoadContainer.DeleteFile(pathOnline);
									}
								}

								storageSaveLoadContainer.Dispose();
								strageRun = Event.Done;
							}
							break;
					}
				}
				catch
				{
					// An exception partway through, such as while deleting a ghost file, ends the
					// loop with the remaining steps not done.
					if (storageSaveLoadContainer != null) storageSaveLoadContainer.Dispose();
					strageRun = Event.Done;
				}
				Thread.Sleep(100);
			}

			ScreenManager.Game.ResetElapsedTime();
		}
	}
}
