// The start: plays the game in the terminal. Commands come one a line on standard input (see README.md).
using System;

Scenes.Start();
Console.Write(Host.Screen());
string line;
while ((line = Console.ReadLine()) != null && Host.Command(line))
{
    Console.Write(Host.Screen());
}
