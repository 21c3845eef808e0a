/*
 * A pool of projectiles that are reused instead of created and destroyed. Awake fills one list per
 * WeaponType value with initialCount inactive copies. PoolInstantiate hands out the first inactive
 * copy of that type, growing the list when none is free, then places it, launches it and activates
 * it. PoolDestroy only deactivates a projectile, which makes it free again.
 */
using System.Collections.Generic;
using UnityEngine;

namespace Prototype
{
    public class ProjectilePool : MonoBehaviour
    {
        public Projectile waterProjectile;
        public Projectile punchProjectile;
        public Projectile fireProjectile;
        public int initialCount;

        // One list per weapon type; Brain shots use the punch projectile, as Weapon uses the punch position for them
        protected List<Projectile>[] projectileLists;

        private static ProjectilePool instance = null;
        public static ProjectilePool Instance
        {
            get { return instance; }
        }

        void Awake()
        {
            // One list per enum value. Indexing by (int)type relies on the WeaponType values
            // running from 0 upward without gaps.
            projectileLists = new List<Projectile>[System.Enum.GetValues(typeof(PlayerManagerBase.WeaponType)).Length];
            for (int t = 0; t < projectileLists.Length; ++t)
            {
                projectileLists[t] = new List<Projectile>(initialCount);
                for (int i = 0; i < initialCount; ++i)
                {
                    projectileLists[t].Add(NewInstance((PlayerManagerBase.WeaponType)t));
                }
            }
            // Instance is published only after every list is filled.
            instance = this;
        }

        public Projectile PoolInstantiate(PlayerManagerBase owner, PlayerManagerBase.WeaponType type, Vector3 position, Quaternion rotation, int group)
        {
            Projectile inst = FindFreeInstance(projectileLists[(int)type]);

            // For example, with initialCount 3 and all three copies active, a fourth shot creates
            // and adds a fourth copy, so a list never shrinks.
            if (inst == null)
            {
                inst = NewInstance(type);
                projectileLists[(int)type].Add(inst);
            }

            inst.transform.position = position;
            inst.transform.rotation = rotation;
            // Launch runs before the object is activated, so it is already set up when it becomes
            // active.
            inst.Launch(owner, type);
            inst.gameObject.SetActive(true);

            return inst;
        }

        public void PoolDestroy(Projectile inst)
        {
            inst.gameObject.SetActive(false);
        }

        protected Projectile NewInstance(PlayerManagerBase.WeaponType type)
        {
            Projectile prefab;
            switch (type)
            {
                case PlayerManagerBase.WeaponType.Fire:
                    prefab = fireProjectile; break;
                case PlayerManagerBase.WeaponType.Water:
                    prefab = waterProjectile; break;
                // Any type other than Fire or Water uses the punch prefab.
                default:
                    prefab = punchProjectile; break;
            }

            // New copies are children of the pool and start inactive, so FindFreeInstance sees
            // them as free.
            Projectile inst = GameObject.Instantiate(prefab, transform);
            inst.gameObject.SetActive(false);
            return inst;
        }

        protected Projectile FindFreeInstance(List<Projectile> list)
        {
            for (int i = 0; i < list.Count; ++i)
            {
                // A projectile counts as free only when its own active flag is off.
                if (!list[i].gameObject.activeSelf)
                {
                    return list[i];
                }
            }
            return null;
        }
    }
}
