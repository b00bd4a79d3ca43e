public static class ToolsRun { public static void Run(string dir) { } }
