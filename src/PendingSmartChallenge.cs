/*
 * Serializable record of one unmatched smart-match entry, with every field a string.
 */
using System;

namespace SolneVo
{
    [System.Serializable]
    public class PendingSmartChallenge
    {
        public string id;
        public string prize;
        public string score;
        public string date;
    }
}
