/*
 * Two groups of collection utilities. BubbleCache pairs a dictionary of values with a key array
 * ordered newest first, and evicts from the oldest end when it reaches capacity, disposing any
 * evicted value that implements IDisposable. CollectionExtensions holds helpers that take
 * TypeConvert, Function and Procedure delegates to convert, filter, search, combine, group,
 * deduplicate and reduce collections; each builds and returns a new list or dictionary, or adds to
 * a target collection the caller passes in. A few of them return default(T) or an empty list for
 * null or empty input, while the rest enumerate their arguments directly.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace Garvelin.Common
{
    /// <summary>
    /// A typesafe cache which has a fixed set of storage. If the storage is filled, it removes the last element.
    /// </summary>
    public class BubbleCache<T, TV>
    {
        [NotNull] private readonly Dictionary<T, TV> _cachedItems = new Dictionary<T, TV>();
        /// <summary>
        /// _keys[0.._nextFreeLocation-1] lists the cached keys newest first. _nextFreeLocation is
        /// both the entry count and the next unused slot, and every key in that range has an entry
        /// in _cachedItems.
        /// </summary>
        private T[] _keys;
        private int _maxItems, _nextFreeLocation;

        /// <summary>
        /// maxSize sets both the capacity and the length of the key array. Add depends on
        /// _keys.Length being at least MaxItems.
        /// </summary>
        public BubbleCache(int maxSize)
        {
            _maxItems = maxSize;
            _keys = new T[_maxItems];
        }

        public int Count => _nextFreeLocation;

        public int MaxItems
        {
            get { return _maxItems; }
            // The key array only grows, and never shrinks. Lowering the limit calls FreeSpace(0),
            // which evicts the oldest entries until Count is at most the new value; for example, 5
            // entries with MaxItems set to 3 evicts and disposes the two oldest.
            set
            {
                if (value > _keys.Length)
                {
                    var newItems = new T[value];
                    Array.Copy(_keys, newItems, _keys.Length);
                    _keys = newItems;
                }

                _maxItems = value;
                FreeSpace(0);
            }
        }

        public bool ContainsKey(T key)
        {
            return _cachedItems.ContainsKey(key);
        }

        /// <summary>
        /// Reports whether the next Add will have to evict the oldest entry.
        /// </summary>
        public bool IsFilled()
        {
            return _nextFreeLocation >= MaxItems;
        }

        public void Add(T key, TV value)
        {
            // A key already present first gives up its old slot in _keys, so it is held only once.
            int oldSlot = Array.IndexOf(_keys, key, 0, _nextFreeLocation);
            if (oldSlot >= 0) {
                _nextFreeLocation--;
                Array.Copy(_keys, oldSlot + 1, _keys, oldSlot, _nextFreeLocation - oldSlot);
            }
            // Once any old slot is gone, this evicts the oldest entry if the cache is full. For
            // example, with MaxItems 3 and keys [c,b,a], adding d evicts a and gives [d,c,b].
            // Re-adding b instead frees its slot first, so nothing is evicted and the result is
            // [b,c,a].
            FreeSpace();
            // Shifts every key one slot toward the end to free index 0. Writing
            // _keys[_nextFreeLocation] stays in bounds because FreeSpace has left at least one
            // slot below MaxItems.
            for (int i = _nextFreeLocation; i > 0; i--) {
                _keys[i] = _keys[i - 1];
            }
            _nextFreeLocation++;
            _keys[0] = key;
            // For a key that is already present, the indexer replaces its stored value.
            _cachedItems[key] = value;
        }

        private void FreeSpace(int room = 1)
        {
            // Evicts from the end of _keys, which holds the oldest entry, disposing values that
            // are IDisposable before they are dropped, until room more items fit.
            while (_nextFreeLocation > MaxItems - room) {
                int indexToRemove = _nextFreeLocation - 1;
                if (_cachedItems[_keys[indexToRemove]] is IDisposable toDispose) {
                    toDispose.Dispose();
                }
                _cachedItems.Remove(_keys[indexToRemove]);
                _nextFreeLocation = indexToRemove;
            }
        }

        /// <summary>
        /// Disposes every cached value before dropping it. Old entries in _keys are left in place,
        /// but they are ignored because the count goes back to 0.
        /// </summary>
        public void Clear()
        {
            foreach (var element in _cachedItems.Values) {
                if (element is IDisposable disposableElement) {
                    disposableElement.Dispose();
                }
            }
            _cachedItems.Clear();
            _nextFreeLocation = 0;
        }

        /// <summary>
        /// Empties the cache except for one entry. Its value is removed from the dictionary before
        /// Clear runs, so it is not disposed, and it is then added back as the only and newest
        /// entry.
        /// </summary>
        public void Clear(T itemToSave)
        {
            if (!ContainsKey(itemToSave)) {
                Clear();
                return;
            }

            var indexData = _cachedItems[itemToSave];
            _cachedItems.Remove(itemToSave);
            Clear();
            Add(itemToSave, indexData);
        }
    }

    public static class CollectionExtensions
    {
        /// <summary>
        /// Preallocates the result list to the source count, because every element produces exactly
        /// one output.
        /// </summary>
        public static IList<T2> Convert<T1, T2>([NotNull] this ICollection<T1> c, [NotNull] TypeConvert<T1, T2> typeConvertor)
        {
            var result = new List<T2>(c.Count);
            CopyCollectionToCollection(c, result, typeConvertor);
            return result;
        }

        public static IList<T2> Convert<T1, T2>([NotNull] ICollection<T1> c, [NotNull] TypeConvert<T1, T2> typeConvertor, [NotNull] Function<T1, bool> filter)
        {
            // The capacity of half the source count is only a starting size; the list grows if
            // more items pass the filter.
            var list = new List<T2>(c.Count / 2);

            foreach (var o in c) {
                if (filter(o)) {
                    list.Add(typeConvertor(o));
                }
            }

            return list;
        }

        public static void CopyCollectionToCollection<T1, T2>([NotNull] IEnumerable<T1> c1, [NotNull] ICollection<T2> c2, [NotNull] TypeConvert<T1, T2> typeConvertor)
        {
            foreach (var o in c1) {
                c2.Add(typeConvertor(o));
            }
        }

        /// <summary>
        /// Checks each converted value against everything already in c2, including values that were
        /// there before the call, so c2 never gains a second copy of a value it already holds.
        /// </summary>
        public static void CopyCollectionToCollectionDistinct<T1, T2>([NotNull] IEnumerable<T1> c1, [NotNull] ICollection<T2> c2, [NotNull] TypeConvert<T1, T2> typeConvertor)
        {
            foreach (var o in c1) {
                var outValue = typeConvertor(o);
                if (!c2.Contains(outValue)) {
                    c2.Add(outValue);
                }
            }
        }

        /// <summary>
        /// Takes a snapshot with ToList before calling p, so p may add to or remove from arg when
        /// arg is a List, without breaking the enumeration.
        /// </summary>
        public static void Iterate<T>([NotNull] IEnumerable<T> arg, [NotNull] Procedure<T> p)
        {
            foreach (var item in arg.ToList()) {
                p(item);
            }
        }

        /// <summary>
        /// Returns default(T) for a null or empty sequence, so callers cannot tell an empty
        /// sequence from one whose first element is the default value.
        /// </summary>
        public static T First<T>(this IEnumerable<T> arg)
        {
            if (arg != null) {
                var enumerator = arg.GetEnumerator();
                if (enumerator.MoveNext()) {
                    return enumerator.Current;
                }
            }
            return default(T);
        }

        /// <summary>
        /// Returns a new list in every case. The whole collection is copied when it has count items
        /// or fewer, and otherwise the loop stops after exactly count items. A null collection
        /// gives an empty list.
        /// </summary>
        public static IList<T> First<T>(ICollection<T> arg, int count)
        {
            if (arg != null) {
                if (arg.Count <= count) {
                    return new List<T>(arg);
                }

                int i = 0;
                List<T> returnValues = new List<T>(count);
                foreach (T t in arg) {
                    if (i++ == count) {
                        break;
                    }
                    returnValues.Add(t);
                }

                return returnValues;
            }

            return new List<T>();
        }

        /// <summary>
        /// Walks the entire sequence to reach its last element. Null and empty input both give
        /// default(T).
        /// </summary>
        public static T Last<T>(IEnumerable<T> arg)
        {
            if (arg != null) {
                var outValue = default(T);
                foreach (var v in arg) {
                    outValue = v;
                }
                return outValue;
            }

            return default(T);
        }

        /// <summary>
        /// Returns the first element that matches, or default(T) when nothing does.
        /// </summary>
        public static T Find<T>([NotNull] this IEnumerable<T> collection, [NotNull] Function<T, bool> searchFunction)
        {
            foreach (var t in collection) {
                if (searchFunction(t)) {
                    return t;
                }
            }
            return default(T);
        }

        public static T Find<T>([NotNull] this IList<T> collection, [NotNull] Function<T, bool> searchFunction)
        {
            // Reads the list's Count once, before the loop starts.
            for (int i = collection.Count, itr = 0; itr < i; ++itr) {
                if (searchFunction(collection[itr])) {
                    return collection[itr];
                }
            }
            return default(T);
        }

        public static List<T> FindAll<T>([NotNull] IEnumerable<T> collection, [NotNull] Function<T, bool> searchFunction)
        {
            List<T> valuesToReturn = new List<T>();
            foreach (var t in collection) {
                if (searchFunction(t)) {
                    valuesToReturn.Add(t);
                }
            }

            return valuesToReturn;
        }

        public static List<T> FindAll<T>([NotNull] IList<T> collection, [NotNull] Function<T, bool> searchFunction)
        {
            List<T> valuesToReturn = new List<T>();
            for (int i = collection.Count, itr = 0; itr < i; ++itr) {
                if (searchFunction(collection[itr])) {
                    valuesToReturn.Add(collection[itr]);
                }
            }

            return valuesToReturn;
        }

        /// <summary>
        /// Seeds the result with the first element and then folds over every element, the first one
        /// included, so the comparer first receives that element twice. For example, with max over
        /// [4,9,2]: max(4,4)=4, max(4,9)=9, max(9,2)=9. An empty list gives default(T). The list is
        /// enumerated twice.
        /// </summary>
        public static T Compare<T>([NotNull] IEnumerable<T> list, [NotNull] Function<T, T, T> comparer)
        {
            var lastValue = First(list);
            foreach (var t in list) {
                lastValue = comparer(lastValue, t);
            }
            return lastValue;
        }

        public static bool ContainsMatch<T>([NotNull] this IEnumerable<T> list, [NotNull] Function<T, bool> search)
        {
            foreach (var t in list) {
                if (search(t)) {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Fills the array from its last slot backward, so the first element enumerated ends up
        /// last.
        /// </summary>
        [NotNull]
        public static T[] Reverse<T>([NotNull] ICollection<T> arg)
        {
            var values = new T[arg.Count];
            int i = values.Length;

            foreach (var v in arg) {
                values[--i] = v;
            }

            return values;
        }

        [NotNull]
        public static List<T> Combine<T>([NotNull] ICollection<T> arg0, [NotNull] ICollection<T> arg1)
        {
            List<T> values = new List<T>(arg0.Count + arg1.Count);

            values.AddRange(arg0);
            values.AddRange(arg1);

            return values;
        }

        [NotNull]
        public static List<T> CombineAll<T>(params ICollection<T>[] args)
        {
            int capacity = 0;
            for (int i = 0; i < args.Length; ++i) {
                capacity += args[i].Count;
            }

            List<T> values = new List<T>(capacity);
            for (int i = 0; i < args.Length; ++i) {
                values.AddRange(args[i]);
            }

            return values;
        }

        [NotNull]
        public static List<T> CombineAll<T>(params IEnumerable<T>[] args)
        {
            // Sequences have no count, so the number of arguments is used only as an initial
            // capacity.
            List<T> values = new List<T>(args.Length);
            for (int i = 0; i < args.Length; ++i) {
                values.AddRange(args[i]);
            }

            return values;
        }

        /// <summary>
        /// Adds a range of casted items to a list.
        /// </summary>
        public static void AddRange<T, T1>([NotNull] ICollection<T> addTo, [NotNull] IEnumerable<T1> listToAdd) where T1 : T
        {
            // The constraint T1 : T lets each item be added to the target without a cast.
            foreach (var t in listToAdd) {
                addTo.Add(t);
            }
        }

        /// <summary>
        /// Adds a range of casted items to a list.
        /// </summary>
        public static void AddRangeIgnoreDuplicates<T, T1>([NotNull] ICollection<T> addTo, [NotNull] ICollection<T1> listToAdd) where T1 : T
        {
            // Also skips duplicates within listToAdd itself, because each item is checked against
            // addTo after the earlier items have been added to it.
            foreach (var item in listToAdd) {
                if (!addTo.Contains(item)) {
                    addTo.Add(item);
                }
            }
        }

        /// <summary>
        /// Within each group, items keep their source order. A key from getgroup that is null makes
        /// the dictionary throw.
        /// </summary>
        [NotNull]
        public static IDictionary<K, IList<T>> Group<K, T>([NotNull] this IEnumerable<T> items, [NotNull] Function<T, K> getgroup)
        {
            Dictionary<K, IList<T>> lists = new Dictionary<K, IList<T>>();

            foreach (T t in items) {
                K key = getgroup(t);

                if (!lists.ContainsKey(key)) {
                    lists.Add(key, new List<T>());
                }
                lists[key].Add(t);
            }

            return lists;
        }

        /// <summary>
        /// Keeps the first occurrence of each value in its original order. Each item is checked
        /// with List.Contains, so the cost grows with the square of the size.
        /// </summary>
        [NotNull]
        public static IList<T> Distinct<T>([NotNull] ICollection<T> items)
        {
            List<T> valuesToReturn = new List<T>();

            foreach (T item in items) {
                if (!valuesToReturn.Contains(item)) {
                    valuesToReturn.Add(item);
                }
            }

            return valuesToReturn;
        }

        /// <summary>
        /// comparer(item, kept) returning true marks item as a duplicate of a value already kept,
        /// so the earliest item of each matching set survives.
        /// </summary>
        [NotNull]
        public static IList<T> Distinct<T>([NotNull] ICollection<T> items, Function<T, T, bool> comparer)
        {
            List<T> valuesToReturn = new List<T>();

            foreach (T item in items) {
                bool add = true;
                foreach (T value in valuesToReturn) {
                    if (comparer(item, value)) {
                        add = false;
                        break;
                    }
                }

                if (add) {
                    valuesToReturn.Add(item);
                }
            }

            return valuesToReturn;
        }

        /// <summary>
        /// Generates a dictionary from an IList. Throws an exception if keys are duplicated.
        /// </summary>
        [NotNull]
        public static IDictionary<TKey, TVal> CreateDictionary<TKey, TVal>([NotNull] IEnumerable<TVal> items, [NotNull] TypeConvert<TVal, TKey> keyGenerator)
        {
            // Dictionary.Add throws ArgumentException when keyGenerator yields a key that was
            // already added.
            Dictionary<TKey, TVal> results = new Dictionary<TKey, TVal>();

            foreach (TVal val in items) {
                results.Add(keyGenerator(val), val);
            }

            return results;
        }

        /// <summary>
        /// Generates a dictionary from an IList. Throws away items that have duplicate keys.
        /// </summary>
        [NotNull]
        public static IDictionary<TKey, TVal> CreateDictionaryIgnoreDuplicates<TKey, TVal>([NotNull] IEnumerable<TVal> items, [NotNull] TypeConvert<TVal, TKey> keyGenerator)
        {
            Dictionary<TKey, TVal> results = new Dictionary<TKey, TVal>();

            // When keys repeat, the first item with that key is kept and the later ones are
            // dropped.
            foreach (TVal val in items) {
                TKey key = keyGenerator(val);
                if (!results.ContainsKey(key)) {
                    results.Add(key, val);
                }
            }

            return results;
        }

        /// <summary>
        /// Passes the next element first and the running value second. For example, [3,7,5] with a
        /// larger-of function gives 7 after the first step, and 7 again after comparing 5. One
        /// element returns that element, and an empty list returns default(TC).
        /// </summary>
        public static TC Max<TC>(IList<TC> collection, Function<TC, TC, TC> getlargest)
        {
            if (collection.Count > 1) {
                var value = collection[0];
                for (int i = 1; i < collection.Count; ++i) {
                    value = getlargest(collection[i], value);
                }
                return value;
            }
            return collection.Count == 1 ? collection[0] : default(TC);
        }

        /// <summary>
        /// Uses the same fold as Max, with the getsmallest delegate choosing which value is carried
        /// forward.
        /// </summary>
        public static TC Min<TC>(IList<TC> collection, Function<TC, TC, TC> getsmallest)
        {
            if (collection.Count > 1) {
                var value = collection[0];
                for (int i = 1; i < collection.Count; ++i) {
                    value = getsmallest(collection[i], value);
                }
                return value;
            }
            return collection.Count == 1 ? collection[0] : default(TC);
        }

        public static IList<TOut> Flatten<TIn, TOut>(ICollection<ICollection<TIn>> items, Function<TIn, TOut> getValue)
        {
            // The capacity of twice the outer count is only a starting size guess.
            var serializedData = new List<TOut>(items.Count * 2);

            foreach (var it in items) {
                foreach (var p in it) {
                    serializedData.Add(getValue(p));
                }
            }

            return serializedData;
        }
    }
}
