/*
 * Plain serializable record for one friend request, filled by LitJson from a server requests
 * array.
 */
using System;

namespace SolneVo
{
    [System.Serializable]
    public class FriendRequest
    {
        public string request_id;
        public string member_id;
        public string username;
        public string name;
        public string avatar_image;
        public string avatar_image_338;
    }
}
