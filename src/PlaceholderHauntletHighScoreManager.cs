/*
 * Implements the high-score source as a pass-through that reads the wrapped component's array on
 * each access, returning that array rather than a copy.
 */
namespace Meldator.NeoRetroBox.Hauntlet
{
    public class PlaceholderHauntletHighScoreManager : IHauntletHighScoreDataSource
    {
        HauntletHighScoreData highScoreData;

        HighScoreEntry[] IHauntletHighScoreDataSource.HighScores => highScoreData.highScores;

        public PlaceholderHauntletHighScoreManager(HauntletHighScoreData highScoreData)
        {
            this.highScoreData = highScoreData;
        }
    }
}
