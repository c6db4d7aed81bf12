// The short game the example holds for MenuManager.game: each Tap scores 1 to 3 points (from the match's
// seeded random) until the match time runs out; an AI competitor scores on its own.
using System.Collections.Generic;
using SolneVo;
using UnityEngine;
using UnityEngine.UI;

namespace SolneVo.Example
{
    /// <summary>
    /// A Menu and ISolneVoGame at once: OnEnable resets the match and signals readiness,
    /// AllPlayersReady starts the clock, Update counts down and drives the AI, and the time running
    /// out sends the final score.
    /// </summary>
    public class DemoGame : Menu, ISolneVoGame
    {
        public Text score;
        public Text competitorScore;
        public Text timeLeft;

        int points;
        int aiPoints;
        float secondsLeft;
        float aiTimer;
        bool playing;
        bool paused;

        protected override void OnEnable()
        {
            base.OnEnable();
            points = aiPoints = 0;
            playing = paused = false;
            // The countdown starts from the configured match length, but it only runs once playing
            // is set.
            secondsLeft = SDK_Manager.Instance.settings.matchSeconds;
            score.text = "Score: 0";
            // In single-player the competitor line stays empty unless an update later writes to
            // it.
            competitorScore.text = CD_Manager.SinglePlayer ? string.Empty : CD_Manager.CompetitorName + ": 0";
            timeLeft.text = "Waiting for the match to start";
            // Play waits for AllPlayersReady; until then Update and Tap do nothing.
            CD_Manager.ReadyToPlay();
        }

        public void AllPlayersReady()
        {
            playing = true;
        }

        void Update()
        {
            if (!playing || paused)
            {
                return;
            }
            secondsLeft -= Time.deltaTime;
            // The value is rounded up and clamped at zero: 2.3 seconds left shows 3, and -0.1
            // shows 0.
            timeLeft.text = "Time: " + Mathf.CeilToInt(Mathf.Max(0, secondsLeft));
            // The timer is decremented only when AiPlayer is set, because && skips the assignment
            // otherwise; when it reaches zero the AI scores and the timer restarts at one second.
            if (CD_Manager.AiPlayer && (aiTimer -= Time.deltaTime) <= 0)
            {
                aiTimer = 1;
                // AI points come from UnityEngine.Random, not from CD_Manager.Random, which the
                // taps use; Range(1, 4) with integers gives 1 to 3.
                aiPoints += Random.Range(1, 4);
                CD_Manager.AiUpdate(aiPoints);
                // The AI's score is shown locally through the same method that a competitor's
                // update uses.
                GetRealTimeUpdate(aiPoints);
            }
            if (secondsLeft <= 0)
            {
                // Clearing playing makes this the only final GameUpdate and blocks any further
                // taps.
                playing = false;
                timeLeft.text = "Time is up";
                CD_Manager.GameUpdate(points, true);
            }
        }

        public void Tap()
        {
            if (playing && !paused)
            {
                points += CD_Manager.Random.Range(1, 4);
                score.text = "Score: " + points;
                CD_Manager.GameUpdate(points, false);
                // The "taps" value carries the running score, not the number of taps.
                CD_Manager.CustomUpdate(new Dictionary<string, object> { { "taps", points } });
            }
        }

        public void MultiplayerEnded()
        {
            playing = false;
            CD_Manager.SolneVoGameEnded();
        }

        public void GetRealTimeUpdate(int competitor)
        {
            competitorScore.text = CD_Manager.CompetitorName + ": " + competitor;
        }

        public void GetCustomUpdate(Dictionary<string, object> updates)
        {
            // Expects the "taps" key that Tap sends; the Dictionary indexer throws
            // KeyNotFoundException when that key is absent.
            competitorScore.text = CD_Manager.CompetitorName + " tapped: " + updates["taps"];
        }

        public override void OnBackButtonPressed(bool pause)
        {
            // Pausing freezes both the countdown and Tap, and the remaining seconds resume from
            // where they stopped.
            paused = pause;
        }
    }

    // The game's own end menu after a single-player match (MenuManager.singlePlayerEnd): the final score
    public class DemoGameEnd : Menu
    {
        public Text finalScore;

        protected override void OnEnable()
        {
            base.OnEnable();
            // PlayerScore is read when the menu is enabled, so the menu shows whatever value it
            // holds at that moment.
            finalScore.text = "Final score: " + CD_Manager.PlayerScore;
        }
    }
}
