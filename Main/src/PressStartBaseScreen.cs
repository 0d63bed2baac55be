/*
 * Runs the title screen's start sequence as a state machine that HandleInput moves forward on each
 * call. It waits for Start or A on any pad, makes sure that pad has a signed-in non-guest gamer,
 * asks for a storage device, then loads, creates or skips the system save data before moving to
 * the main menu. The shared state field, the async handle strageResult and the open container pass
 * work from step to step, and message box callbacks steer the flow by assigning state. Loading and
 * saving each run as small sub-machines that take one step per call, so storage work is polled
 * instead of blocking.
 */
namespace Main
{
    using BraveFen;
    using DorvaBex.Main.Localization;
    using Main.Game01;
    using Microsoft.Xna.Framework;
    using Microsoft.Xna.Framework.Audio;
    using Microsoft.Xna.Framework.GamerServices;
    using Microsoft.Xna.Framework.Input;
    using Microsoft.Xna.Framework.Storage;
    using System;
    using System.Collections.Generic;
    using System.IO;
    using System.Xml.Serialization;

    /// <summary>
    /// Abstract, so only subclasses are created; they reach state, currentPlayer and the container
    /// through protected fields and can replace the final screen change.
    /// </summary>
    internal abstract class PressStartBaseScreen : MenuScreen
    {
        private AutoLoadEvent autoLoadEvent;
        private AutoSaveEvent autoSaveEvent;
        /// <summary>
        /// Pad states from the previous pass, one per PlayerIndex, so a button counts only on the
        /// pass where it goes from up to down.
        /// </summary>
        private GamePadState[] gamePadStatePrev;
        /// <summary>
        /// Current step of the start sequence; message box callbacks also write it, which is how
        /// answers in those boxes choose the next step.
        /// </summary>
        protected STATE state;
        /// <summary>
        /// Pending async handle, reused for the storage selector and for the container opens in
        /// AutoLoad and AutoSave; each of these belongs to a different state.
        /// </summary>
        private IAsyncResult strageResult;
        /// <summary>
        /// True while a selector started with BeginShowSelector has not yet been ended with
        /// EndShowSelector.
        /// </summary>
        private bool strageSelectRun;
        /// <summary>
        /// Container opened by AutoLoad or AutoSave; it is disposed after the file is read or
        /// written, or when AutoLoad finds no file.
        /// </summary>
        protected StorageContainer storageSaveLoadContainer;
        protected float time;
        /// <summary>
        /// Pad index that pressed Start or A; later steps open storage and show dialogs for this
        /// index.
        /// </summary>
        protected PlayerIndex currentPlayer;

        public PressStartBaseScreen() : base("")
        {
            // Default states report every button as up, so a button already held when this screen
            // appears counts as a fresh press on the first pass.
            this.gamePadStatePrev = new GamePadState[4] { default(GamePadState), default(GamePadState), default(GamePadState), default(GamePadState) };
            // Starts with no storage device; one is set only after the selector returns a
            // connected device.
            Program.game.storageDevice = null;
            this.KeyInfoText = false;
            this.EnableFrame = false;
            foreach (SignedInGamer gamer in Gamer.SignedInGamers)
            {
                gamer.Presence.PresenceMode = GamerPresenceMode.AtMenu;
            }
        }

