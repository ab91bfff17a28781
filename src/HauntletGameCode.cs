/*
 * Runs a maze game on a grid of 8-pixel cells read from text levels, where 'P' places the player,
 * 'E' an enemy and '#' a wall. While health is above zero, each tick loads the current level,
 * moves enemies and particles, records a map draw centred on the player and a HUD, and every 16th
 * tick takes health for each enemy next to the player; at zero it records the menu particles and
 * the high-score table instead. The public draw methods turn the map, particles and text into
 * pixels through FrameBuffer.SetPixel. LoadAndDrawMap stores the camera that Draw_Game_Particles
 * uses, so in a frame the map has to be drawn before the game particles.
 */
using System;
using System.Collections.Generic;
using Meldator.NeoRetroBox.UI.InGame;
using UnityEngine;

namespace Meldator.NeoRetroBox.Hauntlet
{
    /// <summary>
    /// The Hauntlet game: Update records each frame's custom instructions, and their handlers in
    /// HauntletGameData call back here to draw. A side that reads frames moves enemies and particles
    /// through the Update_Remote_ methods instead.
    /// </summary>
    public class HauntletGameCode : GameCode
    {
        /// <summary>
        /// Side of a map cell in pixels; the 128-pixel screen shows 16 cells each way.
        /// </summary>
        private const int CELL = 8;
        private const byte COLOUR_WALL = 6, COLOUR_FLOOR = 8, COLOUR_PLAYER = 14, COLOUR_ENEMY = 12, COLOUR_TEXT = 15,
            COLOUR_TITLE = 14, COLOUR_NEW = 10, COLOUR_GAME_PARTICLE = 13, COLOUR_MENU_PARTICLE = 9, COLOUR_OWNED = 10,
            COLOUR_DIRECTION = 11;
        /// <summary>
        /// A character's index here picks its five digits in FONT_ROWS, starting at index * 5.
        /// </summary>
        private const string FONT_CHARS = "0123456789ABCDEFGHIJKLMNOPQRSTUVWXYZ";
        // Five rows a glyph of FONT_CHARS, one octal digit a row whose three bits are its pixels, left first.
        private const string FONT_ROWS = "755572622771747713175571174717747577112275757757172575565656344436555674647746443455355755722271115255655444475775565555255526564425563656553421672222555575555255775552555522271247";

        public ushort score;
        /// <summary>
        /// Reaching zero switches Update to the high-score screen.
        /// </summary>
        public ushort player_health = 100;
        public byte keys;
        public byte potions;
        public bool debugDrawEnemyDirections;
        public bool debugDrawOwnedCells;

        private struct Particle
        {
            public int x, y, velocityX, velocityY, lifetime;
        }

        /// <summary>
        /// A class, so Step moves it in place; stepX and stepY keep its last successful step, which
        /// is zero before the first one, for the direction overlay.
        /// </summary>
        private class Enemy
        {
            public int x, y, stepX, stepY;
        }

        private readonly FrameBuffer frameBuffer;
        private readonly IHauntletHighScoreDataSource highScoreDataSource;
        private readonly List<string[]> levels = new List<string[]>();
        private readonly List<Enemy> enemies = new List<Enemy>();
        private readonly List<Particle> gameParticles = new List<Particle>();
        private readonly List<Particle> menuParticles = new List<Particle>();
        // Seeded alike on every side, so that a reading side spawns the particles that the playing side does.
        private readonly Random random = new Random(1);
        private string[] map;
        /// <summary>
        /// -1 matches no level, so the first Load always reads the map.
        /// </summary>
        private int loadedLevel = -1;
        private int playerX, playerY;
        private int cameraX, cameraY;
        private byte level;
        /// <summary>
        /// ticks paces damage in Update, and remoteTicks paces enemy steps in Update_Remote_Game.
        /// </summary>
        private int ticks, remoteTicks;
        private bool invincible, debugInfo;

