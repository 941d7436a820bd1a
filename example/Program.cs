using System;
using System.Globalization;
using UnityEngine;

// The start: builds the game's scene, plays it as a phone does, and after each command read from
// standard input prints what changed on the screen.
var scene = new GameScene("PlayerPrefs.txt");
scene.Wait(0);
Print();
for (string line; (line = Console.ReadLine()) != null;)
{
    string[] words = line.Split(' ', StringSplitOptions.RemoveEmptyEntries);
    if (words.Length == 0) continue;
    Console.WriteLine("> " + string.Join(' ', words));
    switch (words[0])
    {
        case "start":
            scene.Play();
            break;
        case "next":
            scene.Next();
            break;
        case "left":
        case "right":
            scene.Tap(words[0] == "right");
            break;
        case "wait":
            scene.Wait(words.Length > 1 && float.TryParse(words[1], NumberStyles.Float, CultureInfo.InvariantCulture, out float seconds) ? seconds : 0);
            break;
        case "pause":
        case "resume":
            PlayerLoop.SendApplicationPause(words[0] == "pause");
            break;
        default:
            Console.WriteLine("commands: start, next, left, right, wait [seconds], pause, resume");
            break;
    }
    Print();
}

void Print()
{
    foreach (string change in scene.Changes()) Console.WriteLine(change);
}
