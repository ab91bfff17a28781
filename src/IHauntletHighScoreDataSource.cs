/*
 * Exposes a high-score entry array to readers without tying them to where it is stored.
 */
namespace Meldator.NeoRetroBox.Hauntlet
{
    public interface IHauntletHighScoreDataSource
    {
        HighScoreEntry[] HighScores { get; }
    }
}
