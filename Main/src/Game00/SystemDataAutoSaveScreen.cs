/*
 * Saves Program.game.systemData as XML in one blocking call while the screen loads. LoadContent
 * moves the inherited step value through a loop that sleeps 100 ms per pass. It opens the
 * container asynchronously, waits for the open to finish, deletes any old settings file, writes a
 * new one and disposes the container. A missing or disconnected device, a disposed container or
 * any exception ends the loop early.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Storage;
using BraveFen;
using System;
using System.IO;
using System.Xml.Serialization;
using System.Threading;

namespace Main.Game00
{
    class SystemDataAutoSaveScreen : SystemDataAutoSaveBaseScreen
    {
        public SystemDataAutoSaveScreen(PlayerIndex index, EventHandler<PlayerIndexEventArgs> eEvent) : base(index, eEvent) { }
        public override void LoadContent()
        {
            // Each pass advances at most one step, so opening, deleting and writing happen on
            // separate passes.
            while (strageRun != Event.Done)
            {
                // This is checked on every pass, so unplugging the device mid-save ends the loop.
                // The switch then matches no case.
                if (Program.game.storageDevice == null || !Program.game.storageDevice.IsConnected)
                {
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
                        case Event.None:
                            strageResult = Program.game.storageDevice.BeginOpenContainer(SystemData.DISPLAY_NAME, null, null);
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
                                // Both branches move on to the same step. Deleting first means the
                                // write begins with no earlier file present.
                                if (storageSaveLoadContainer.FileExists(SystemData.FILE_NAME))
                                {
                                    storageSaveLoadContainer.DeleteFile(SystemData.FILE_NAME);
                                    strageRun = Event.SaveLoadFile;
                                }
                                else
                                {
                                    strageRun = Event.SaveLoadFile;
                                }
                            }
                            break;
                        case Event.SaveLoadFile:
                            Stream st = storageSaveLoadContainer.CreateFile(SystemData.FILE_NAME);
                            var xmls = new XmlSerializer(typeof(SystemData));
                            xmls.Serialize(st, Program.game.systemData);
                            st.Close();
                            storageSaveLoadContainer.Dispose();
                            strageRun = Event.Done;
                            break;
                    }
                }
                catch (Exception)
                {
                    // On failure the container is disposed unless that already happened, so the
                    // loop ends without leaving it open.
                    if ((storageSaveLoadContainer != null) &&
                        (!storageSaveLoadContainer.IsDisposed))
                    {
                        storageSaveLoadContainer.Dispose();
                    }
                   strageRun = Event.Done;
                }
                Thread.Sleep(100);
            }
            // The loop may block through several sleeps. Resetting elapsed time keeps the next
            // update from counting that wait as one long frame.
            ScreenManager.Game.ResetElapsedTime();
        }
    }
}
