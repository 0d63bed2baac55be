/*
 * Saves one edit course record to the storage container and keeps Program.game.editCourseDataAll
 * in step with it. It uses the blocking state machine of the sibling screens, polled every 100 ms:
 * open the container, settle the record's index and file, then serialize it and finish.
 * GetNewIndex runs on every save. Whether a file for the resulting dataIndex already exists
 * decides if the record replaces a list entry or is appended. Any exception or a lost device ends
 * the loop at Done.
 */
using System;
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
    class EditCourseDataAutoSaveScreen : SystemDataAutoSaveBaseScreen
    {
        /// <summary>
        /// This field is passed by ref to GetNewIndex, so it holds the record with the index used
        /// for both the file name and the list entry.
        /// </summary>
        private EditCourseData editCourseData;

        public EditCourseDataAutoSaveScreen(PlayerIndex playerIndex, EditCourseData editCourseData, EventHandler<PlayerIndexEventArgs> eEvent)
            : base(playerIndex, eEvent)
        {
            this.editCourseData = editCourseData;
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
                            if (strageResult.IsCompleted)
                            {
                                // Unlike the multi-record save, this call is made even when
                                // dataIndex is already set.
                                GetNewIndex(ref editCourseData);
                                //ファイル存在チェック既にある場合は削除
                                if (storageSaveLoadContainer.FileExists(string.Format(EditCourseData.FILE_NAME, editCourseData.dataIndex)))
                                {
                                    storageSaveLoadContainer.DeleteFile(string.Format(EditCourseData.FILE_NAME, editCourseData.dataIndex));

                                    strageRun = Event.SaveLoadFile;
                                    for (int i = 0; i < Program.game.editCourseDataAll.Count; i++)
                                    {
                                        if (Program.game.editCourseDataAll[i].dataIndex == editCourseData.dataIndex)
                                        {
                                            Program.game.editCourseDataAll[i] = editCourseData;
                                            break;
                                        }
                                    }
                                }
                                else
                                {
                                    // No file yet means a new course, so the record is appended.
                                    // The list changes here, before the file is written, and the
                                    // catch below does not undo that change.
                                    strageRun = Event.SaveLoadFile;
                                    Program.game.editCourseDataAll.Add(editCourseData);
                                }
                            }
                            break;

                        case Event.SaveLoadFile:
                            {
                                // This runs one pass after the index step, because the state is
                                // set above and the switch handles one state per pass.
                                Stream fileSave = storageSaveLoadContainer.CreateFile(string.Format(EditCourseData.FILE_NAME, editCourseData.dataIndex));
                                try
                                {
                                    System.Xml.Serialization.XmlSerializer serializer = new System.Xml.Serialization.XmlSerializer(typeof(EditCourseData));
                                    serializer.Serialize(fileSave, editCourseData);
                                }
                                finally
                                {
                                    // Close in finally frees the stream when Serialize throws; the
                                    // exception then reaches the catch below, which disposes the
                                    // container.
                                    fileSave.Close();
                                }
                                // On success the container is disposed here, and the next pass
                                // ends the loop through the IsDisposed check.
                                storageSaveLoadContainer.Dispose();
                                strageRun = Event.Done;
                            }
                            break;
                    }
                }
                catch
                {
                    // The container is null when the open itself failed, so both checks guard the
                    // Dispose.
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
