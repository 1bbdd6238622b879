// Starts a level as the main menu would, then plays it from the lines typed on standard input.
using System;
using System.Globalization;
using UnityEngine;

CultureInfo.CurrentCulture = CultureInfo.InvariantCulture;
Game game = new Game(args.Length > 0 ? int.Parse(args[0]) : 0);
game.Do("1");
Console.WriteLine(game.Screen());
string line;
while (!game.ended && !Engine.quit && (line = Console.ReadLine()) != null)
{
    if (game.Do(line) && !game.ended && !Engine.quit)
    {
        Console.WriteLine(game.Screen());
    }
}
