/*
 * Tests run HauntletGameData for real frames and check its render controller's 128 by 128 screen,
 * plus the byte form of its draw instructions. Start builds a game from level text and a two-entry
 * high-score table, then initializes it. Run advances frames, and Press calls inspector buttons
 * through reflection. Cells, Shows and Screen read pixels back so that the tests can compare what
 * was drawn.
 */
using System.IO;
using System.Linq;
using System.Reflection;
using Meldator.NeoRetroBox;
using Meldator.NeoRetroBox.Hauntlet;
using Meldator.NeoRetroBox.Instructions;
using Meldator.NeoRetroBox.UI.InGame;
using UnityEngine;
using Xunit;

public class HauntletGameDataTests
{
    // Palette indices that the game draws with.
    const byte Text = 15, Title = 14, NewEntry = 10, GameParticle = 13, MenuParticle = 9;

    // Three levels smaller than the screen, so the camera stays at 0 and cell (x, y) is at (8x, 8y).
    const string Levels = "#######\n#P..E.#\n#######\n\n####\n#.P#\n####\n\n###\n#P#\n###\n";

    /// <summary>
    /// The controller is null unless a test passes one, as the network test does. Initialize runs
    /// here, so every caller gets a game that Run can advance at once.
    /// </summary>
    static HauntletGameData Start(string levels = Levels, NetworkCommunicationController controller = null)
    {
        var data = new HauntletGameData
        {
            content = new TextAsset(levels),
            networkCommunicationController = controller,
            highScoreData = new HauntletHighScoreData
            {
                highScores = new[] { new HighScoreEntry { name = "ADA", score = 900 }, new HighScoreEntry { name = "YOU", score = 500, isNew = true } }
            }
        };
        data.Initialize(new GameParameters());
        return data;
    }

    static void Run(HauntletGameData data, int frames)
    {
        for (int i = 0; i < frames; i++) data.UpdateGame();
    }

    // Presses an inspector button, as the inspector does for private ones too.
    static void Press(HauntletGameData data, string button)
    {
        // NonPublic lets GetMethod find private buttons. A misspelt name makes GetMethod return
        // null, and Invoke then throws, which fails the test.
        typeof(HauntletGameData).GetMethod(button, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic).Invoke(data, null);
    }

    // Row y of cells as their centres show: '#' wall, '.' floor, 'P' player, 'E' enemy.
    static string Cells(HauntletGameData data, int y, int width)
    {
        // Reads the pixel at the centre of each 8-pixel cell and uses its palette index as a
        // position in the lookup string. For x 2 and y 1 it reads screen[20, 12]. An index past
        // the string's end throws.
        return new string(Enumerable.Range(0, width).Select(x => "??????#?.???E?P?"[data.renderController.screen[x * 8 + 4, y * 8 + 4]]).ToArray());
    }

    static bool Shows(HauntletGameData data, byte colour, int top, int bottom)
    {
        // Scans every column and the rows from top up to, but not including, bottom. Shows(data,
        // Text, 1, 6) checks rows 1 to 5.
        return Enumerable.Range(0, 128).Any(x => Enumerable.Range(top, bottom - top).Any(y => data.renderController.screen[x, y] == colour));
    }

    // The screen's rows above the given one; screen is [x, y], so y runs fastest.
    static byte[] Screen(HauntletGameData data, int rows = 128)
    {
        // Cast enumerates the two-dimensional array with y varying fastest, so element i lies in
        // row i % 128. Passing rows 7 keeps rows 0 to 6 of every column, which is 896 bytes.
        return data.renderController.screen.Cast<byte>().Where((_, i) => i % 128 < rows).ToArray();
    }

