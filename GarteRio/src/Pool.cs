/*
 * Mutex-guarded pool of poolable objects kept in a linked list. GetObject returns the first object
 * whose IsWaiting is true. Otherwise it builds one through the registered factory or the
 * parameterless constructor and puts it at the front. Objects stay in the list while in use, and
 * their own IsWaiting state decides whether they can be reused. Dispose disposes every held object
 * that implements IDisposable.
 */
using System;
using System.Collections.Generic;
using System.Threading;
namespace GarteRio
{
    public class Pool<T> : IDisposable where T : IPoolable, new()
    {
        //- Member
        bool m_Disposed = false;
        LinkedList<T> m_listObject;
        Mutex m_Mutex;
        
        //- Properties
        public int Count { get { return m_listObject.Count; } }
        /// <summary>
        /// Exposes the live list without taking the lock.
        /// </summary>
        public LinkedList<T> List { get { return m_listObject; } }

        FuncCreateObject m_FuncCreateObject;
        public delegate T FuncCreateObject();

        public Pool() : this(0)
        {
        }
        public Pool(int nDefaultNum)
        {
            m_Mutex = new Mutex();
            m_listObject = new LinkedList<T>();

            // Runs before any factory can be registered, so these objects always come from new
            // T().
            for (int i = 0; i != nDefaultNum; ++i)
                CreateObject();
        }
        ~Pool()
        {
            Dispose(false);
        }
        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }
        void Dispose(bool isDisposing)
        {
            if (m_Disposed)
                return;

            // Held objects are disposed only on an explicit Dispose. The finalizer path just marks
            // the pool as disposed.
            if (isDisposing)
            {
                try
                {
                    m_Mutex.WaitOne();
                    foreach (T node in m_listObject)
                    {
                        IDisposable disposable = node as IDisposable;

                        if (disposable != null)
                            disposable.Dispose();
                    }
                    m_listObject.Clear();
                }
                finally
                {
                    m_Mutex.ReleaseMutex();
                }
            }
            m_Disposed = true;
        }

        public void RegisterToCreate(FuncCreateObject func)
        {
            // Delegates combine, and when several are registered only the last one's return value
            // is used.
            m_FuncCreateObject += func;
        }
        
        public T GetObject()
        {
            T node = default(T);
         
            try
            {
                m_Mutex.WaitOne();

                bool found = false;
                foreach (T waitNode in m_listObject)
                {
                    if (waitNode.IsWaiting())
                    {
                        node = waitNode;
                        found = true;
                        break;
                    }
                }
                if (!found)
                {
                    CreateObject();
                    // CreateObject adds at the front, so First is the object just made.
                    node = m_listObject.First.Value;
                }
            }
            finally
            {
                m_Mutex.ReleaseMutex();
            }
            
            return node;
        }
        public void AddObject(T newObj)
        {
            try
            {
                m_Mutex.WaitOne();
                m_listObject.AddFirst(newObj);
            }
            finally
            {
                m_Mutex.ReleaseMutex();
            }
        }
        /// <summary>
        /// Takes no lock itself. It is called from the constructor or inside GetObject's locked
        /// section.
        /// </summary>
        private void CreateObject()
        {
            T newObject;

            if (m_FuncCreateObject != null)
            {
                newObject = m_FuncCreateObject();
            }
            else
            {
                newObject = new T();
            }
            m_listObject.AddFirst(newObject);
        }
    }
}
