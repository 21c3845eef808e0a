/*
 * Reusable pool of bot players, parented under this object. Awake creates initialCount inactive
 * bots and publishes the pool as Instance. PoolInstantiate hands out the first inactive bot, or
 * creates one more when all are in use. PoolDestroy returns a bot by deactivating it.
 */
using System.Collections.Generic;
using UnityEngine;

namespace Prototype
{
    public class BotPool : MonoBehaviour
    {
        public PlayerManager botPrefab;
        public int initialCount;

        protected List<PlayerManager> botList;

        private static BotPool instance = null;
        public static BotPool Instance
        {
            get { return instance; }
        }

        void Awake()
        {
            botList = new List<PlayerManager>(initialCount);
            for (int i = 0; i < initialCount; ++i)
            {
                PlayerManager inst = GameObject.Instantiate(botPrefab, transform);
                inst.isBot = true;
                inst.gameObject.SetActive(false);
                botList.Add(inst);
            }
            // Instance is set only after the pool is filled, so it reads null before this Awake
            // runs.
            instance = this;
        }

        public PlayerManager PoolInstantiate()
        {
            PlayerManager inst = FindFreeInstance(botList);

            if (inst == null)
            {
                // A bot created here keeps the prefab's active state and joins the list so later
                // calls can reuse it.
                inst = GameObject.Instantiate(botPrefab, transform);
                inst.isBot = true;
                botList.Add(inst);
            }

            return inst;
        }

        public void PoolDestroy(PlayerManager inst)
        {
            inst.gameObject.SetActive(false);
        }

        protected PlayerManager FindFreeInstance(List<PlayerManager> list)
        {
            for (int i = 0; i < list.Count; ++i)
            {
                // An inactive bot counts as free, and it is switched on before being returned.
                if (!list[i].gameObject.activeSelf)
                {
                    list[i].gameObject.SetActive(true);
                    return list[i];
                }
            }
            return null;
        }

    }
}
