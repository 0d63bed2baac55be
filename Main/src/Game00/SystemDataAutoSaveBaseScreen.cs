/*
 * Base for screens that write data to an XNA storage container. It holds the container, its
 * pending open request, the step reached and the player who started the save. Any input call
 * passes that player to the exit handler given at construction and closes the screen. GetNewIndex
 * needs storageSaveLoadContainer already open, because it reads the file names there to choose the
 * next course number. NumComparer reads the same number from a name.
 */
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Storage;
using Microsoft.Xna.Framework.Graphics;
using BraveFen;
using System.Xml.Serialization;

namespace Main.Game00
{
    abstract class SystemDataAutoSaveBaseScreen : BraveFen.GameScreen
    {
        /// <summary>
        /// These are the save steps in order. None is the default value, so a new screen starts at
        /// the first step.
        /// </summary>
        protected enum Event
        {
            None,
            BeginOpenContainer,
            EndOpenContainer,
            SaveLoadFile,
            Done
        }
        protected SystemDataAutoSaveBaseScreen.Event strageRun;
        protected IAsyncResult strageResult;
        protected StorageContainer storageSaveLoadContainer;
        protected PlayerIndex playerIndex;
        public bool Exit { get; set; }
        public event EventHandler<PlayerIndexEventArgs> ExitEvent;
        public SystemDataAutoSaveBaseScreen(PlayerIndex playerIndex, EventHandler<PlayerIndexEventArgs> ExitEvent)
        {
            this.playerIndex = playerIndex;
            this.ExitEvent = ExitEvent;
        }
        /// <summary>
        /// The input is never examined. The first call notifies the listener and closes the screen,
        /// so the screen never waits for a button.
        /// </summary>
        public override void HandleInput(AsPad[] input)
        {
            if (ExitEvent != null) ExitEvent(this, new PlayerIndexEventArgs(playerIndex));
            ExitScreen();
        }

        /// <summary>
        /// This only assigns a number when dataIndex is negative. It takes the largest integer
        /// found between FILE_NAME_L and FILE_NAME_R in the existing names and adds one. With files
        /// numbered 3 and 7 the result is 8, and with none it is -1 + 1 = 0.
        /// </summary>
        protected void GetNewIndex(ref EditCourseData editCourseData)
        {
            if (editCourseData.dataIndex < 0)
            {
                editCourseData.dataIndex = -1;
                string[] fileNames = storageSaveLoadContainer.GetFileNames(string.Format(EditCourseData.FILE_NAME, "*"));
                foreach (var fileName in fileNames)
                {
                    string fn = fileName;
                    fn = fn.Remove(0, EditCourseData.FILE_NAME_L.Length);
                    int r = fn.LastIndexOf(EditCourseData.FILE_NAME_R);
                    fn = fn.Remove(r);
                    // A name whose middle part is not an integer is skipped, and the scan goes on.
                    try
                    {
                        int num = Convert.ToInt32(fn);
                        if (num > editCourseData.dataIndex) editCourseData.dataIndex = num;
                    }
                    catch (Exception)
                    {
                    }
                }
                editCourseData.dataIndex++;
            }
        }
        /// <summary>
        /// Orders names by their embedded number, so 10 comes after 9 rather than between 1 and 2.
        /// A part that does not parse counts as 0.
        /// </summary>
        protected class NumComparer : System.Collections.IComparer
        {
            int System.Collections.IComparer.Compare(object x, object y)
            {
                string fx = (string)x;
                string fy = (string)y;
                int dx = 0, dy = 0;

                string fn = fx;
                fn = fn.Remove(0, EditCourseData.FILE_NAME_L.Length);
                int rx = fn.LastIndexOf(EditCourseData.FILE_NAME_R);
                fn = fn.Remove(rx);
                try
                {
                    dx = Convert.ToInt32(fn);
                }
                catch (Exception)
                {
                }

                string fm = fy;
                fm = fm.Remove(0, EditCourseData.FILE_NAME_L.Length);
                int ry = fm.LastIndexOf(EditCourseData.FILE_NAME_R);
                fm = fm.Remove(ry);
                try
                {
                    dy = Convert.ToInt32(fm);
                }
                catch (Exception)
                {
                }

                if (dx < dy) return -1;
                else if (dx > dy) return 1;
                else return 0;
            }
        }
    }
}