    [Fact]
    public void InstructionsRoundTripThroughTheRegisteredFactories()
    {
        var map = new HauntletDrawMapInstruction();
        // Fills level and both camera fields at the top of their ranges, so a field that is too
        // narrow would fail the round trip.
        map.SetValues(63, 511, 510);
        var smallHud = new HauntletDrawHudInstruction();
        // A score of 254 serializes to 5 bytes and a score of 255 to 6, as the sizes array
        // asserts, so 255 and above take the longer form.
        smallHud.SetValues(254, 65535, 15, 14);
        var largeHud = new HauntletDrawHudInstruction();
        largeHud.SetValues(255, 1, 0, 15);
        var particles = new HauntletCreateGameParticlesInstruction();
        particles.SetValues(65535, 1, 8, 24, 12);
        Instruction[] written = { map, smallHud, largeHud, particles, new HauntletDrawMenuParticlesInstruction(), new HauntletDrawHighScoresInstruction() };
        // Expected byte counts for each instruction. They add up to 25, the length of the whole
        // buffer.
        int[] sizes = { 4, 5, 6, 8, 1, 1 };

        var bytes = new byte[64];
        // Writing and reading use separate games, so the reader only sees what Deserialize gives
        // it.
        FrameBuffer writer = Start().frameBuffer, reader = Start().frameBuffer;
        for (int i = 0, writeIndex = 0; i < written.Length; i++)
        {
            // writeIndex carries on across instructions. These bytes are overwritten by
            // writer.Serialize below.
            Assert.Equal(sizes[i], written[i].Serialize(bytes, ref writeIndex));
            writer.AddInstruction(written[i]);
        }
        Assert.Equal(sizes.Sum(), writer.Serialize(bytes));

        reader.Deserialize(bytes, sizes.Sum());
        foreach (Instruction instruction in written)
        {
            // Instructions come back in the order they were added, and PopInstruction returns null
            // once the buffer is empty.
            Instruction read = reader.PopInstruction();
            Assert.Equal(instruction.GetType(), read.GetType());
            Assert.True(instruction.Matches(read), $"{instruction} read as {read}");
        }
        Assert.Null(reader.PopInstruction());

        // Values beyond their bits are cut, without spilling into their neighbours.
        map.SetValues(64 + 4, 512 + 6, 9);
        // Keys 20 reads back as 4, while health and potions stay at 2.
        smallHud.SetValues(300, 2, 2, 16 + 4);
        writer.Clear();
        writer.AddInstruction(map);
        writer.AddInstruction(smallHud);
        reader.Deserialize(bytes, writer.Serialize(bytes));
        var readMap = (HauntletDrawMapInstruction)reader.PopInstruction();
        Assert.Equal((4, 6, 9), (readMap.level, readMap.cameraX, readMap.cameraY));
        var readHud = (HauntletDrawHudInstruction)reader.PopInstruction();
        Assert.Equal((300, 2, 2, 4), (readHud.score, readHud.health, readHud.potions, readHud.keys));
    }

    [Fact]
    public void PlayFrameDrawsTheLevelAndTheHudOnTop()
    {
        HauntletGameData data = Start();
        Run(data, 1);
        Assert.Equal("#P..E.#", Cells(data, 1, 7));
        Assert.Equal("#######", Cells(data, 2, 7));
        // The HUD text lies in rows 1 to 5 and nothing in Text appears from row 7 down.
        Assert.True(Shows(data, Text, 1, 6));
        Assert.False(Shows(data, Text, 7, 128));
    }

    [Theory]
    [InlineData(false, 90)]
    [InlineData(true, 100)]
    public void EnemiesWalkToThePlayerAndHit(bool invincible, int health)
    {
        HauntletGameData data = Start();
        if (invincible) Press(data, "ToggleInvincibility");
        // After 15 frames the enemy has moved one cell left and nobody has been hit yet.
        Run(data, 15);
        Assert.Equal("#P.E..#", Cells(data, 1, 7));
        Assert.Equal(100, data.gameCode.player_health);
        Assert.False(Shows(data, GameParticle, 0, 128));

        // On frame 16 the hit takes health from 100 to 90 unless invincible. A particle appears at
        // (12, 12), the centre of the player's cell.
        Run(data, 1);
        Assert.Equal(health, data.gameCode.player_health);
        Assert.Equal(GameParticle, data.renderController.screen[12, 12]);
    }

