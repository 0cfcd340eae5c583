/*
 * Copies entries between a plain dictionary and an observable one, in either direction, building a
 * new target each time; a null source gives an empty target.
 */
using System.Collections.Generic;
using Datasuite.ObservableDictionary;

namespace Datasuite.Mapping
{
    /// <summary>
    /// Copies a dictionary into an observable one for the views, and back.
    /// </summary>
    public class DictionaryToObservableMapping<TKey, TValue> :
        IMapping<Dictionary<TKey, TValue>, ObservableDictionary<TKey, TValue>>,
        IMapping<ObservableDictionary<TKey, TValue>, Dictionary<TKey, TValue>>
    {
        public ObservableDictionary<TKey, TValue> Map(Dictionary<TKey, TValue> source)
        {
            var target = new ObservableDictionary<TKey, TValue>();
            foreach (var pair in source ?? new Dictionary<TKey, TValue>())
            {
                // Each Add raises a reset and four property notifications, but nothing is
                // subscribed yet, because the target was just created.
                target.Add(pair);
            }
            return target;
        }

        public Dictionary<TKey, TValue> Map(ObservableDictionary<TKey, TValue> source)
        {
            var target = new Dictionary<TKey, TValue>();
            foreach (var pair in source ?? new ObservableDictionary<TKey, TValue>())
            {
                // Add cannot meet a duplicate key here, because the source is itself keyed
                // uniquely.
                target.Add(pair.Key, pair.Value);
            }
            return target;
        }
    }
}
