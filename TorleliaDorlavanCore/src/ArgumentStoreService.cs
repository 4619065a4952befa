/*
 * Keeps values in an in-memory dictionary under string keys so one part of the app can hand an
 * argument to another; reading a value also removes it, so each stored value is taken out once.
 */
using System;
using System.Collections.Generic;

namespace Torlelia.Dorlavan.Core
{
    public class ArgumentStoreService : IArgumentStoreService
    {
        private Dictionary<string, object> _internalStore = new Dictionary<string, object>();

        public T GetArgumentAndForget<T>(string key)
        {
            if (_internalStore.ContainsKey(key))
            {
                T output = (T)_internalStore[key];
                _internalStore.Remove(key);
                return output;
            }
            // A missing key, or one already read, gives default(T).
            return default;
        }

        public string StoreArgument<T>(T argument)
        {
            var key = Guid.NewGuid().ToString();
            _internalStore[key] = argument;
            return key;
        }

        public string StoreArgument<T>(T argument, string key)
        {
            _internalStore[key] = argument;
            return key;
        }
    }
}