    [Theory]
    [InlineData("######\n#P...#\n#..#E#\n######", "#P..E#", "#..#.#")]
    [InlineData("######\n#P#EE#\n#E...#\n######", "#P#EE#", "#E...#")]
    public void EnemiesStepAroundWallsIntoCellsNobodyOwns(string level, string row1, string row2)
    {
        // In the first layout the enemy below the wall steps up into row 1. In the second the
        // layout is unchanged after 8 frames.
        HauntletGameData data = Start(level);
        Run(data, 8);
        Assert.Equal(row1, Cells(data, 1, 6));
        Assert.Equal(row2, Cells(data, 2, 6));
    }

    [Fact]
    public void ButtonsShowInTheNextHudAndLevelsWrap()
    {
        // Only the top 7 rows are compared with a game whose fields were set directly, so each
        // button must change exactly its own counter.
        HauntletGameData pressed = Start(), expected = Start();
        Press(pressed, "GiveKey");
        Press(pressed, "GivePotion");
        Press(pressed, "Gain5000Points");
        (expected.gameCode.keys, expected.gameCode.potions, expected.gameCode.score) = (1, 1, 5000);
        Run(pressed, 1);
        Run(expected, 1);
        Assert.Equal(Screen(expected, 7), Screen(pressed, 7));

        // Three presses go to the second and third levels and then wrap back to the first.
        string[] rows = { "#.P#", "#P#", "#P..E.#" };
        foreach (string row in rows)
        {
            Press(pressed, "GoToNextLevel");
            Run(pressed, 1);
            Assert.Equal(row, Cells(pressed, 1, row.Length));
        }
    }

    [Fact]
    public void GameOverShowsRisingMenuParticlesAndTheHighScores()
    {
        HauntletGameData data = Start();
        Press(data, "TriggerGameOver");
        // Menu particles show in rows 100 to 127 and the title in rows 8 to 12. The old entry is
        // in Text in rows 24 to 28, and the entry marked isNew is in NewEntry in rows 32 to 36.
        Run(data, 10);
        Assert.True(Shows(data, MenuParticle, 100, 128));
        Assert.True(Shows(data, Title, 8, 13));
        Assert.True(Shows(data, Text, 24, 29));
        Assert.False(Shows(data, NewEntry, 24, 29));
        Assert.True(Shows(data, NewEntry, 32, 37));
    }

    [Theory]
    [InlineData("debugDrawEnemyDirections")]
    [InlineData("debugDrawOwnedCells")]
    [InlineData("ToggleDebugInfo")]
    public void DebugSettingsChangeTheNextFrame(string setting)
    {
        HauntletGameData plain = Start(), debug = Start();
        // GetField finds only public fields, so a name without one, such as ToggleDebugInfo, is
        // pressed as a button instead.
        FieldInfo flag = typeof(HauntletGameData).GetField(setting);
        if (flag != null) flag.SetValue(debug, true);
        else Press(debug, setting);
        Run(plain, 1);
        Run(debug, 1);
        Assert.NotEqual(Screen(plain), Screen(debug));
        // Only the button variant draws Text in rows 7 to 11.
        Assert.Equal(flag == null, Shows(debug, Text, 7, 12));
    }

    [Fact]
    public void FramesWrittenOnOneSideRenderOnTheOther()
    {
        var stream = new MemoryStream();
        // The game created with false plays and writes its frames to the stream. After rewinding,
        // a game created with true replays those frames.
        HauntletGameData playing = Start(Levels, new NetworkCommunicationController(stream, false));
        Run(playing, 34);
        // Copies the screen now, because later frames overwrite it.
        byte[] played = Screen(playing);
        Press(playing, "TriggerGameOver");
        Run(playing, 5);

        stream.Position = 0;
        HauntletGameData reading = Start(Levels, new NetworkCommunicationController(stream, true));
        Run(reading, 34);
        Assert.Equal(played, Screen(reading));
        Run(reading, 5);
        Assert.Equal(Screen(playing), Screen(reading));
        // The replay consumed every byte that was written, neither fewer nor more.
        Assert.Equal(stream.Length, stream.Position);
    }
}