        public override void HandleInput(AsPad[] input)
        {
            // Does nothing unless this screen is active and the system guide is closed, which also
            // makes SelectGamerWait check the sign-in result only after the guide closes.
            if (base.ScreenState != ScreenState.Active || Guide.IsVisible)
            {
                return;
            }
            if (this.state == STATE.Ready)
            {
                // Reads all four pads directly. If several pads press on the same pass, the
                // highest index wins because later iterations overwrite currentPlayer.
                for (int i = 0; i < 4; i++)
                {
                    GamePadState state = GamePad.GetState((PlayerIndex)i);
                    if (state.IsConnected)
                    {
                        if ((state.IsButtonDown(Buttons.Start) && this.gamePadStatePrev[i].IsButtonUp(Buttons.Start)) ||
                            (state.IsButtonDown(Buttons.A) && this.gamePadStatePrev[i].IsButtonUp(Buttons.A)))
                        {
                            this.state = STATE.SelectGamer;
                            this.currentPlayer = (PlayerIndex)i;
                        }
                        // Previous state is stored only for connected pads, so a disconnected pad
                        // keeps its last known state until it reconnects.
                        this.gamePadStatePrev[i] = state;
                    }
                }
            }
            else if (this.state == STATE.SelectGamer)
            {
                bool flag = false;
                foreach (SignedInGamer gamer in Gamer.SignedInGamers)
                {
                    // Only a non-guest gamer on the same pad qualifies; the first match becomes
                    // currentGamer and gets an empty sub-gamer list with room for 4.
                    if (gamer.PlayerIndex == this.currentPlayer && !gamer.IsGuest)
                    {
                        flag = true;
                        Program.game.currentGamer = gamer;
                        Program.game.subGamer = new List<SignedInGamer>(4);
                        break;
                    }
                }
                if (flag)
                {
                    this.state = STATE.SelectStrage;
                }
                else
                {
                    // Opens the sign-in guide with one pane; the next active pass, after the guide
                    // closes, looks for the gamer again in SelectGamerWait.
                    Guide.ShowSignIn(1, false);
                    this.state = STATE.SelectGamerWait;
                }
            }
            else if (this.state == STATE.SelectGamerWait)
            {
                // Same check as SelectGamer, but a failure now returns to Ready instead of showing
                // the guide again, so a cancelled sign-in does not loop.
                bool flag2 = false;
                foreach (SignedInGamer gamer2 in Gamer.SignedInGamers)
                {
                    if (gamer2.PlayerIndex == this.currentPlayer && !gamer2.IsGuest)
                    {
                        flag2 = true;
                        Program.game.currentGamer = gamer2;
                        Program.game.subGamer = new List<SignedInGamer>(4);
                        break;
                    }
                }
                if (flag2)
                {
                    this.state = STATE.SelectStrage;
                }
                else
                {
                    this.state = STATE.Ready;
                }
            }
            else if (this.state == STATE.SelectStrage)
            {
                // Two-phase polling: the first pass starts the selector, later passes wait for it
                // to complete, then end it and clear the flag so a later return to this state
                // starts a new selector.
                if (!this.strageSelectRun)
                {
                    this.strageSelectRun = true;
                    this.strageResult = StorageDevice.BeginShowSelector(this.currentPlayer, null, null);
                }
                else if (this.strageResult.IsCompleted)
                {
                    this.strageSelectRun = false;
                    StorageDevice device = StorageDevice.EndShowSelector(this.strageResult);
                    // A null or disconnected device leaves no usable storage, which leads to the
                    // offer to play without saving.
                    if ((device != null) && device.IsConnected)
                    {
                        Program.game.storageDevice = device;
                        this.state = STATE.AutoLoad;
                        this.autoLoadEvent = AutoLoadEvent.None;
                    }
                    else
                    {
                        String text = Strings.PressStart_SelectStrageQ;
                        // Yes handler: play on defaults without storage, apply the default
                        // volumes, then ask about P2P sharing. State is already GoNext before that
                        // question, so the flow ends at the next screen whatever the answer.
                        EventHandler<PlayerIndexEventArgs> saveRunScreenEvent = (a, b) =>
                        {
                            Program.game.SE_PlayOK();
                            Program.game.systemData.SetDefault();
                            AudioCategory cat = Program.game.audioEngine.GetCategory("Music");
                            // Volumes are stored as percentages; for example bgmVolume 80 gives 80
                            // / 100.0f = 0.8.
                            cat.SetVolume(Program.game.systemData.bgmVolume / 100.0f);
                            cat = Program.game.audioEngine.GetCategory("Default");
                            cat.SetVolume(Program.game.systemData.seVolume / 100.0f);
                            this.state = STATE.GoNext;
                            MessageBoxYesNoScreen p2pScreen = new MessageBoxYesNoScreen(Strings.PressStart_P2PEnableQ,
                                (m, n) =>
                                {
                                    CheckP2PEnable(Program.game.currentGamer.PlayerIndex);
                                    this.state = STATE.GoNext;
                                });
                            base.ScreenManager.AddScreen(p2pScreen, Program.game.currentGamer.PlayerIndex);
                        };

                        // Only a yes handler is passed; if it does not run, state stays
                        // SelectStrage with strageSelectRun false, so the next pass shows the
                        // selector again.
                        MessageBoxYesNoScreen screen2 = new MessageBoxYesNoScreen(text, saveRunScreenEvent);
                        base.ScreenManager.AddScreen(screen2, this.currentPlayer);
                    }
                }
            }
            else if (this.state == STATE.AutoLoad)
            {
                // Each remaining state hands off to a helper that either moves one step or shows a
                // dialog and sets the next state.
                this.AutoLoad();
            }
            else if (this.state == STATE.SelectCreateSaveData)
            {
                this.SelectCreateSaveData(this.currentPlayer);
            }
            else if (this.state == STATE.AutoSave)
            {
                this.AutoSave();
            }
            else if (this.state == STATE.GoNext)
            {
                this.GoNextScreen();
            }
            else if (this.state == STATE.CreateFirst)
            {
                this.CreateFirst(this.currentPlayer);
            }
        }

