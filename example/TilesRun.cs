public static class TilesRun { public static void Run(string dir) { } }
