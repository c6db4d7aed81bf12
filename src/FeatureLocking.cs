/*
 * Five serializable bool flags, stored as SolneVoSettings' featureBlocking field.
 */
using System;

namespace SolneVo
{
	[Serializable]
	public class FeatureLocking
	{
		public bool blockSinglePlayer;
		public bool blockOfflineChallenge;
		public bool blockOnlineChallenge;
		public bool blockSmartMatch;
		public bool blockGlobalMode;
	}
}
