using System;
using System.Collections;
using System.Collections.Generic;

namespace NLClientApp.Core.Settings
{
    /// <summary>
    /// A stored map of ids to on/off flags (e.g. which panels are tabbed). A missing id reads as
    /// false; enumerating gives each id with its flag.
    /// </summary>
    [Serializable]
    public class BoolMap<T> : IEnumerable<KeyValuePair<T, bool>>
    {
        Dictionary<T, bool> _map = new Dictionary<T, bool>();

        public bool this[T key]
        {
            get
            {
                bool value;
                return _map.TryGetValue(key, out value) && value;
            }
            set { _map[key] = value; }
        }

        public void Clear()
        {
            _map.Clear();
        }

        public IEnumerator<KeyValuePair<T, bool>> GetEnumerator()
        {
            return _map.GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }
    }
}
