/*
 * Runs the game: builds the shared game instance, adds a VirtualController, then runs it.
 */
using Main;

public static class Program
{
    public static GameStateManagementGame game;

    [System.STAThread]
    static void Main()
    {
        using (game = new GameStateManagementGame())
        {
            game.Components.Add(new VirtualController(game));
            game.Run();
        }
    }
}
