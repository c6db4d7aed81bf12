/*
 * Serializable records that LitJson fills from a played-match reply; won is an integer, while
 * prize and date stay strings.
 */
using System;

namespace SolneVo
{
    [System.Serializable]
    public class History
    {
        public int won;
        public string prize;
        public string completeDate;
        public HistoryCompetitor competitor;
    }

    [System.Serializable]
    public class HistoryCompetitor
    {
        public string mid;
        public string name;
        public string avatar_image;
        public string isFriend;
        public int friendRequestSent;
    }
}
