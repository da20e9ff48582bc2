// Replacement for the study's backend (identity server and app API), which can't be
// had: the token endpoint and the four /api/App calls the app makes, over users,
// regions, strings and parameters from apiserver.data.json beside the program.
// Start: dotnet run --project stubs/ApiServer -- --urls http://127.0.0.1:5000
namespace DormeLia.ApiServer
{
    public static class Program
    {
        public static void Main(string[] args)
        {
            ServerApp.Create(args).Run();
        }
    }
}
