// The start: the login scene signs in on the PlayFab stand-in and opens the menu; frames run until the menu shows the
// player, then the menu's name, coins, level and experience are printed (the log is printed as the game writes it).
using System;

namespace Example
{
    public static class Program
    {
        public static int Main()
        {
            bool shown = Scenes.Start();
            StartMenuManager m = Scenes.MenuManager;
            if (!shown || m == null)
            {
                Console.WriteLine("The menu did not show the player.");
                return 1;
            }
            Console.WriteLine();
            Console.WriteLine("Menu: " + m.playerNameUI.text + ", coins " + m.coinsText.text + ", level " + m.levelText.text + ", experience " + m.experienceText.text);
            return 0;
        }
    }
}
