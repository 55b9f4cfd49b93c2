// The console game: the engine's part, played with commands from standard input (see Game.usage).
using System;

namespace Example {
  static class Program {
    static void Main(string[] args) {
      Game.setup("game.prefs", Game.config);
      Game.start(args.Length > 0 ? args[0] : "Main");
      Console.Write(Game.show());
      for (string line; (line = Console.ReadLine()) != null;) {
        if (Console.IsInputRedirected) Console.WriteLine("> " + line);
        if (Game.command(line)) Console.Write(Game.show());
        else Console.WriteLine(Game.usage);
      }
    }
  }
}
