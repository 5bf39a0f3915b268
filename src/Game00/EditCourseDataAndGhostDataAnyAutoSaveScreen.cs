/*
 * Writes system data, a set of pending user courses and a set of ghost records to the storage
 * container in one blocking pass. LoadContent steps through the same polled open-container states
 * as the other storage screens. In SaveLoadFile it writes the system data first, then each course
 * whose list position is in savedataIndex, then each ghost, clearing both caller-owned lists once
 * written. Courses must be written before ghosts, because a numberless Edit-mode ghost takes its
 * number from the matching course, which the course step may just have numbered.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading;

using Microsoft.Xna.Framework;
using DorvaBex.Main.Localization;


namespace Main.Game00
{
	internal class EditCourseDataAndGhostDataAnyAutoSaveScreen : SaveDataBaseScreen
	{
		/// <summary>
		/// Positions in Program.game.editCourseDataAll, not course numbers; null means no courses
		/// are saved.
		/// </summary>
		private List<int> savedataIndex;
		private List<GhostData> ghostData;

		public EditCourseDataAndGhostDataAnyAutoSaveScreen(PlayerIndex playerIndex, List<int> savedataIndex, List<GhostData> ghostData, EventHandler<PlayerIndexEventArgs> eEvent)
		 : base(playerIndex, eEvent)
		{
			this.savedataIndex = savedataIndex;
			this.ghostData = ghostData;
		}

		public override void LoadContent()
		{
			while (strageRun != Event.Done)
			{
				// Setting Done makes the switch below match no case, so the loop ends after this
				// pass's 100 ms sleep.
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
							//SystemData保存
							string filenameSysData = SystemData.FILE_NAME;
							Stream streamSysData = storageSaveLoadContainer.CreateFile(filenameSysData);
							BinaryWriter writerSysData = new BinaryWriter(streamSysData);
							try
							{
								writerSysData.Write(Program.game.systemData.GetBuffer());
							}
							catch
							{
								// A failed write removes the partial file and rethrows, so the
								// outer catch disposes the container and the save stops; files
								// written before it stay.
								writerSysData.Close();
								storageSaveLoadContainer.DeleteFile(filenameSysData); //失敗したらファイルを削除
								throw;
							}
							writerSysData.Flush();
							writerSysData.Close();

							//EditCourse保存
							if (savedataIndex != null)
							{
								// When every listed course has been written, the caller's list is
								// cleared. An exception before that leaves it unchanged.
								for (int i = 0; i < savedataIndex.Count; ++i)
								{
									//新しいコースだったら番号を新規で取得
									if (Program.game.editCourseDataAll[savedataIndex[i]].dataIndex < 0)
									{
										// A list element cannot be passed by ref, so the course is
										// copied to a local, numbered by GetNewIndex and stored
										// back before its file name is built.
										var data = Program.game.editCourseDataAll[savedataIndex[i]];
										GetNewIndex(ref data);
										Program.game.editCourseDataAll[savedataIndex[i]] = data;
									}

									//すでにあったら削除
									byte[] oldFile = ReadOldFile(string.Format(EditCourseData.FILE_NAME, Program.game.editCourseDataAll[savedataIndex[i]].dataIndex));
									// The old bytes were read before any deletion so they can be
									// handed to RestoreOldFile if writing the new file fails.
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
							}


							//GhostData保存
							if (ghostData != null)
							{
								// Ghosts whose mode is neither System nor Edit, or whose course
								// still has no number, get no path and are skipped without being
								// saved.
								for (int i = 0; i < ghostData.Count; ++i)
								{
									//コースのpathにあるファイル名
									string path = null;

									//オフィシャルのゴーストデータはそのままファイル名を取得
									if (ghostData[i].mode == GhostData.Mode.System)
									{
										path = GhostData.GetFileName(ghostData[i]);
									}
									//ユーザーコースのゴーストデータ...
									else if (ghostData[i].mode == GhostData.Mode.Edit)
									{
										//新しいコースだったら番号を取得
										if (ghostData[i].dataIndex < 0)
										{
											for (int j = 0; j < Program.game.editCourseDataAll.Count; ++j)
											{
												// A match needs both the course name and uniqueKey,
												// and the first match supplies the number. With no
												// match the ghost keeps a negative number, gets no
												// path and is still removed when the list is
												// cleared.
												if (ghostData[i].courseName == Program.game.editCourseDataAll[j].name && ghostData[i].uniqueKey == Program.game.editCourseDataAll[j].uniqueKey)
												{
													var work = ghostData[i];
													work.dataIndex = Program.game.editCourseDataAll[j].dataIndex; //リストからとってくる
													ghostData[i] = work;
													break;
												}
											}
										}

										//番号が決まっていればファイル名を取得
										if (ghostData[i].dataIndex >= 0)
										{
											path = GhostData.GetFileName(ghostData[i]);
										}
									}

									//pathが決まったら、ストレージに保存
									if (path != null)
									{
										//すでにあったら削除
										if (storageSaveLoadContainer.FileExists(path))
										{
											storageSaveLoadContainer.DeleteFile(path);
										}

										//保存
										Stream streamGhostData = storageSaveLoadContainer.CreateFile(path);
										BinaryWriter writerGhostData = new BinaryWriter(streamGhostData);
										try
										{
											writerGhostData.Write(ghostData[i].GetBuffer());
										}
										catch
										{
											writerGhostData.Close();
											storageSaveLoadContainer.DeleteFile(path); //失敗したらファイルを削除
											throw;
										}
										writerGhostData.Flush();
										writerGhostData.Close();
									}
								}

								//リストをクリア
								ghostData.Clear();
							}



							// The container is disposed only after all three kinds of data have
							// been written.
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
