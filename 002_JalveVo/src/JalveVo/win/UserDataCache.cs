/*
 * An in-memory store of UserData keyed by user id. Reads come only from the dictionary. Writes
 * first pass through a stub that prints to the console, then replace the cached entry.
 */
using System;
using System.Collections.Generic;

namespace JalveVo.win
{
    public class UserDataCache
    {
        private Dictionary<string, UserData> _cache = new Dictionary<string, UserData>();

        public UserData GetUserData(string userId)
        {
            // A null userId makes TryGetValue throw ArgumentNullException.
            if (_cache.TryGetValue(userId, out UserData userData))
            {
                return userData;
            }
            return null; // 如果缓存中没有找到，返回null
        }

        public void UpdateUserData(string userId, UserData newData)
        {
            UpdateDatabaseWithUserData(userId, newData);
            _cache[userId] = newData;
        }

        private void UpdateDatabaseWithUserData(string userId, UserData newData)
        {
            // 模拟数据库更新操作
            Console.WriteLine($"User data for user {userId} updated.");
        }
    }

    public class UserData
    {
        public string Country { get; set; }
        public string Level { get; set; }
        public string Name { get; set; }
    }

}
