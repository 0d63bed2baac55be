/*
 * Loads every saved edit course from the storage container into Program.game.editCourseDataAll,
 * and blocks inside LoadContent until it is done. A state machine in the base class's strageRun
 * field moves one step per loop pass, with a 100 ms sleep between passes. The steps are: open the
 * container, list and sort the matching file names, then deserialize each file. A missing or
 * disconnected device, a disposed container or any exception ends the loop at Done, and the
 * records already read are kept.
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
    class EditCourseDataAllAutoLoadScreen : SystemDataAutoSaveBaseScreen
    {
        private string[] names;

        public EditCourseDataAllAutoLoadScreen(PlayerIndex playerIndex, EventHandler<PlayerIndexEventArgs> eEvent)
            : base(playerIndex, eEvent)
        {
            // Both shared lists start empty here, so a load that finds no files, or stops at the
            // device check, leaves them empty rather than holding earlier data.
            Program.game.editCourseDataAll = new List<EditCourseData>();
            Program.game.editCourseDataAllUpdateIndex = new List<int>();
        }

        public override void LoadContent()
        {
            // Each pass advances at most one state. The checks below only force Done, and no case
            // matches Done, so the loop ends after that pass's sleep.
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
                            // The open is asynchronous; until IsCompleted turns true this case
                            // does nothing and the loop polls again 100 ms later.
                            if (strageResult.IsCompleted)
                            {
                                storageSaveLoadContainer = Program.game.storageDevice.EndOpenContainer(strageResult);
                                strageRun = Event.EndOpenContainer;
                            }
                            break;

                        case Event.EndOpenContainer:
                            if (strageResult.IsCompleted)
                            {
                                // The pattern is FILE_NAME with "*" in place of the index, so
                                // every file named to that template matches. NumComparer then
                                // fixes the load order, and with it each record's position in the
                                // list.
                                names = storageSaveLoadContainer.GetFileNames(string.Format(EditCourseData.FILE_NAME,"*"));
                                Array.Sort(names, new NumComparer());
                              
                                if (names.Length > 0)
                                {
                                    // Capacity is preset to the file count, and these lists
                                    // replace the empty ones made in the constructor.
                                    Program.game.editCourseDataAll = new List<EditCourseData>(names.Length);
                                    Program.game.editCourseDataAllUpdateIndex = new List<int>(names.Length);
                                    strageRun = Event.SaveLoadFile;
                                }
                                else
                                {
                                    //ファイルが見つからない
                                    storageSaveLoadContainer.Dispose();
                                    strageRun = Event.Done;
                                }
                            }
                            break;

                        case Event.SaveLoadFile:
                            // All files are read in this single pass. A file that fails to open or
                            // deserialize throws to the catch, which keeps the records already
                            // added and skips the rest.
                            for (int i = 0; i < names.Length; i++)
                            {
                                using (Stream fileLoad = storageSaveLoadContainer.OpenFile(names[i], FileMode.Open))
                                {
                                    System.Xml.Serialization.XmlSerializer serializer = new System.Xml.Serialization.XmlSerializer(typeof(EditCourseData));
                                    Program.game.editCourseDataAll.Add((EditCourseData)serializer.Deserialize(fileLoad));
                                }
                            }
                            storageSaveLoadContainer.Dispose();
                            strageRun = Event.Done;
                            break;
                    }
                }
                catch
                {
                    if (storageSaveLoadContainer != null)
                        storageSaveLoadContainer.Dispose();
                    strageRun = Event.Done;
                }

                Thread.Sleep(100);
            }
            // LoadContent held the game thread across several 100 ms sleeps, so the elapsed time
            // is reset to keep the next update from counting that wait as game time.
            ScreenManager.Game.ResetElapsedTime();
        }
    }
}
