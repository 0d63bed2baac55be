/*
 * Loads every saved course-edit file from the storage device into Program.game.editCourseDataAll
 * inside LoadContent, blocking until it is done. A loop polls a small state machine every 100 ms.
 * It starts opening the container, waits for the asynchronous result, lists and sorts the matching
 * file names, then deserializes each file in that order and appends it. A missing or disconnected
 * device, a disposed container or any exception moves the state to Done, so the loop ends with
 * whatever entries were read by then.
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
	/// メモリからデータ読み込みを行うゲーム画面クラス
	/// </summary>
	class EditCourseDataAllAutoLoadScreen : SystemDataAutoSaveBaseScreen {
		string[] names;

		/// <summary>
		/// 指定のプレイヤーに対してゲーム画面を作成する
		/// </summary>
		/// <param name="playerIndex">プレイヤーインデックス</param>
		public EditCourseDataAllAutoLoadScreen(PlayerIndex playerIndex, EventHandler<PlayerIndexEventArgs> eEvent) : base(playerIndex, eEvent) {
			// Both global lists are replaced with empty ones here, so a load that finds no files
			// or fails early leaves them empty rather than holding earlier data.
			Program.game.editCourseDataAll = new System.Collections.Generic.List<EditCourseData>();
			Program.game.editCourseDataAllUpdateIndex = new System.Collections.Generic.List<int>();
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
								// The wildcard in FILE_NAME matches every saved course file;
								// sorting with NumComparer fixes the order in which entries are
								// appended.
								names = storageSaveLoadContainer.GetFileNames(string.Format(EditCourseData.FILE_NAME, "*"));
								Array.Sort(names, new NumComparer());
								if (names.Length > 0) {
									Program.game.editCourseDataAll = new System.Collections.Generic.List<EditCourseData>(names.Length);
									// The update-index list is only reset here; this screen never
									// adds to it.
									Program.game.editCourseDataAllUpdateIndex = new System.Collections.Generic.List<int>(names.Length);
									strageRun = Event.SaveLoadFile;
								}
								else {
									storageSaveLoadContainer.Dispose();
									strageRun = Event.Done;
								}
							}
							break;
						case Event.SaveLoadFile:
							// If any file fails to open or deserialize, the catch ends the load,
							// and the entries already appended stay in the list.
							for (int i = 0; i < names.Length; i++) {
								using (Stream stream = storageSaveLoadContainer.OpenFile(names[i], FileMode.Open)) {
									XmlSerializer serializer = new XmlSerializer(typeof(EditCourseData));
									EditCourseData work = (EditCourseData)serializer.Deserialize(stream);
									Program.game.editCourseDataAll.Add(work);
								}
							}
							storageSaveLoadContainer.Dispose();
							strageRun = Event.Done;
							break;
					}
				} catch {
					// As in the save and delete screens, the container is disposed on failure too.
					if (storageSaveLoadContainer != null) {
						storageSaveLoadContainer.Dispose();
					}
					strageRun = Event.Done;
				}
				Thread.Sleep(100);
			}
			// The blocking wait can span many polls; ResetElapsedTime keeps the next update from
			// treating that time as elapsed game time.
			ScreenManager.Game.ResetElapsedTime();
		}
	}
}
