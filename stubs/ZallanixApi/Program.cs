// Stands in for the app's REST server (the host behind App.BaseApiUrl): starts the in-memory replacement.
// dotnet run --project stubs/ZallanixApi -- --urls http://127.0.0.1:5080
ZallanixApi.ApiServer.Create(args).Run();
