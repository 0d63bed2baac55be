/*
 * Writes the edit courses whose positions in Program.game.editCourseDataAll are listed in
 * savedataIndex to the storage container, one file per record. It runs the same blocking state
 * machine as the load screen, polled every 100 ms: open the container asynchronously, write every
 * listed record in one pass, then dispose and finish. A record with a negative dataIndex goes
 * through GetNewIndex first and is stored back into the shared list before its file name is built.
 * On success the caller's index list is emptied.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using System.IO;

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
    class EditCourseDataAnyAutoSaveScreen : SystemDataAutoSaveBaseScreen
    {
        /// <summary>
        /// Holds the caller's list itself, not a copy, so the Clear after saving is seen by the
        /// caller.
        /// </summary>
        private List<int> savedataIndex;

        public EditCourseDataAnyAutoSaveScreen(PlayerIndex playerIndex, List<int> savedataIndex, EventHandler<PlayerIndexEventArgs> eEvent)
            : base(playerIndex, eEvent)
        {
            this.savedataIndex = savedataIndex;
        }

        public override void LoadContent()
        {
            while (strageRun != Event.Done)
            {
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
                            // The async result was already complete when the container was taken,
                            // so this case only adds one more pass before writing begins.
                            if (strageResult.IsCompleted)
                            {
                                strageRun = Event.SaveLoadFile;
                            }
                            break;

                        case Event.SaveLoadFile:
                            // Each entry is a position in editCourseDataAll. For example,
                            // savedataIndex {0, 2} saves the first and third records, and a
                            // position past the end of the list throws to the catch.
                            for (int i = 0; i < savedataIndex.Count; i++)
                            {
                                if (Program.game.editCourseDataAll[savedataIndex[i]].dataIndex < 0)
                                {
                                    //新しいのを生成
                                    EditCourseData editCourseData = Program.game.editCourseDataAll[savedataIndex[i]];
                                    GetNewIndex(ref editCourseData);
                                    Program.game.editCourseDataAll[savedataIndex[i]] = editCourseData;
                                }
                                //ファイル存在チェック既にある場合は削除
                                if (storageSaveLoadContainer.FileExists(string.Format(EditCourseData.FILE_NAME, Program.game.editCourseDataAll[savedataIndex[i]].dataIndex)))
                                {
                                    storageSaveLoadContainer.DeleteFile(string.Format(EditCourseData.FILE_NAME, Program.game.editCourseDataAll[savedataIndex[i]].dataIndex));
                                }
                                Stream fileSave = storageSaveLoadContainer.CreateFile(string.Format(EditCourseData.FILE_NAME, Program.game.editCourseDataAll[savedataIndex[i]].dataIndex));
                                try
                                {
                                    System.Xml.Serialization.XmlSerializer serializer = new System.Xml.Serialization.XmlSerializer(typeof(EditCourseData));
                                    serializer.Serialize(fileSave, Program.game.editCourseDataAll[savedataIndex[i]]);
                                }
                                finally
                                {
                                    // Close in finally releases the stream even when Serialize
                                    // throws; the exception still reaches the outer catch and
                                    // stops the remaining records.
                                    fileSave.Close();
                                }
                            }
                            // This runs only after every listed record is written. An earlier
                            // failure skips it, so the caller's list still names all its records,
                            // saved or not.
                            savedataIndex.Clear();
                            storageSaveLoadContainer.Dispose();
                            strageRun = Event.Done;
                            break;
                    }
                }
                catch
                {
                    // The container is still null when the open itself failed, so Dispose runs
                    // only for a container that was opened and is still open.
                    if ((storageSaveLoadContainer != null) &&
                        (!storageSaveLoadContainer.IsDisposed))
                    {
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
