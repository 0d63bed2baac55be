namespace Main
{
    /// <summary>
    /// The main class.
    /// </summary>
    static class Program
    {
        /// <summary>
        /// Global access point; the rest of the code reaches shared state through Program.game, so
        /// it is set before Run and is only valid while the game runs.
        /// </summary>
        public static GameStateManagementGame game;
        /// <summary>
        /// The main entry point for the application.
        /// </summary>
        private static void Main(string[] args)
        {
            // Disposing the game when Run returns releases its graphics and services.
            using (game = new GameStateManagementGame())
            {
                game.Run();
            }
        }
    }
}
