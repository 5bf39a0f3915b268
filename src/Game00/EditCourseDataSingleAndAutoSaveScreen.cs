/*
 * Saves one edited course to the storage container after first writing any pending courses listed
 * by position in savedataIndex. LoadContent polls the container open like the other storage
 * screens. In SaveLoadFile it numbers and writes each pending course and clears that list. It then
 * numbers the given course, replaces or appends it in Program.game.editCourseDataAll and writes
 * its file. Each write reads the old file first so it can go to RestoreOldFile if the new write
 * fails; the exception then disposes the container and ends the loop.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading;

using Microsoft.Xna.Framework;
using DorvaBex.Main.Localization;


namespace Main.Game00
{
	internal class EditCourseDataSingleAndAutoSaveScreen : SaveDataBaseScreen
	{
		/// <summary>
		/// The course being saved. GetNewIndex may change its number, and this copy is what ends up
		/// in the in-memory list.
		/// </summary>
		private EditCourseData editCourseData;
		/// <summary>
		/// Positions in Program.game.editCourseDataAll of other courses waiting to be written;
		/// cleared once they are saved.
		/// </summary>
		private List<int> savedataIndex;

		public EditCourseDataSingleAndAutoSaveScreen(PlayerIndex playerIndex, EditCourseData editCourseData, List<int> savedataIndex, EventHandler<PlayerIndexEventArgs> eEvent)
		 : base(playerIndex, eEvent)
		{
			this.editCourseData = editCourseData;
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
								//ファイルを読み書きする際はイベントハンドラで行わなければならない
								strageRun = Event.SaveLoadFile;
							}
							break;

						//ファイルの読み書き
						case Event.SaveLoadFile:
							//EditCourse保存（移動前データ）
							for (int i = 0; i < savedataIndex.Count; ++i)
							{
								//新しいコースだったら番号を新規で取得
								if (Program.game.editCourseDataAll[savedataIndex[i]].dataIndex < 0)
								{
									// A list element cannot be passed by ref, so it is copied,
									// numbered and stored back before its file name is built.
									var data = Program.game.editCourseDataAll[savedataIndex[i]];
									GetNewIndex(ref data);
									Program.game.editCourseDataAll[savedataIndex[i]] = data;
								}

								//すでにあったら削除
								byte[] oldFile = ReadOldFile(string.Format(EditCourseData.FILE_NAME, Program.game.editCourseDataAll[savedataIndex[i]].dataIndex));
								if (storageSaveLoadContainer.FileExists(string.Format(EditCourseData.FILE_NAME, Program.game.editCourseDataAll[savedataIndex[i]].dataIndex)))
								{
									storageSaveLoadContainer.DeleteFile(string.Format(EditCourseData.FILE_NAME, Program.game.editCourseDataAll[savedataIndex[i]].dataIndex));
								}

								//EditCourseData保存
								string filenameEditCourseData = string.Format(EditCourseData.FILE_NAME, Program.game.editCourseDataAll[savedataIndex[i]].dataIndex);
								Stream streamEditCourseData = storageSaveLoadContainer.CreateFile(filenameEditCourseData);
								BinaryWriter writerEditCourseData = new BinaryWriter(streamEditCourseData);
								try
								{
									writerEditCourseData.Write(Program.game.editCourseDataAll[savedataIndex[i]].GetBuffer(true));
								}
								catch
								{
									writerEditCourseData.Close();
									storageSaveLoadContainer.DeleteFile(filenameEditCourseData); //失敗したらファイルを削除
									RestoreOldFile(filenameEditCourseData, oldFile);
									throw;
								}
								writerEditCourseData.Flush();
								writerEditCourseData.Close();
							}

							//リストをクリア
							savedataIndex.Clear();



							//EditCourseData... 保存（保存すべきデータ）

							//新しいコースだったら番号を新規で取得。またはItemListからIndexを取得
							GetNewIndex(ref editCourseData);

							//すでにあったら削除。メモリ上のデータと入れ替え
							byte[] oldFile2 = ReadOldFile(string.Format(EditCourseData.FILE_NAME, editCourseData.dataIndex));
							// GetNewIndex above runs on every save, not only for new courses, and
							// its number picks the file. An existing file is taken to mean the
							// course is already in memory under that number, so that entry is
							// replaced; otherwise the course is appended. Example: saving number 3
							// when course 3's file exists overwrites the list entry whose
							// dataIndex is 3.
							if (storageSaveLoadContainer.FileExists(string.Format(EditCourseData.FILE_NAME, editCourseData.dataIndex)))
							{
								storageSaveLoadContainer.DeleteFile(string.Format(EditCourseData.FILE_NAME, editCourseData.dataIndex));
								for (int i = 0; i < Program.game.editCourseDataAll.Count; ++i)
								{
									if (Program.game.editCourseDataAll[i].dataIndex == editCourseData.dataIndex)
									{
										Program.game.editCourseDataAll[i] = editCourseData;
										break;
									}
								}
							}
							//それまではメモリ上にないので追加
							else
							{
								Program.game.editCourseDataAll.Add(editCourseData);
							}

							//保存
							string filename = string.Format(EditCourseData.FILE_NAME, editCourseData.dataIndex);
							Stream stream2 = storageSaveLoadContainer.CreateFile(filename);
							BinaryWriter writer2 = new BinaryWriter(stream2);
							try
							{
								writer2.Write(editCourseData.GetBuffer(true));
							}
							catch
							{
								// Closing first releases the file so the partial copy can be
								// deleted before the old bytes are handed to RestoreOldFile.
								writer2.Close();
								storageSaveLoadContainer.DeleteFile(filename); //失敗したらファイルを削除
								RestoreOldFile(filename, oldFile2);
								throw;
							}
							writer2.Flush();
							writer2.Close();



							// Disposing here ends the save, and Done stops the loop after this
							// pass.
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