        public HauntletGameCode(GameParameters gameParameters, TextAsset content, FrameBuffer frameBuffer, IHauntletHighScoreDataSource highScoreDataSource)
        {
            this.frameBuffer = frameBuffer;
            this.highScoreDataSource = highScoreDataSource;
            // Levels are separated by blank lines.
            var rows = new List<string>();
            // The added newline makes the text end with an empty line, so the last level is stored
            // even without a trailing blank line. A run of blank lines adds no empty level,
            // because rows must be non-empty first.
            foreach (string line in (content.text + "\n").Split('\n'))
            {
                string row = line.TrimEnd('\r');
                if (row.Length > 0)
                {
                    rows.Add(row);
                }
                else if (rows.Count > 0)
                {
                    levels.Add(rows.ToArray());
                    rows.Clear();
                }
            }
        }

        public override void Update()
        {
            if (player_health == 0)
            {
                Update_Remote_Menu_Particles();
                frameBuffer.AddInstruction(new HauntletDrawMenuParticlesInstruction());
                frameBuffer.AddInstruction(new HauntletDrawHighScoresInstruction());
                return;
            }
            Load(level);
            Update_Remote_Game();

            var drawMap = new HauntletDrawMapInstruction();
            drawMap.SetValues(level, CameraOn(playerX, map[0].Length, RenderController.Width), CameraOn(playerY, map.Length, RenderController.Height));
            frameBuffer.AddInstruction(drawMap);

            // The counter is raised first, so damage first lands on tick 16.
            if (++ticks % 16 == 0)
            {
                foreach (Enemy enemy in enemies)
                {
                    // A Manhattan distance of one means orthogonally next to the player; a
                    // diagonal enemy does no damage.
                    if (Math.Abs(enemy.x - playerX) + Math.Abs(enemy.y - playerY) != 1) continue;
                    var hit = new HauntletCreateGameParticlesInstruction();
                    // The hit is placed at the centre of the player's cell in map pixels, e.g.
                    // cell (3, 2) gives (28, 20).
                    hit.SetValues((ushort)(playerX * CELL + CELL / 2), (ushort)(playerY * CELL + CELL / 2), 8, 24, 12);
                    frameBuffer.AddInstruction(hit);
                    // Clamped as an int before the cast, so 5 minus 10 gives 0 rather than
                    // wrapping.
                    if (!invincible) player_health = (ushort)Math.Max(0, player_health - 10);
                }
            }

            var drawHud = new HauntletDrawHudInstruction();
            drawHud.SetValues(score, player_health, potions, keys);
            frameBuffer.AddInstruction(drawHud);
        }

        /// <summary>Centres the camera on a cell, kept inside the map.</summary>
        private static ushort CameraOn(int cell, int cells, int screenSize)
        {
            // On a 20-cell map, cell 15 gives 15*8+4-64 = 60, capped at 20*8-128 = 32, and cell 2
            // gives -44, raised to 0. A map narrower than the screen keeps the camera at 0.
            return (ushort)Math.Clamp(cell * CELL + CELL / 2 - screenSize / 2, 0, Math.Max(0, cells * CELL - screenSize));
        }

        /// <summary>Loads the level, modulo the count, unless it is loaded; each enemy owns the cell it stands on.</summary>
        private void Load(int level)
        {
            // Loading the same level again returns here, so enemies keep their positions across
            // ticks. With several 'P' cells the last one read wins, and with none the player keeps
            // its earlier cell.
            level %= levels.Count;
            if (level == loadedLevel) return;
            loadedLevel = level;
            map = levels[level];
            enemies.Clear();
            for (int y = 0; y < map.Length; y++)
            {
                for (int x = 0; x < map[y].Length; x++)
                {
                    if (map[y][x] == 'P')
                    {
                        playerX = x;
                        playerY = y;
                    }
                    if (map[y][x] == 'E') enemies.Add(new Enemy { x = x, y = y });
                }
            }
        }

        private bool Owned(int x, int y)
        {
            return enemies.Exists(enemy => enemy.x == x && enemy.y == y);
        }

