/*
 * Saves a game-point value of a given type for the current session. Execute starts CoExecute,
 * which posts save-game-points with the Type and Value, and then replaces the public result with a
 * fresh SaveGamePointsResult before invoking the callback with this component. On a connection
 * error it also passes the full request string to SDK_Manager.MissedApiCall.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using LitJson;

namespace SolneVo
{
    public class SaveGamePointsResult
    {
        public string error;
        /// <summary>
        /// Stays false unless the reply contains a result key whose JSON type is boolean.
        /// </summary>
        public bool result;
    }

	public class SaveGamePoints : MonoBehaviour
	{
		public delegate void OnComplete(SaveGamePoints obj);

		/// <summary>
		/// Holds the same text as result.error for server errors. For a connection error, only this
		/// field is set.
		/// </summary>
		public string error;

		public SaveGamePointsResult result;

		public void Execute(OnComplete callback, GamePointType gamePointType, int value)
		{
			StartCoroutine(CoExecute(callback, gamePointType, value));
		}
		IEnumerator CoExecute(OnComplete callback, GamePointType gamePointType, int value)
		{
			error = string.Empty;

			string data =
				"fginit2=save-game-points" +
				"&GameID=" + Game.GameID +
				"&sid=" + SDK_Manager.Instance.sessionID +
				"&Type=" + gamePointType.ToString() +
				"&Value=" + value;

			SDK_Manager.Debug("SaveGamePoints: " + data);

			WWW req = Game.Post(data);
			yield return req;

			if (!string.IsNullOrEmpty(req.error))
			{
                result = new SaveGamePointsResult();
				error = "Connection error";
				// The whole form string, including the session ID, is handed over so that the call
				// can be handled later.
				SDK_Manager.MissedApiCall(data);
			}
			else
			{
				string res = req.text;
				SDK_Manager.Debug("SaveGamePoints result: " + res);

				JsonData jData = JsonMapper.ToObject(res);

				if (Game.JsonDataContainsKey(jData, "error"))
				{
                    result = new SaveGamePointsResult();
                    result.error = (string)jData["error"];
                    error = result.error;
				}
				else
				{
                    result = new SaveGamePointsResult();
                    if (Game.JsonDataContainsKey(jData, "result"))
                    {
                        JsonData SR = jData["result"];
                        // A result sent as a string or a number, for example "1" or 1, fails this
                        // type check and leaves result.result false.
                        if (SR.GetJsonType().Equals(JsonType.Boolean))
                        {
                            result.result = (bool)jData["result"];
                        }
                    }
				}
			}
			
			if (callback != null)
			{
				callback(this);
			}
		}
	}
}