        public override void LoadContent()
        {
            base.LoadContent();
            Program.game.BGM_Stop();
        }

        enum AutoLoadEvent
        {
            None,
            BeginOpenContainer,
            EndOpenContainer,
            LoadFile
        }

        enum AutoSaveEvent
        {
            None,
            BeginOpenContainer,
            EndOpenContainer,
            SaveFile
        }

        protected enum STATE
        {
            Ready,
            SelectGamer,
            SelectGamerWait,
            SelectStrage,
            AutoLoad,
            SelectCreateSaveData,
            AutoSave,
            CreateFirst,
            GoNext
        }

        /// <summary>
        /// Reads the system data file one step per call: start opening the container, end the open,
        /// check for the file, then read it. An exception in any step reaches the catch, which
        /// shows a load error whose OK moves to AutoSave, so a new file is written from the data
        /// currently held.
        /// </summary>
        private void AutoLoad()
        {
            try
            {
                switch (this.autoLoadEvent)
                {
                    case AutoLoadEvent.None:
                        this.strageResult = Program.game.storageDevice.BeginOpenContainer(SystemData.DISPLAY_NAME, null, null);
                        this.autoLoadEvent = AutoLoadEvent.BeginOpenContainer;
                        break;

                    case AutoLoadEvent.BeginOpenContainer:
                        if (this.strageResult.IsCompleted)
                        {
                            this.storageSaveLoadContainer = Program.game.storageDevice.EndOpenContainer(this.strageResult);
                            this.autoLoadEvent = AutoLoadEvent.EndOpenContainer;
                        }
                        break;

                    case AutoLoadEvent.EndOpenContainer:
                        if (this.strageResult.IsCompleted)
                        {
                            // With no save file the container is closed and the player is asked
                            // whether to create one.
                            if (this.storageSaveLoadContainer.FileExists(SystemData.FILE_NAME))
                            {
                                this.autoLoadEvent = AutoLoadEvent.LoadFile;
                            }
                            else
                            {
                                this.storageSaveLoadContainer.Dispose();
                                this.state = STATE.SelectCreateSaveData;
                            }
                        }
                        break;

                    case AutoLoadEvent.LoadFile:
                    {
                        System.IO.Stream stream = null;
                        try
                        {
                        stream = this.storageSaveLoadContainer.OpenFile(SystemData.FILE_NAME, FileMode.Open);
                        System.Xml.Serialization.XmlSerializer serializer = new System.Xml.Serialization.XmlSerializer(typeof(SystemData));
                        
                        // Defaults are applied first, so the data in use is at defaults if
                        // Deserialize throws; on success the deserialized object replaces it.
                        Program.game.systemData.SetDefault();

                        Program.game.systemData = (SystemData)serializer.Deserialize(stream);
                        }
                        finally
                        {
                            // Runs whether reading succeeds or not, so the stream and container
                            // are released before any exception reaches the outer catch.
                            if (stream != null)
                            {
                                stream.Close();
                            }
                            this.storageSaveLoadContainer.Dispose();
                        }
                        // Loaded volumes are applied at once so the audio matches the saved
                        // settings.
                        this.state = STATE.GoNext;
                        AudioCategory cat = Program.game.audioEngine.GetCategory("Music");
                        cat.SetVolume(Program.game.systemData.bgmVolume / 100.0f);
                        cat = Program.game.audioEngine.GetCategory("Default");
                        cat.SetVolume(Program.game.systemData.seVolume / 100.0f);

                        // Arrayのサイズを拡張する
                        if (Program.game.systemData.randomParam.Length < 4)
                        {
                            // Shorter arrays are padded with zeros; for example [5, 7] becomes [5,
                            // 7, 0, 0]. Arrays of length 4 or more are left unchanged.
                            int[] buf = new int[4];
                            for (int i = 0; i < Program.game.systemData.randomParam.Length; i++)
                            {
                                buf[i] = Program.game.systemData.randomParam[i];
                            }
                            Program.game.systemData.randomParam = buf;
                        }
                        break;
                    }
                }
            }
            catch
            {
                String text = Strings.Common_LoadError;
                EventHandler<PlayerIndexEventArgs> autoLoadScreenEvent = (a, b) =>
                {
                    Program.game.SE_PlayOK();
                    this.state = STATE.AutoSave;
                };
                MessageBoxOKScreen screen = new MessageBoxOKScreen(text, autoLoadScreenEvent);
                base.ScreenManager.AddScreen(screen, this.currentPlayer);
            }
        }

