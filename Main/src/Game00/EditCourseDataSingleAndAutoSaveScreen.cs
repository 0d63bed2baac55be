/*
 * Writes a batch of edited courses and then one extra course to storage in a single blocking pass.
 * LoadContent runs a polling state machine inherited from SystemDataAutoSaveBaseScreen: each pass
 * checks the device and container, advances strageRun by at most one step, then sleeps 100 ms
 * until Done. The courses at the positions listed in savedataIndex are written first. The extra
 * course is then numbered, written, and inserted into or replaced in editCourseDataAll. Both the
 * caller's list and the shared Program.game course list are changed in place, and any exception
 * closes the container and ends the loop without a report.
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
    /// <summary>
    /// Writes all the listed changed courses first and then the single course, all with one open of
    /// the container.
    /// </summary>
    class EditCourseDataSingleAndAutoSaveScreen : SystemDataAutoSaveBaseScreen
    {
        /// <summary>
        /// This is the course saved after the batch. GetNewIndex may give it a number, and this
        /// copy is the one that goes into both the list and the file.
        /// </summary>
        private EditCourseData editCourseData;
        /// <summary>
        /// Holds positions in editCourseDataAll, not file numbers. The caller's list is kept by
        /// reference and emptied once the batch loop finishes.
        /// </summary>
        private List<int> savedataIndex;

        public EditCourseDataSingleAndAutoSaveScreen(PlayerIndex playerIndex, EditCourseData editCourseData,
            List<int> savedataIndex, EventHandler<PlayerIndexEventArgs> eEvent)
            : base(playerIndex, eEvent)
        {
            this.editCourseData = editCourseData;
            this.savedataIndex = savedataIndex;
        }

        public override void LoadContent()
        {
            // If the open completes at once, the states None, BeginOpenContainer, EndOpenContainer
            // and SaveLoadFile take four passes, so the caller is blocked for at least about 400
            // ms.
            while (strageRun != Event.Done)
            {
                // This check runs on every pass, so a device removed partway through ends the loop
                // before the next step runs.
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
                            // Only starts the asynchronous open. Its completion is polled on later
                            // passes rather than waited on.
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

                        // strageResult is the open result that has already completed, so this
                        // state only moves on to SaveLoadFile, at the cost of one more pass.
                        case Event.EndOpenContainer:
                            if (strageResult.IsCompleted)
                            {
                                strageRun = Event.SaveLoadFile;
                            }
                            break;

                        case Event.SaveLoadFile:
                            for (int i = 0; i < savedataIndex.Count; i++)
                            {
                                // Same rule as the multi-save: only courses with a negative
                                // dataIndex get a new number.
                                if (Program.game.editCourseDataAll[savedataIndex[i]].dataIndex < 0)
                                {
                                    //新しいのを生成
                                    EditCourseData courseData = Program.game.editCourseDataAll[savedataIndex[i]];
                                    GetNewIndex(ref courseData);
                                    Program.game.editCourseDataAll[savedataIndex[i]] = courseData;
                                }
                                //ファイル存在チェック既にある場合は削除
                                if (storageSaveLoadContainer.FileExists(string.Format(EditCourseData.FILE_NAME, Program.game.editCourseDataAll[savedataIndex[i]].dataIndex)))
                                {
                                    storageSaveLoadContainer.DeleteFile(string.Format(EditCourseData.FILE_NAME, Program.game.editCourseDataAll[savedataIndex[i]].dataIndex));
                                }
                                // The file name comes from the course's dataIndex, so two listed
                                // positions holding the same number end with only the later
                                // course's file.
                                Stream fileSave = storageSaveLoadContainer.CreateFile(string.Format(EditCourseData.FILE_NAME, Program.game.editCourseDataAll[savedataIndex[i]].dataIndex));
                                // A new serializer is built for each course, and each stream is
                                // closed before the next course is handled.
                                System.Xml.Serialization.XmlSerializer serializer = new System.Xml.Serialization.XmlSerializer(typeof(EditCourseData));
                                serializer.Serialize(fileSave, Program.game.editCourseDataAll[savedataIndex[i]]);
                                fileSave.Close();
                            }
                            // The list is cleared before the single course is saved, so if that
                            // save fails the changed courses are not written again.
                            savedataIndex.Clear();

                            // The single course gets its number after the loop, so the numbers
                            // given in the loop are already taken.
                            GetNewIndex(ref editCourseData);
                            //ファイル存在チェック既にある場合は削除
                            if (storageSaveLoadContainer.FileExists(string.Format(EditCourseData.FILE_NAME, editCourseData.dataIndex)))
                            {
                                // After the old file is deleted, the list is searched for an entry
                                // with the same number. If none matches, the course is neither
                                // replaced nor added.
                                storageSaveLoadContainer.DeleteFile(string.Format(EditCourseData.FILE_NAME, editCourseData.dataIndex));

                                // The course replaces the list entry with the same number, as in
                                // the single save.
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
                                // A course with no existing file is added at the end of the list.
                                Program.game.editCourseDataAll.Add(editCourseData);
                            }

                            // This write comes after the list update, so if it throws,
                            // editCourseDataAll still holds the changed entry.
                            Stream fileSave2 = storageSaveLoadContainer.CreateFile(string.Format(EditCourseData.FILE_NAME, editCourseData.dataIndex));
                            System.Xml.Serialization.XmlSerializer serializer2 = new System.Xml.Serialization.XmlSerializer(typeof(EditCourseData));
                            serializer2.Serialize(fileSave2, editCourseData);
                            fileSave2.Close();

                            // A single Dispose covers both writes. On an exception before this point
                            // the container is disposed in the catch below.
                            storageSaveLoadContainer.Dispose();
                            strageRun = Event.Done;
                            break;
                    }
                }
                catch
                {
                    // Only a container that was opened and is still open gets disposed. Setting
                    // Done then keeps any later state from running.
                    if ((storageSaveLoadContainer != null) &&
                        (!storageSaveLoadContainer.IsDisposed))
                    {
                        storageSaveLoadContainer.Dispose();
                    }
                    strageRun = Event.Done;
                }

                // The sleep also runs on the final pass, after Done is set.
                Thread.Sleep(100);
            }
            // Drops the time spent blocked here so the next update does not count it as one long
            // frame.
            ScreenManager.Game.ResetElapsedTime();
        }
    }
}
