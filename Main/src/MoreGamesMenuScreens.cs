/*
 * Two promo pages built on MoreGamesBaseScreen. Each constructor adds a single menu entry whose
 * key hints show B only. Each LoadContent fills the base fields: a package texture, a two-line
 * price text and a looping video player. The base screen draws these fields and counts play time,
 * then stops and disposes the player when the page unloads, so LoadContent must create the player
 * before Draw or UnloadContent runs.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using VideoStandIn;

namespace Main
{
    /// <summary>
    /// MoreGames「Avatar Running」
    /// </summary>
    class MoreGamesAvatarRunningScreen : MoreGamesBaseScreen
    {
        public MoreGamesAvatarRunningScreen()
        {
            MenuEntry[] list =
            {
                new MenuEntry(""),
            };
            // The entry's own text is empty, so the page title is stored in TextSub.
            list[0].TextSub = "Avatar Running";

            // Both entries offer only B for going back.
            list[0].SubNumMin = "Dummy";
            list[0].SubNumMax = "Dummy";
            list[0].keyInfoData.Clear();
            list[0].keyInfoData.Add(new MenuEntry.KeyInfoData(MenuEntry.KeyInfoData.Buttom.B, DorvaBex.Main.Localization.Strings.Common_Back));
            foreach (MenuEntry entry in list)
                MenuEntries.Add(entry);
        }

        public override void LoadContent()
        {
            base.LoadContent();
            // Loaded through the game's shared ContentManager; the base Draw places it at (360,
            // 300).
            packageTexture = Program.game.Content.Load<Texture2D>("Common/AvatarRunningPackage");
            packageText = "Released on 08/2011" + "\n" +
                            "Price 80MSP";
            video = new Video(Program.game.GraphicsDevice, "Common/Avatar Running");
            player = new VideoPlayer();
            player.IsLooped = true;
            // Starts looping as soon as content loads; UnloadContent stops and disposes this
            // player.
            player.Play(video);
        }
    }

    /// <summary>
    /// MoreGames「Avatar Climbing」
    /// </summary>
    class MoreGamesAvatarClimbingScreen : MoreGamesBaseScreen
    {
        /// <summary>
        /// Matches the page above field for field, except for the title, package texture and text.
        /// </summary>
        public MoreGamesAvatarClimbingScreen()
        {
            MenuEntry[] list =
            {
                new MenuEntry(""),
            };
            list[0].TextSub = "Avatar Climbing";

            list[0].SubNumMin = "Dummy";
            list[0].SubNumMax = "Dummy";
            list[0].keyInfoData.Clear();
            list[0].keyInfoData.Add(new MenuEntry.KeyInfoData(MenuEntry.KeyInfoData.Buttom.B, DorvaBex.Main.Localization.Strings.Common_Back));
            foreach (MenuEntry entry in list)
                MenuEntries.Add(entry);
        }

        public override void LoadContent()
        {
            base.LoadContent();
            // Every field set here is read by the base Draw on the first frame, so none may be
            // left unset.
            packageTexture = Program.game.Content.Load<Texture2D>("Common/AvatarClimbingPackage");
            packageText = "Released on 12/2011" + "\n" +
                            "Price 80MSP";
            // Uses the same video asset as the Avatar Running page.
            video = new Video(Program.game.GraphicsDevice, "Common/Avatar Running");
            player = new VideoPlayer();
            player.IsLooped = true;
            player.Play(video);
        }
    }
}