        /// <summary>
        /// Writes the system data in steps that mirror AutoLoad: open the container, remove any
        /// existing file, then create and serialize a new one. A full run needs autoSaveEvent at
        /// None on entry; it starts there as a field default, and CreateFirst resets it.
        /// </summary>
        private void AutoSave()
        {
            try
            {
                switch (this.autoSaveEvent)
                {
                    case AutoSaveEvent.None:
                        this.strageResult = Program.game.storageDevice.BeginOpenContainer(SystemData.DISPLAY_NAME, null, null);
                        this.autoSaveEvent = AutoSaveEvent.BeginOpenContainer;
                        break;

                    case AutoSaveEvent.BeginOpenContainer:
                        if (this.strageResult.IsCompleted)
                        {
                            this.storageSaveLoadContainer = Program.game.storageDevice.EndOpenContainer(this.strageResult);
                            this.autoSaveEvent = AutoSaveEvent.EndOpenContainer;
                        }
                        break;

                    case AutoSaveEvent.EndOpenContainer:
                        if (this.strageResult.IsCompleted)
                        {
                            if (this.storageSaveLoadContainer.FileExists(SystemData.FILE_NAME))
                            {
                                // The existing file is deleted first so CreateFile writes a new
                                // one; both branches go on to SaveFile.
                                this.storageSaveLoadContainer.DeleteFile(SystemData.FILE_NAME);
                                this.autoSaveEvent = AutoSaveEvent.SaveFile;
                            }
                            else
                            {
                                this.autoSaveEvent = AutoSaveEvent.SaveFile;
                            }
                        }
                        break;

                    case AutoSaveEvent.SaveFile:
                    {
                        System.IO.Stream stream = this.storageSaveLoadContainer.CreateFile(SystemData.FILE_NAME);
                        System.Xml.Serialization.XmlSerializer serializer = new System.Xml.Serialization.XmlSerializer(typeof(SystemData));
                        serializer.Serialize(stream, Program.game.systemData);
                        stream.Close();
                        this.storageSaveLoadContainer.Dispose();
                        this.state = STATE.GoNext;
                        break;
                    }
                }
            }
            catch
            {
                // The container is disposed here only if it was opened and is still open, since
                // the failure can happen before it is opened or after it is released.
                if ((this.storageSaveLoadContainer != null) &&
                    (!this.storageSaveLoadContainer.IsDisposed))
                {
                    this.storageSaveLoadContainer.Dispose();
                }
                string message = Strings.Common_SaveError;
                // A failed save still moves to the next screen after OK, running with the
                // in-memory data.
                EventHandler<PlayerIndexEventArgs> autoSaveScreenEvent = (a, b) =>
                {
                    Program.game.SE_PlayOK();
                    this.state = STATE.GoNext;
                };
                MessageBoxOKScreen screen = new MessageBoxOKScreen(message, autoSaveScreenEvent);
                base.ScreenManager.AddScreen(screen, this.currentPlayer);
            }
        }

