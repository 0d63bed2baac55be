/*
 * Deletes the saved course file for one course number and removes that course from the shared
 * list. LoadContent blocks in a polling loop with 100 ms pauses, stepping a state machine from
 * None through the container open to Done. A missing device, a disposed container or any exception
 * also ends the loop. After LoadContent returns, the first input raises the exit event with the
 * player index and closes the screen.
 */
using System;
using System.Threading;

using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Media;
using Microsoft.Xna.Framework.Net;
using Microsoft.Xna.Framework.Storage;

using SkinnedModel;
using BraveFen;

namespace Main.Game00
{
    /// <summary>
    /// Deletes the course file for one number and removes the matching entry from the list. It runs
    /// its own small state machine without a save step.
    /// </summary>
    class EditCourseDataDeleteScreen : GameScreen
    {
        /// <summary>
        /// Handlers are stored in bu and raised on the first input once loading has finished.
        /// </summary>
        public event EventHandler<PlayerIndexEventArgs> ExitEvent
        {
            // Handlers added here are combined with the one passed to the constructor, so
            // HandleInput calls all of them together.
            add { bu += value; }
            remove { bu -= value; }
        }
        public bool Exit { get; set; }

        private enum Event
        {
            None,           //なにもしていない
            BeginOpenContainer,
            EndOpenContainer,
            Done,

        }
        /// <summary>
        /// Starts at None, the enum's first value, so the first pass begins opening the container.
        /// </summary>
        private Event strageRun;
        /// <summary>
        /// This is a course number (dataIndex), not a list position.
        /// </summary>
        private int savedataIndex;
        private IAsyncResult strageResult;
        private StorageContainer storageSaveLoadContainer;
        private PlayerIndex playerIndex;
        private EventHandler<PlayerIndexEventArgs> bu;

        public EditCourseDataDeleteScreen(PlayerIndex playerIndex, int savedataIndex, EventHandler<PlayerIndexEventArgs> eEvent)
        {
            this.playerIndex = playerIndex;
            this.savedataIndex = savedataIndex;
            this.bu = eEvent;
        }

        public override void LoadContent()
        {
            while (strageRun != Event.Done)
            {
                // A missing or disconnected device sets Done before the switch. Done matches no
                // case, so nothing is deleted and the loop ends after this pass.
                if ((Program.game.storageDevice == null) ||
                    (!Program.game.storageDevice.IsConnected))
                {
                    strageRun = Event.Done;
                }
                if ((storageSaveLoadContainer != null) &&
                    (storageSaveLoadContainer.IsDisposed))
                {
                    strageRun = Event.Done;
                }
                try
                {
                    switch (strageRun)
                    {
                        case Event.None:
                            // The container is opened with the same display name that the course
                            // save and load screens use, so the file names match theirs.
                            strageResult = Program.game.storageDevice.BeginOpenContainer(EditCourseData.DISPLAY_NAME, null, null);
                            strageRun = Event.BeginOpenContainer;
                            break;

                        case Event.BeginOpenContainer:
                            if (strageResult.IsCompleted)
                            {
                                storageSaveLoadContainer = Program.game.storageDevice.EndOpenContainer(strageResult);
                                strageRun = Event.EndOpenContainer;
                            }
                            break;

                        case Event.EndOpenContainer:
                            if (strageResult.IsCompleted)
                            {
                                //ファイル存在チェック
                                if (storageSaveLoadContainer.FileExists(string.Format(EditCourseData.FILE_NAME, savedataIndex)))
                                {
                                    // The file is deleted before the list entry is removed, so if
                                    // DeleteFile throws, the catch ends the loop and the list is
                                    // unchanged.
                                    storageSaveLoadContainer.DeleteFile(string.Format(EditCourseData.FILE_NAME, savedataIndex));
                                    // The list may be null if courses were never loaded, so it is
                                    // checked before the search.
                                    if (Program.game.editCourseDataAll != null)
                                    {
                                        for (int i = 0; i < Program.game.editCourseDataAll.Count; i++)
                                        {
                                            if (Program.game.editCourseDataAll[i].dataIndex == savedataIndex)
                                            {
                                                Program.game.editCourseDataAll.RemoveAt(i);
                                                // Only the first entry with a matching number is
                                                // removed.
                                                break;
                                            }
                                        }
                                    }
                                }

                                // The container is disposed whether or not the file existed. A
                                // number with no file leaves the list as it was.
                                storageSaveLoadContainer.Dispose();
                                strageRun = Event.Done;
                            }
                            break;
                    }
                }
                catch
                {
                    // The catch only ends the loop, and the container is disposed after the loop.
                    strageRun = Event.Done;
                }

                Thread.Sleep(100);
            }
            // This check disposes a container left open when the loop ended through the catch or
            // through the device check.
            if ((storageSaveLoadContainer != null) &&
                (!storageSaveLoadContainer.IsDisposed))
                storageSaveLoadContainer.Dispose();
            // The game clock is reset so the seconds spent in the loop are not counted as one
            // update's elapsed time.
            ScreenManager.Game.ResetElapsedTime();
        }

        /// <summary>
        /// Any input after the blocking load reports completion and closes the screen.
        /// </summary>
        public override void HandleInput(AsPad[] input)
        {
            // Handlers get the player index passed to the constructor. If no handler is attached,
            // the screen still exits.
            if (bu != null)
                bu(this, new PlayerIndexEventArgs(playerIndex));
            ExitScreen();
        }

    }
}
