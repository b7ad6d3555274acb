/*
 * Creates the SharpNES object, calls Run, and disposes it once Run returns.
 */
namespace XNASharpNES
{
    static class Program
    {
        static void Main(string[] args)
        {
         
            using (var game = new SharpNES())
            {
                game.Run();
            }
        }
    }
}
