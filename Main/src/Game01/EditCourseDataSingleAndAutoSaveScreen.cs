/*
 * Writes course-edit data to the storage device: first every entry whose list position is queued
 * in savedataIndex, then the single editCourseData passed in. LoadContent blocks in a 100 ms
 * polling loop that opens the container asynchronously and does all writes in one SaveLoadFile
 * step. Each file is deleted if present and recreated with XmlSerializer. Queued entries with a
 * negative dataIndex get a number from GetNewIndex before their file name is built. The queued
 * list, shared with the caller, is cleared once its entries are written, and
 * Program.game.editCourseDataAll is updated to hold the saved entry.
 */
using System;
using System.IO;
using BraveFen;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Storage;
using System.Xml.Serialization;
using System.Threading;

namespace Main.Game01 {
	/// <summary>
	/// メモリへデータ保存を行うゲーム画面クラス
	/// </summary>
	class EditCourseDataSingleAndAutoSaveScreen : SystemDataAutoSaveBaseScreen {
		/// <summary>
		/// 保存するデータ
		/// </summary>
		EditCourseData editCourseData;
		/// <summary>
		/// AutoSave時、自動で番号が永続化しないWindowsではメモリに番号を保存する必要がある
		/// </summary>
		System.Collections.Generic.List<int> savedataIndex;

		/// <summary>
		/// 指定のプレイヤーに対してゲーム画面を作成する
		/// </summary>
		/// <param name="playerIndex">プレイヤーインデックス</param>
		public EditCourseDataSingleAndAutoSaveScreen(PlayerIndex playerIndex, EditCourseData editCourseData, System.Collections.Generic.List<int> savedataIndex, EventHandler<PlayerIndexEventArgs> eEvent) : base(playerIndex, eEvent) {
			this.editCourseData = editCourseData;
			// The list is kept by reference, so clearing it in the save step also empties the
			// caller's list.
			this.savedataIndex = savedataIndex;
		}

		public override void LoadContent() {
			while(strageRun != Event.Done) {
				if (Program.game.storageDevice == null || !Program.game.storageDevice.IsConnected) {
					strageRun = Event.Done;
				}
				if (storageSaveLoadContainer != null && storageSaveLoadContainer.IsDisposed) {
					strageRun = Event.Done;
				}
				try {
					switch (strageRun) {
						case Event.None:
							strageResult = Program.game.storageDevice.BeginOpenContainer(EditCourseData.DISPLAY_NAME, null, null);
							strageRun = Event.BeginOpenContainer;
							break;
						case Event.BeginOpenContainer:
							if (strageResult.IsCompleted) {
								storageSaveLoadContainer = Program.game.storageDevice.EndOpenContainer(strageResult);
								strageRun = Event.EndOpenContainer;
							}
							break;
						case Event.EndOpenContainer:
							if (strageResult.IsCompleted) {
								strageRun = Event.SaveLoadFile;
							}
							break;
						case Event.SaveLoadFile:
							//自動保存分
							for (int i = 0; i < savedataIndex.Count; i++) {
								// savedataIndex holds positions in editCourseDataAll, not file
								// numbers; a value of 2 saves editCourseDataAll[2] under that
								// entry's own dataIndex.
								if (Program.game.editCourseDataAll[savedataIndex[i]].dataIndex < 0) {
									//インデックスが-1のものは新規データのため、新たに登録
									EditCourseData work = Program.game.editCourseDataAll[savedataIndex[i]];
									GetNewIndex(ref work);
									// The entry passed through GetNewIndex is stored back into the
									// same list slot, so the file name below uses its new
									// dataIndex.
									Program.game.editCourseDataAll[savedataIndex[i]] = work;
								}
								// Any existing file with that number is removed before CreateFile
								// writes a new one.
								if (storageSaveLoadContainer.FileExists(string.Format(EditCourseData.FILE_NAME, Program.game.editCourseDataAll[savedataIndex[i]].dataIndex))) {
									storageSaveLoadContainer.DeleteFile(string.Format(EditCourseData.FILE_NAME, Program.game.editCourseDataAll[savedataIndex[i]].dataIndex));
								}
								Stream stream = storageSaveLoadContainer.CreateFile(string.Format(EditCourseData.FILE_NAME, Program.game.editCourseDataAll[savedataIndex[i]].dataIndex));
								XmlSerializer serializer = new XmlSerializer(typeof(EditCourseData));
								serializer.Serialize(stream, Program.game.editCourseDataAll[savedataIndex[i]]);
								stream.Close();
							}
							savedataIndex.Clear();
							//保存したい分
							GetNewIndex(ref editCourseData);
							// When a file with this number exists, the first list entry with the
							// same dataIndex is replaced; when none exists, the data is appended.
							// If the file exists but no entry matches, the list stays as it was.
							if (storageSaveLoadContainer.FileExists(string.Format(EditCourseData.FILE_NAME, editCourseData.dataIndex))) {
								storageSaveLoadContainer.DeleteFile(string.Format(EditCourseData.FILE_NAME, editCourseData.dataIndex));
								for (int i = 0; i < Program.game.editCourseDataAll.Count; i++) {
									if (Program.game.editCourseDataAll[i].dataIndex == editCourseData.dataIndex) {
										Program.game.editCourseDataAll[i] = editCourseData;
										break;
									}
								}
							}
							else {
								Program.game.editCourseDataAll.Add(editCourseData);
							}
							Stream stream2 = storageSaveLoadContainer.CreateFile(string.Format(EditCourseData.FILE_NAME, editCourseData.dataIndex));
							XmlSerializer serializer2 = new XmlSerializer(typeof(EditCourseData));
							serializer2.Serialize(stream2, editCourseData);
							stream2.Close();
							storageSaveLoadContainer.Dispose();
							strageRun = Event.Done;
							break;
					}
				} catch {
					// Any exception ends the save silently; some files may be written while others
					// are not.
					if (storageSaveLoadContainer != null && !storageSaveLoadContainer.IsDisposed) {
						storageSaveLoadContainer.Dispose();
					}
					strageRun = Event.Done;
				}
				Thread.Sleep(100);
			}
			ScreenManager.Game.ResetElapsedTime();
		}
	}
}
