/*
 * A growable array that exposes its backing store directly. Count is the number of valid entries,
 * and Capacity is the length of the backing array. Add fills free slots and doubles the array when
 * it is full. Contains, IndexOf and LastIndexOf scan only the first Count entries. Clear resets
 * only the count.
 */
using System;
using System.Collections.Generic;

namespace ExEngine
{
    /// <summary>
    /// 向量
    /// 暴露底层数组
    /// </summary>
    /// <typeparam name="T">元素类型</typeparam>
    public class ExVector<T>
    {
        /// <summary>
        /// 零元素向量，表示大小为0的向量
        /// </summary>
        internal static T[] ZeroElements = new T[0];
        /// <summary>
        /// 向量内容
        /// </summary>
        protected T[] elements;
        /// <summary>
        /// 向量大小
        /// </summary>
        protected int numElement;
        /// <summary>
        /// 索引
        /// </summary>
        /// <param name="index">待访问下标</param>
        /// <returns>待索引元素</returns>
        public T this[int index]
        {
            get
            {
                // The indexer checks only the array bounds, not Count, so an index between Count
                // and Capacity reads or writes a stale or default slot without error.
                return elements[index];
            }
            set
            {
                elements[index] = value;
            }
        }
        /// <summary>
        /// 返回向量内容
        /// </summary>
        public T[] Elements
        {
            get
            {
                // Returns the backing array itself, with length Capacity. Only the first Count
                // entries are valid, and writes through it change the vector. After Add grows the
                // vector, this is a different array.
                return elements;
            }
        }
        /// <summary>
        /// 返回向量容量
        /// </summary>
        public int Capacity
        {
            get
            {
                return elements.Length;
            }
        }
        /// <summary>
        /// 返回向量大小
        /// </summary>
        public int Count
        {
            get
            {
                return numElement;
            }
        }
        /// <summary>
        /// 初始化一个大小为0的向量。
        /// </summary>
        public ExVector()
        {
            // Shares one empty array among all empty vectors of this T. Add never writes into it,
            // because its capacity of 0 forces Add to allocate first.
            elements = ZeroElements;
            numElement = 0;
        }
        /// <summary>
        /// 初始化一个指定大小，但存储为0的向量。
        /// </summary>
        /// <param name="capacity">初始化大小</param>
        public ExVector(int capacity)
        {
            // A negative capacity makes the array creation throw. The count starts at zero
            // whatever the capacity.
            elements = new T[capacity];
            numElement = 0;
        }
        /// <summary>
        /// 将向量大小置为0。
        /// </summary>
        public void Clear()
        {
            // Only the count is reset; earlier elements stay in the array and are overwritten by
            // later Adds.
            numElement = 0;
        }
        /// <summary>
        /// 将元素加入向量。
        /// </summary>
        /// <param name="element">待加入元素</param>
        public void Add(T element)
        {
            if (numElement < Capacity)
            {
                elements[numElement++] = element;
            }
            else
            {
                // The new size is 4 when the capacity is 0 and doubles otherwise, so successive
                // sizes are 0, 4, 8, 16. Existing entries are copied over before the new element
                // is stored at index numElement.
                T[] newElements = new T[elements.Length == 0 ? 4 : 2 * elements.Length];
                Array.Copy(elements, newElements, elements.Length);
                elements = newElements;
                elements[numElement++] = element;
            }
        }
        /// <summary>
        /// 确定某元素是否在向量中。
        /// </summary>
        /// <param name="item">待考察元素</param>
        /// <returns>是否在向量中</returns>
        public bool Contains(T item)
        {
            // For value types item == null is always false, so they go through the comparer
            // branch.
            if (item == null)
            {
                for (int i = 0; i < numElement; i++)
                {
                    if (elements[i] == null)
                    {
                        return true;
                    }
                }
                return false;
            }
            else
            {
                // EqualityComparer<T>.Default uses IEquatable<T> when T implements it and
                // Object.Equals otherwise.
                EqualityComparer<T> c = EqualityComparer<T>.Default;
                for (int j = 0; j < numElement; j++)
                {
                    if (c.Equals(elements[j], item))
                    {
                        return true;
                    }
                }
                return false;
            }
        }
        /// <summary>
        /// 返回某元素第一次在向量中的下标，若没有则返回-1。
        /// </summary>
        /// <param name="item">待查找元素</param>
        /// <returns>
        /// 返回某元素第一次在向量中的下标，若没有则返回-1。
        /// </returns>
        public int IndexOf(T item)
        {
            // Returns the first match among indices 0 to Count-1; null is matched by reference.
            if (item == null)
            {
                for (int i = 0; i < numElement; i++)
                {
                    if (elements[i] == null)
                    {
                        return i;
                    }
                }
                return -1;
            }
            else
            {
                EqualityComparer<T> c = EqualityComparer<T>.Default;
                for (int j = 0; j < numElement; j++)
                {
                    if (c.Equals(elements[j], item))
                    {
                        return j;
                    }
                }
                return -1;
            }
        }
        /// <summary>
        /// 返回某元素最后一次在向量中的下标，若没有则返回-1。
        /// </summary>
        /// <param name="item">所求元素</param>
        /// <returns>
        /// 返回某元素最后一次在向量中的下标，若没有则返回-1。
        /// </returns>
        public int LastIndexOf(T item)
        {
            if (item == null)
            {
                // Scans from Count-1 down to 0, so the highest matching index is found first.
                for (int i = numElement - 1; i >= 0; i--)
                {
                    if (elements[i] == null)
                    {
                        return i;
                    }
                }
                return -1;
            }
            else
            {
                EqualityComparer<T> c = EqualityComparer<T>.Default;
                for (int j = numElement - 1; j >= 0; j--)
                {
                    if (c.Equals(elements[j], item))
                    {
                        return j;
                    }
                }
                return -1;
            }
        }
    }
}
