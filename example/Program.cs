// Does the Unity player's and editor's part: builds HauntletGameData as the scene would, runs frames and
// presses inspector buttons or ticks checkboxes as the arguments say, then writes the screen to screen.ppm.
using System;
using System.IO;
using System.Reflection;
using System.Text;
using InspectorToolkit;
using Meldator.NeoRetroBox;
using Meldator.NeoRetroBox.Hauntlet;
using Meldator.NeoRetroBox.UI.InGame;
using UnityEngine;

// Stands in for the scene's setup: the level text comes from Content/HauntletLevels.txt beside the
// executable, and the second high-score entry is marked new, so it is drawn in the highlight
// colour.
var data = new HauntletGameData
{
    content = new TextAsset(File.ReadAllText(Path.Combine(AppContext.BaseDirectory, "Content", "HauntletLevels.txt"))),
    highScoreData = new HauntletHighScoreData
    {
        highScores = new[]
        {
            new HighScoreEntry { name = "ADA", score = 12000 },
            new HighScoreEntry { name = "YOU", score = 8000, isNew = true },
            new HighScoreEntry { name = "BOB", score = 3500 },
        }
    }
};

Stream file = null;
int first = 0;
// With --record or --replay and a path, frames are written to or read from that file, and the
// argument loop starts after those two arguments.
if (args.Length > 1 && (args[0] == "--record" || args[0] == "--replay"))
{
    bool replay = args[0] == "--replay";
    file = replay ? File.OpenRead(args[1]) : File.Create(args[1]);
    data.networkCommunicationController = new NetworkCommunicationController(file, replay);
    first = 2;
}
// Creates the frame buffer, renderer and game code, so it has to run before any UpdateGame.
data.Initialize(new GameParameters());

int frames = 0;
const BindingFlags members = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic;
foreach (string arg in args[first..])
{
    MethodInfo button = typeof(HauntletGameData).GetMethod(arg, members);
    FieldInfo checkbox = typeof(HauntletGameData).GetField(arg, members);
    // A number runs that many frames, and zero or a negative number runs none; any other argument
    // is tried as a ButtonMethod method and then as a bool field, which gets flipped.
    if (int.TryParse(arg, out int count))
    {
        for (int i = 0; i < count; i++, frames++) data.UpdateGame();
    }
    else if (button?.GetCustomAttribute<ButtonMethodAttribute>() != null)
    {
        button.Invoke(data, null);
    }
    else if (checkbox?.FieldType == typeof(bool))
    {
        checkbox.SetValue(data, !(bool)checkbox.GetValue(data));
    }
    else
    {
        Console.Error.WriteLine($"unknown button or checkbox, skipped: {arg}");
    }
}
// A replay renders the rest of the file.
bool replaying = data.networkCommunicationController?.IsLocalReading ?? false;
// A replay keeps reading frames until the stream ends.
for (; replaying && file.Position < file.Length; frames++) data.UpdateGame();
file?.Dispose();

RenderController render = data.renderController;
using (var ppm = File.Create("screen.ppm"))
{
    // Binary PPM: the size and a maximum of 255, then three bytes a pixel, rows from the top.
    ppm.Write(Encoding.ASCII.GetBytes($"P6\n{RenderController.Width} {RenderController.Height}\n255\n"));
    for (int y = 0; y < RenderController.Height; y++)
    {
        for (int x = 0; x < RenderController.Width; x++)
        {
            // The palette entry 0xRRGGBB splits into bytes, e.g. 0xAA5500 gives 0xAA, 0x55, 0x00.
            uint rgb = render.palette[render.screen[x, y]];
            ppm.Write(new[] { (byte)(rgb >> 16), (byte)(rgb >> 8), (byte)rgb });
        }
    }
}
HauntletGameCode game = data.gameCode;
// A replay never calls the game code's Update, so only the frame count is printed for it.
Console.WriteLine(replaying
    ? $"replayed {frames} frames from {args[1]}; wrote screen.ppm"
    : $"ran {frames} frames: score {game.score}, health {game.player_health}, keys {game.keys}, potions {game.potions}; wrote screen.ppm");
