/*
 * Wraps a dictionary in a ReadOnlyDictionary view without copying, so later changes to the wrapped
 * dictionary still show through it.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;

namespace Selraren.Collections {
  public static class DictionaryExtensions {
    // null gives an empty dictionary
    public static IDictionary<TKey, TValue> AsReadOnly<TKey, TValue>(this IDictionary<TKey, TValue> dictionary)
    {
      return new ReadOnlyDictionary<TKey, TValue>(dictionary ?? new Dictionary<TKey, TValue>());
    }
  }
}
