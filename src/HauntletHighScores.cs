/*
 * Holds a scene component's array of high-score entries, each with a name, score and isNew flag.
 */
using UnityEngine;

namespace Meldator.NeoRetroBox.Hauntlet
{
    public class HauntletHighScoreData : MonoBehaviour
    {
        public HighScoreEntry[] highScores;
    }

    [System.Serializable]
    public struct HighScoreEntry
    {
        public string name;
        public int score;
        public bool isNew;
    }
}