        public void LoadAndDrawMap(byte level, ushort cameraX, ushort cameraY)
        {
            Load(level);
            this.cameraX = cameraX;
            this.cameraY = cameraY;
            // Drawing starts at the first cell under the camera and stops at the row's end or past
            // the screen, e.g. cameraX 32 draws columns 4 to 19; SetPixel drops the parts of cells
            // that are off-screen.
            for (int y = cameraY / CELL; y < map.Length && y * CELL < cameraY + RenderController.Height; y++)
            {
                for (int x = cameraX / CELL; x < map[y].Length && x * CELL < cameraX + RenderController.Width; x++)
                {
                    byte colour = map[y][x] == '#' ? COLOUR_WALL : COLOUR_FLOOR;
                    if (x == playerX && y == playerY) colour = COLOUR_PLAYER;
                    // An enemy's colour covers the player's, which covers wall or floor.
                    if (Owned(x, y)) colour = COLOUR_ENEMY;
                    Fill(x * CELL - cameraX, y * CELL - cameraY, CELL, CELL, colour);
                }
            }
            foreach (Enemy enemy in enemies)
            {
                int left = enemy.x * CELL - cameraX, top = enemy.y * CELL - cameraY;
                if (debugDrawOwnedCells)
                {
                    Fill(left, top, CELL, 1, COLOUR_OWNED);
                    Fill(left, top + CELL - 1, CELL, 1, COLOUR_OWNED);
                    Fill(left, top, 1, CELL, COLOUR_OWNED);
                    Fill(left + CELL - 1, top, 1, CELL, COLOUR_OWNED);
                }
                // Draws four pixels from the cell centre along the last step; an enemy that never
                // moved puts all four on the centre.
                for (int i = 0; debugDrawEnemyDirections && i < CELL / 2; i++)
                {
                    frameBuffer.SetPixel(left + CELL / 2 + enemy.stepX * i, top + CELL / 2 + enemy.stepY * i, COLOUR_DIRECTION);
                }
            }
        }

        /// <summary>Every 8th call each enemy steps toward the player; game particles move every call.</summary>
        public void Update_Remote_Game()
        {
            if (++remoteTicks % 8 == 0)
            {
                // Enemies move in list order, so a cell that one enemy has just taken blocks the
                // enemies after it.
                foreach (Enemy enemy in enemies)
                {
                    int towardX = Math.Sign(playerX - enemy.x), towardY = Math.Sign(playerY - enemy.y);
                    // The enemy steps along the axis with the larger distance, X on a tie, and
                    // tries the other axis if blocked. E.g. an enemy at (2, 5) with the player at
                    // (6, 4) tries (1, 0), then (0, -1).
                    bool alongX = Math.Abs(playerX - enemy.x) >= Math.Abs(playerY - enemy.y);
                    if (!Step(enemy, alongX ? towardX : 0, alongX ? 0 : towardY))
                    {
                        Step(enemy, alongX ? 0 : towardX, alongX ? towardY : 0);
                    }
                }
            }
            MoveParticles(gameParticles);
        }

        /// <summary>Steps only into floor that no enemy owns and that isn't the player's cell.</summary>
        private bool Step(Enemy enemy, int stepX, int stepY)
        {
            int x = enemy.x + stepX, y = enemy.y + stepY;
            if (stepX == 0 && stepY == 0) return false;
            // The row index is tested before the row's own length, so short rows are never read
            // past their end.
            if (y < 0 || y >= map.Length || x < 0 || x >= map[y].Length || map[y][x] == '#') return false;
            // Enemies stop next to the player, where Update's adjacency test finds them.
            if ((x == playerX && y == playerY) || Owned(x, y)) return false;
            enemy.x = x;
            enemy.y = y;
            enemy.stepX = stepX;
            enemy.stepY = stepY;
            return true;
        }

        public void Prt_Spawn_Execute(int x, int y, int lifetimeMin, int lifetimeMax, int count)
        {
            for (int i = 0; i < count; i++)
            {
                // Velocities run from -2 to 2 on each axis, and lifetimes from lifetimeMin to
                // lifetimeMax inclusive. The generator is shared, so every spawn shifts all later
                // random values.
                gameParticles.Add(new Particle { x = x, y = y, velocityX = random.Next(-2, 3), velocityY = random.Next(-2, 3), lifetime = random.Next(lifetimeMin, lifetimeMax + 1) });
            }
        }

