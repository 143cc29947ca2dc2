// Stands in for the league's servers: starts the one server that answers the app's three
// hosts. Usage: dotnet run --project stubs/Server -- [--urls URL] [--data DIR] [--output DIR]
using ZenneBex.Server;

LeagueServer.Build(args).Run();
