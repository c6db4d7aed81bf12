/*
 * Sends push notices to devices and shows in-game notice panels. SendPush builds a JSON request
 * naming the app, its auth value and the target device IDs, posts it to the configured push
 * server, and only logs the reply. InGameNotification sets the text, shows the text's parent panel
 * and calls back after the frame is drawn. A shared counter lets only the newest notice hide that
 * panel.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Text;
using UnityEngine;
using UnityEngine.UI;
using MiniJSON;

namespace SolneVo
{
    public class PushNotificationManager : MonoBehaviour
    {
        /// <summary>
        /// Set in Awake.
        /// </summary>
        public static PushNotificationManager Instance;

        public Text notification;
        public float notificationSeconds = 3f;
        int shownNotices; // only the newest notice hides the panel

        void Awake()
        {
            Instance = this;
        }

        /// <summary>
        /// Sends a push notice to the given devices through the Pushwoosh API.
        /// </summary>
        public void SendPush(string message, HWID_Object[] devices)
        {
            StartCoroutine(SendPushRoutine(message, devices));
        }

        /// <summary>
        /// Builds the body request → notifications → one notice with send_date, content and
        /// devices. A failed post is logged and never retried.
        /// </summary>
        IEnumerator SendPushRoutine(string message, HWID_Object[] devices)
        {
            SolneVoSettings settings = SDK_Manager.Instance.settings;
            List<object> hwids = new List<object>();
            foreach (HWID_Object device in devices)
            {
                hwids.Add(device.hwid);
            }
            Dictionary<string, object> notice = new Dictionary<string, object>();
            notice["send_date"] = "now";
            notice["content"] = message;
            notice["devices"] = hwids;
            Dictionary<string, object> request = new Dictionary<string, object>();
            request["application"] = (string)settings.pushwooshApp;
            request["auth"] = (string)settings.pushwooshAuth;
            request["notifications"] = new List<object> { notice };
            Dictionary<string, object> body = new Dictionary<string, object>();
            body["request"] = request;

            Dictionary<string, string> headers = new Dictionary<string, string>();
            headers["Content-Type"] = "application/json";
            SDK_Manager.Debug("push: " + message);
            WWW req = new WWW(settings.pushServer, Encoding.UTF8.GetBytes(Json.Serialize(body)), headers);
            yield return req;
            SDK_Manager.Debug("push result: " + (string.IsNullOrEmpty(req.error) ? req.text : req.error));
            req.Dispose();
        }

        /// <summary>
        /// Shows a notice over the game, then calls onShown once it is on screen.
        /// </summary>
        public void InGameNotification(string message, Action onShown)
        {
            StartCoroutine(InGameNotificationRoutine(message, onShown));
        }

        /// <summary>
        /// Each call takes a new number. After the wait, the panel is hidden only if no later
        /// notice came. For example, notice 1 at t=0 and notice 2 at t=2: at t=3 routine 1 sees 2
        /// and leaves the panel up, and routine 2 hides it at t=5.
        /// </summary>
        IEnumerator InGameNotificationRoutine(string message, Action onShown)
        {
            int notice = ++shownNotices;
            notification.text = message;
            notification.transform.parent.gameObject.SetActive(true);
            // onShown runs only after the frame with the panel has ended.
            yield return new WaitForEndOfFrame();
            if (onShown != null)
            {
                onShown();
            }
            yield return new WaitForSeconds(notificationSeconds);
            if (notice == shownNotices)
            {
                notification.transform.parent.gameObject.SetActive(false);
            }
        }
    }
}
