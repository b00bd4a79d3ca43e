using System.Collections.Generic;
public static class PlatformerScene { public static void Run(List<string> args) { } }
