namespace BeeStruction
{
    /// <summary>
    /// The main class.
    /// </summary>
    internal static class Program
    {
        public static Game game;
        /// <summary>
        /// The main entry point for the application.
        /// </summary>
        static void Main(string[] args)
        {
            // The game is disposed when Run returns, including when it throws.
            using(game = new Game())
            {
                game.Run();
            }

        }
    }
}