        public void Draw_Game_Particles()
        {
            DrawParticles(gameParticles, cameraX, cameraY, COLOUR_GAME_PARTICLE);
        }

        public void Update_Remote_Menu_Particles()
        {
            // Rises one pixel a move and moves in this same call; after 128 moves it is at y = -1
            // with lifetime 0 and is removed.
            menuParticles.Add(new Particle { x = random.Next(RenderController.Width), y = RenderController.Height - 1, velocityY = -1, lifetime = RenderController.Height });
            MoveParticles(menuParticles);
        }

        public void Draw_Menu_Particles()
        {
            DrawParticles(menuParticles, 0, 0, COLOUR_MENU_PARTICLE);
        }

        private static void MoveParticles(List<Particle> particles)
        {
            // Walking backwards lets RemoveAt work without skipping a particle; a lifetime of 1
            // allows one move before removal.
            for (int i = particles.Count - 1; i >= 0; i--)
            {
                Particle particle = particles[i];
                particle.x += particle.velocityX;
                particle.y += particle.velocityY;
                particle.lifetime--;
                if (particle.lifetime > 0) particles[i] = particle;
                else particles.RemoveAt(i);
            }
        }

        private void DrawParticles(List<Particle> particles, int offsetX, int offsetY, byte colour)
        {
            foreach (Particle particle in particles)
            {
                frameBuffer.SetPixel(particle.x - offsetX, particle.y - offsetY, colour);
            }
        }

        public void Draw_Hud(int score, int health, int keys, int potions)
        {
            // Clears to palette index 0: 7 rows for one 5-pixel line, 13 rows with the debug line
            // at y = 7.
            Fill(0, 0, RenderController.Width, debugInfo ? 13 : 7, 0);
            // The parameters shadow the fields of the same names.
            DrawText($"S{score} H{health} K{keys} P{potions}", 1, 1, COLOUR_TEXT);
            if (debugInfo) DrawText($"L{loadedLevel} E{enemies.Count}", 1, 7, COLOUR_TEXT);
        }

        public void Draw_High_Scores()
        {
            DrawText("HIGH SCORES", 42, 8, COLOUR_TITLE);
            HighScoreEntry[] entries = highScoreDataSource.HighScores;
            for (int i = 0; i < entries.Length; i++)
            {
                byte colour = entries[i].isNew ? COLOUR_NEW : COLOUR_TEXT;
                DrawText(entries[i].name, 24, 24 + i * 8, colour);
                DrawText(entries[i].score.ToString(), 72, 24 + i * 8, colour);
            }
        }

        /// <summary>Writes text in the 3x5 font; characters that it lacks stay blank.</summary>
        private void DrawText(string text, int x, int y, byte colour)
        {
            foreach (char character in text.ToUpperInvariant())
            {
                // A character outside FONT_CHARS, a space too, draws nothing, but the pen still
                // moves 4 pixels.
                int glyph = FONT_CHARS.IndexOf(character);
                for (int row = 0; glyph >= 0 && row < 5; row++)
                {
                    int bits = FONT_ROWS[glyph * 5 + row] - '0';
                    for (int column = 0; column < 3; column++)
                    {
                        // The masks 4, 2 and 1 make the high bit the leftmost pixel, e.g. digit 6
                        // (110) lights columns 0 and 1.
                        if ((bits & (4 >> column)) != 0) frameBuffer.SetPixel(x + column, y + row, colour);
                    }
                }
                x += 4;
            }
        }

        private void Fill(int left, int top, int width, int height, byte colour)
        {
            for (int y = top; y < top + height; y++)
            {
                for (int x = left; x < left + width; x++)
                {
                    frameBuffer.SetPixel(x, y, colour);
                }
            }
        }

        public void GoToNextLevel()
        {
            // Update loads the new level on its next tick, since it differs from the loaded one.
            level = (byte)((level + 1) % levels.Count);
        }

        public void ToggleInvincibility()
        {
            // Only skips damage; hit particles still spawn.
            invincible = !invincible;
        }

        public void ToggleDebugInfo()
        {
            debugInfo = !debugInfo;
        }
    }
}
