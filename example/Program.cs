// Starts the game in the folder given (by default the program's own, where the build lays one out) and its log shows what happened.
Example.Host.Boot(System.IO.Path.GetFullPath(args.Length > 0 ? args[0] : System.AppContext.BaseDirectory));
