/*
 * Entry point that creates the App and runs it.
 */
namespace MivoLin
{
    public class Program
    {
        static void Main(string[] args)
        {
            var application = new App();
            application.Run();
        }
    }
}
