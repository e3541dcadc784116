/*
 * Keeps one pool of items per item type in a singleton and tops each pool up to a requested size.
 * A pool's registered create callback builds items of m_CurType, which GetItem sets just before
 * asking the pool, so an item the pool builds from it matches the type being requested.
 * AddItemFromFile always discards and rebuilds the pool for a type, while AddItem only adds the
 * shortfall. Count reports how many items AddItem has created in total.
 */
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using ExEngine.SceneGraph;
using ExEngine;

namespace GarteRio
{
    public class ItemPoolMan : ExSingleton<ItemPoolMan>
    {
        Dictionary<Item.Type, Pool<Item>> m_PoolMap;

        LinkedList<Item> m_listItem;

        Item.Type m_CurType;

        /// <summary>
        /// Incremented only by AddItem; RemoveItem and AddItemFromFile leave it unchanged.
        /// </summary>
        int COUNT;

        public int Count { get { return COUNT; } }

        public ItemPoolMan()
        {
            m_PoolMap = new Dictionary<Item.Type, Pool<Item>>(new Item.TypeComparer());

            m_listItem = new LinkedList<Item>();
        }


        public void AddItem(Item.Type type, int count)
        {
            Pool<Item> pool = null;

            if (!m_PoolMap.TryGetValue(type, out pool))
            {
                // 인스턴스 생성			
                pool = new Pool<Item>();
                // The callback reads m_CurType, so it depends on GetItem having set that field
                // first.
                pool.RegisterToCreate(CreateNewItem);

                m_PoolMap.Add(type, pool);
            }

            // Only the shortfall is created. For example, a pool holding 3 with count 5 gets 2 new
            // items; if count is not above pool.Count, the result is zero or negative, so the loop
            // does nothing and Count is unchanged.
            int createNum = count - pool.Count;

            for (int i = 0; i < createNum; ++i)
            {
                pool.AddObject(CreateItem(type));

            }

            if (createNum > 0) { COUNT += createNum; }
        }

        public Item GetItem(Item.Type type)
        {
            m_CurType = type;
            // Records the type for the pool's create callback before fetching. The dictionary
            // indexer throws KeyNotFoundException if no pool exists for this type.
            return m_PoolMap[type].GetObject();
        }


        private Item CreateNewItem()
        {
            return CreateItem(m_CurType);
        }

        private Item CreateItem(Item.Type type)
        {
            Item item = null;

            // The type must be one of the six listed cases; item stays null for any other value.
            switch (type)
            {
                case Item.Type.EVOLUTION:
                    item = new EvolutionItem();
                    break;
                case Item.Type.SCORE:
                    item = new ScoreItem();
                    break;
                case Item.Type.CP:
                    item = new CPItem();
                    break;
                case Item.Type.BOMB:
                    item = new BombItem();
                    break;
                case Item.Type.LIFE:
                    item = new LifeItem();
                    break;
                case Item.Type.BOSS_EP:
                    item = new BossRewardItem();
                    break;
            }

            item.Init();

            return item;
        }
        
        
        public void RemoveItem(Item.Type type)
        {
            Pool<Item> pool = null;
            if (!m_PoolMap.TryGetValue(type, out pool))
            {
                return;
            }

            // Absent types are ignored. Otherwise the pool is disposed and removed, so a later
            // AddItem or AddItemFromFile creates a fresh one.
            pool.Dispose();
            m_PoolMap.Remove(type);
        }

        public void AddItemFromFile(Item.Type type, int count)
        {
            // After this removal, the lookup below never finds a pool, so a new pool is always
            // built and filled.
            RemoveItem(type);


            Pool<Item> pool = null;

            if (!m_PoolMap.TryGetValue(type, out pool))
            {
                // 인스턴스 생성			
                pool = new Pool<Item>();
                pool.RegisterToCreate(CreateNewItemFromFile);

                m_PoolMap.Add(type, pool);
            }

            // The check keeps the count passed to the overload positive, which its != loop relies
            // on to end.
            if (pool.Count < count)
            {
                AddItemFromFile(pool, type, count - pool.Count); 
            }

        }

        private void AddItemFromFile(Pool<Item> pool, Item.Type type , int count)
        {
            for (int i = 0; i != count; ++i)
            {
                pool.AddObject(CreateItemFromFile(type));
            }
        }

        private Item CreateNewItemFromFile()
        {
            return CreateItemFromFile(m_CurType);
        }

        private Item CreateItemFromFile(Item.Type type)
        {
            return CreateItem(type);
        }

    }
}
