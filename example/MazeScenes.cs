using System.Collections.Generic;
public static class MazeScenes { public static void Run(List<string> args) { } }
