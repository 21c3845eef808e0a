// Blank placeholder art: the models the game loads from Resources (the monkey and its equipment), with the parts
// the scripts look for and nothing to see.
using UnityEngine;

namespace Example
{
    public static class Art
    {
        // Registers models 0..count-1 of every kind; a body with id b needs the special model bodyModels[b] (0 if none).
        public static void Register(int count = 20, params int[] bodyModels)
        {
            // Each kind gets one model per index, so with the default count of 20 the paths run
            // from SpecialEquipment/0 to SpecialEquipment/19, and the same for every other kind; a
            // count of 0 registers nothing.
            for (int i = 0; i < count; i++)
            {
                // The special model is a whole monkey; Scenes.Player instantiates
                // SpecialEquipment/0 and takes its Animator, so building the menu needs a count of
                // at least 1.
                Engine.AddResource("SpecialEquipment/" + i, Monkey("Monkey" + i));
                GameObject body = Engine.Prefab("Body" + i);
                body.AddComponent<Animator>();
                // An index past the end of bodyModels falls back to 0: Register(20, 0, 3) gives
                // Body1 modelRequired 3 and every other body 0, and with no extra arguments every
                // body gets 0.
                body.AddComponent<ModelAssociation>().modelRequired = i < bodyModels.Length ? bodyModels[i] : 0;
                Engine.AddResource("BodyEquipment/" + i, body);
                GameObject head = Engine.Prefab("Head" + i);
                Child(head, "LifeAnchor");
                Engine.AddResource("HeadEquipment/" + i, head);
                // These four kinds are bare prefabs with no components or children.
                foreach (string kind in new[] { "Face", "Feet", "Handle", "Neck" })
                {
                    Engine.AddResource(kind + "Equipment/" + i, Engine.Prefab(kind + i));
                }
            }
        }

        /// <summary>
        /// Each slot and anchor of the MonkeyEquipmentManager is an empty child named after it;
        /// Scenes.MenuShown counts the children of bodySlot to tell whether a body has been put on.
        /// </summary>
        static GameObject Monkey(string name)
        {
            GameObject monkey = Engine.Prefab(name);
            monkey.AddComponent<Animator>();
            var mem = monkey.AddComponent<MonkeyEquipmentManager>();
            mem.bodySlot = Child(monkey, "Body");
            mem.faceSlot = Child(monkey, "Face");
            mem.feetSlot1 = Child(monkey, "Foot1");
            mem.feetSlot2 = Child(monkey, "Foot2");
            mem.handleSlot1 = Child(monkey, "Hand1");
            mem.handleSlot2 = Child(monkey, "Hand2");
            mem.headSlot = Child(monkey, "Head");
            mem.neckSlot = Child(monkey, "Neck");
            mem.fireWeaponAnchor = Child(monkey, "FireAnchor");
            mem.waterWeaponAnchor = Child(monkey, "WaterAnchor");
            mem.punchWeaponAnchor = Child(monkey, "PunchAnchor");
            mem.fireWeaponMesh = Mesh(mem.fireWeaponAnchor, "FireGun");
            mem.waterWeaponMesh = Mesh(mem.waterWeaponAnchor, "WaterGun");
            mem.punchWeaponMesh = Mesh(mem.punchWeaponAnchor, "punchWeapon");
            mem.skinRenderer = monkey.AddComponent<Renderer>();
            return monkey;
        }

        static Transform Mesh(Transform parent, string name)
        {
            Transform mesh = Child(parent.gameObject, name);
            mesh.gameObject.tag = "WeaponMesh";
            mesh.gameObject.AddComponent<Renderer>();
            return mesh;
        }

        /// <summary>
        /// SetParent with worldPositionStays false keeps the new object's identity local transform,
        /// so the child sits at its parent's origin; Scenes also uses this to nest the ranking
        /// containers.
        /// </summary>
        public static Transform Child(GameObject parent, string name)
        {
            var go = new GameObject(name);
            go.transform.SetParent(parent.transform, false);
            return go.transform;
        }
    }
}
