namespace AlignCS
{
    // Linesset class to hold settings.
    public class LinesSet
    {
        // Tileset for Main Window
        public int tileSet;
        // IsMobile for Main Window
        public bool IsMobile;
        // Mouse/keyboard or touch input
        public bool mouseKeyboard;
        /// <summary>
        /// Fields without an initializer default to 0 or false, so tileSet, IsMobile and
        /// mouseKeyboard start zeroed.
        /// </summary>
        public int size = 9;
        // Selected language
        public string language = "EN";
        /// <summary>
        /// Starts true, so a fresh settings object counts as a first run.
        /// </summary>
        public bool firstRun = true;
        public int speed = 3;
        public int gameMode = 3;
        public bool save = true;
    }
}
