/*
 * Wraps a private serialized List<T> so Unity saves its items with the owner. Count, the indexer
 * and Add forward to that list, whose range checks still apply.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace PelsaVan.WarpGrid
{
    /// <summary>A serialized list whose elements can be keyed by animations.</summary>
    [Serializable]
    public class AnimatableList<T>
    {
        [SerializeField] private List<T> items = new List<T>();

        public int Count => items.Count;

        public T this[int index]
        {
            get => items[index];
            set => items[index] = value;
        }

        public void Add(T item)
        {
            items.Add(item);
        }
    }
}
