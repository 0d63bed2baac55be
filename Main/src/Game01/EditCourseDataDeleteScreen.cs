/*
 * Deletes one saved course-edit file, chosen by its number, and removes the matching entry from
 * Program.game.editCourseDataAll. LoadContent blocks in a 100 ms polling loop that opens the
 * storage container asynchronously and then performs the delete. A missing device, a disposed
 * container or an exception ends the loop early. Once loading returns, the first HandleInput call
 * raises ExitEvent and closes the screen.
 */
using System;
using BraveFen;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Storage;
using System.Xml.Serialization;
using System.Threading;

namespace Main.Game01 {
	class EditCourseDataDeleteScreen : GameScreen {
		/// <summary>
		/// Steps of the polling loop; there is no separate file step, because the delete runs as
		/// soon as the container is open.
		/// </summary>
		enum Event {
			None = 0,
			BeginOpenContainer,
			EndOpenContainer,
			Done,
		}

		public event EventHandler<PlayerIndexEventArgs> ExitEvent;

		Event strageRun;
		int savedataIndex;
		IAsyncResult strageResult;
		StorageContainer storageSaveLoadContainer;
		PlayerIndex playerIndex;

		public bool Exit { get; set; }

		public EditCourseDataDeleteScreen(PlayerIndex playerIndex, int savedataIndex, EventHandler<PlayerIndexEventArgs> eEvent) {
			this.playerIndex = playerIndex;
			this.savedataIndex = savedataIndex;
			this.ExitEvent = eEvent;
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
								// If no file exists for savedataIndex, neither storage nor the
								// list changes; otherwise only the first list entry whose
								// dataIndex matches is removed.
								if (storageSaveLoadContainer.FileExists(string.Format(EditCourseData.FILE_NAME, savedataIndex))) {
									storageSaveLoadContainer.DeleteFile(string.Format(EditCourseData.FILE_NAME, savedataIndex));
									if (Program.game.editCourseDataAll != null) {
										for (int i = 0; i < Program.game.editCourseDataAll.Count; i++) {
											if (Program.game.editCourseDataAll[i].dataIndex == savedataIndex) {
												Program.game.editCourseDataAll.RemoveAt(i);
												break;
											}
										}
									}
								}
								storageSaveLoadContainer.Dispose();
								strageRun = Event.Done;
							}
							break;
					}
				} catch {
					// On failure the delete is dropped with no report.
					if (storageSaveLoadContainer != null && !storageSaveLoadContainer.IsDisposed) {
						storageSaveLoadContainer.Dispose();
					}
					strageRun = Event.Done;
				}
				Thread.Sleep(100);
			}
			ScreenManager.Game.ResetElapsedTime();
		}

		/// <summary>
		/// Input is not inspected: all work already finished inside LoadContent, so the screen
		/// reports and exits on its first input pass.
		/// </summary>
		public override void HandleInput(AsPad[] input) {
			if (ExitEvent != null) {
				ExitEvent(this, new PlayerIndexEventArgs(playerIndex));
			}
			ExitScreen();
		}
	}
}