        /// <summary>
        /// Decides whether P2P sharing can be turned on. In trial mode p2pShare is set to true and
        /// a yes/no box offers the marketplace, and a privilege error is shown if opening it
        /// throws. Outside trial mode the current gamer must be signed in to Live and be allowed
        /// online sessions and traded content; otherwise an error box appears and p2pShare keeps
        /// its value.
        /// </summary>
        private void CheckP2PEnable(PlayerIndex playerIndex)
        {
            if (Guide.IsTrialMode)
            {
                Program.game.SE_PlayNG();
                Program.game.systemData.p2pShare = true;
                string message = Strings.ConfirmMarketplace;
                EventHandler<PlayerIndexEventArgs> confirmMarketplaceEvent = (a, b) =>
                {
                    try
                    {
                        Guide.ShowMarketplace(playerIndex);
                    }
                    catch
                    {
                        Program.game.SE_PlayNG();
                        MessageBoxOKScreen errorScreen = new MessageBoxOKScreen(Strings.ErrorGamerPrivilege, null);
                        base.ScreenManager.AddScreen(errorScreen, playerIndex);
                    }
                };
                MessageBoxYesNoScreen screen = new MessageBoxYesNoScreen(message, confirmMarketplaceEvent);
                base.ScreenManager.AddScreen(screen, playerIndex);
            }
            else if (!Program.game.currentGamer.IsSignedInToLive ||
                !Program.game.currentGamer.Privileges.AllowOnlineSessions ||
                !Program.game.currentGamer.Privileges.AllowTradeContent)
            {
                Program.game.SE_PlayNG();
                MessageBoxOKScreen screen = new MessageBoxOKScreen(Strings.ErrorGamerPrivilege, null);
                base.ScreenManager.AddScreen(screen, playerIndex);
            }
            else
            {
                Program.game.SE_PlayOK();
                Program.game.systemData.p2pShare = true;
            }
        }

        /// <summary>
        /// Sets AutoSave with a reset sub-state before showing the P2P question, so saving starts
        /// on the next active pass. If the yes handler runs later, it restarts the save from the
        /// beginning, so the file is written again with the updated p2pShare.
        /// </summary>
        private void CreateFirst(PlayerIndex playerIndex)
        {
            this.state = STATE.AutoSave;
            this.autoSaveEvent = AutoSaveEvent.None;
            MessageBoxYesNoScreen p2pScreen = new MessageBoxYesNoScreen(Strings.PressStart_P2PEnableQ,
                (a, b) =>
                {
                    CheckP2PEnable(playerIndex);
                    this.state = STATE.AutoSave;
                    this.autoSaveEvent = AutoSaveEvent.None;
                });
            base.ScreenManager.AddScreen(p2pScreen, playerIndex);
        }

        /// <summary>
        /// Virtual so subclasses can go elsewhere; by default it loads a background and the main
        /// menu through the loading screen for currentPlayer.
        /// </summary>
        protected virtual void GoNextScreen()
        {
            LoadingScreen.Load(base.ScreenManager, false, null, this.currentPlayer, new GameScreen[] { new BackgroundScreen(), new MainMenuScreen() });
        }

        /// <summary>
        /// Asks whether to create a save file. State is set to SelectStrage first, so if neither
        /// answer handler runs, the storage selector is shown again. Yes goes to CreateFirst; No
        /// asks whether to play without saving.
        /// </summary>
        private void SelectCreateSaveData(PlayerIndex playerIndex)
        {
            this.state = STATE.SelectStrage;
            MessageBoxYesNoScreen screen = new MessageBoxYesNoScreen(Strings.PressStart_CreateNewSaveDataQ,
                (a, b) =>
                {
                    Program.game.SE_PlayOK();
                    this.state = STATE.CreateFirst;
                },
                (c, d) =>
                {
                    Program.game.SE_PlayOK();
                    MessageBoxYesNoScreen noShareScreen = new MessageBoxYesNoScreen(Strings.PressStart_NotSaveRun,
                        (e, f) =>
                        {
                            Program.game.SE_PlayOK();
                            // Clearing the device leaves the session running without storage;
                            // defaults and volumes are then applied as on the no-device path.
                            Program.game.storageDevice = null;
                            Program.game.systemData.SetDefault();
                            AudioCategory cat = Program.game.audioEngine.GetCategory("Music");
                            cat.SetVolume(Program.game.systemData.bgmVolume / 100.0f);
                            cat = Program.game.audioEngine.GetCategory("Default");
                            cat.SetVolume(Program.game.systemData.seVolume / 100.0f);
                            this.state = STATE.GoNext;

                            MessageBoxYesNoScreen p2pScreen = new MessageBoxYesNoScreen(Strings.PressStart_P2PEnableQ,
                                (m, n) =>
                                {
                                    CheckP2PEnable(playerIndex);
                                    this.state = STATE.GoNext;
                                });
                            base.ScreenManager.AddScreen(p2pScreen, playerIndex);
                        });
                    base.ScreenManager.AddScreen(noShareScreen, playerIndex);
                });
            base.ScreenManager.AddScreen(screen, playerIndex);
        }

    }
}
