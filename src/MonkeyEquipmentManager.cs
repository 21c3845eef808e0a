/*
 * Builds a monkey character out of equipment prefabs loaded from Resources folders, one per slot
 * transform. The ids come either from the local player's equipped items or from an id array
 * received for a networked character. The body prefab is placed first because its ModelAssociation
 * supplies the neck offset used when the neck piece is placed last, and its Animator goes to the
 * player manager. The head prefab must contain a direct child named "LifeAnchor", which becomes
 * the anchor of the player's life bar. The feet and handle ids each fill two mirrored slots.
 */
using UnityEngine;
using Prototype;

public class MonkeyEquipmentManager : MonoBehaviour {
    public Transform bodySlot;
    public Transform faceSlot;
    public Transform feetSlot1;
    public Transform feetSlot2;
    public Transform handleSlot1;
    public Transform handleSlot2;
    public Transform headSlot;
    public Transform neckSlot;

    public Transform fireWeaponAnchor;
    public Transform waterWeaponAnchor;
    public Transform punchWeaponAnchor;
    public Transform fireWeaponMesh;
    public Transform waterWeaponMesh;
    public Transform punchWeaponMesh;

    public Renderer skinRenderer;
    public Texture defaultTexture;
    public Texture damagedTexture;

    /// <summary>
    /// Z offset for the neck piece, copied from the body prefab's ModelAssociation.neckAdjust. It
    /// keeps its last value between calls, so NetworkAssemble reuses it, or 0 before any body was
    /// placed, when the body slot was already filled.
    /// </summary>
    private float neckZPos = 0;
    /// <summary>
    /// Set from outside; when it is null, every hookup to the animator, weapon and life bar below
    /// is skipped.
    /// </summary>
    [HideInInspector] public PlayerManagerBase playerManager;

    /// <summary>
    /// Points the player's weapon at this model's three anchors, but only when playerManager and
    /// its weapon were assigned before Start runs.
    /// </summary>
    private void Start() {
      if(playerManager != null && playerManager.myWeapon != null) {
        playerManager.myWeapon.weaponPositionFire = fireWeaponAnchor;
        playerManager.myWeapon.weaponPositionWater = waterWeaponAnchor;
        playerManager.myWeapon.weaponPositionPunch = punchWeaponAnchor;
      }
    }

    public void Assemble(bool destroyChilds = false) {
      // Equipped ids are strings whose part after the first underscore is the prefab number, e.g.
      // "body_3" splits into ["body","3"] and loads Resources/BodyEquipment/3. A value without an
      // underscore throws IndexOutOfRangeException, and a non-numeric part throws FormatException.
      int bodyId = int.Parse(BackendFacade.Instance.inventoryManager.equippedItems[InventoryManager.SlotId.body].Split('_')[1]);
      int faceId = int.Parse(BackendFacade.Instance.inventoryManager.equippedItems[InventoryManager.SlotId.face].Split('_')[1]);
      int feetId = int.Parse(BackendFacade.Instance.inventoryManager.equippedItems[InventoryManager.SlotId.feet].Split('_')[1]);
      int handleId = int.Parse(BackendFacade.Instance.inventoryManager.equippedItems[InventoryManager.SlotId.handle].Split('_')[1]);
      int headId = int.Parse(BackendFacade.Instance.inventoryManager.equippedItems[InventoryManager.SlotId.head].Split('_')[1]);
      int neckId = int.Parse(BackendFacade.Instance.inventoryManager.equippedItems[InventoryManager.SlotId.neck].Split('_')[1]);

      // Clear the Slots
      if(destroyChilds) {
        // Enumerating a Transform yields its direct children, so only items hung directly on each
        // slot are destroyed.
        foreach(Transform equipment in bodySlot) {
            Destroy(equipment.gameObject);
        }

        foreach(Transform equipment in faceSlot) {
            Destroy(equipment.gameObject);
        }

        foreach(Transform equipment in feetSlot1) {
            Destroy(equipment.gameObject);
        }

        foreach(Transform equipment in feetSlot2) {
            Destroy(equipment.gameObject);
        }

        foreach(Transform equipment in handleSlot1) {
            Destroy(equipment.gameObject);
        }

        foreach(Transform equipment in handleSlot2) {
            Destroy(equipment.gameObject);
        }

        foreach(Transform equipment in headSlot) {
            Destroy(equipment.gameObject);
        }

        foreach(Transform equipment in neckSlot) {
            Destroy(equipment.gameObject);
        }
      }

      // Instantiate the Body Equipment
      GameObject go = Instantiate(Resources.Load("BodyEquipment/" + bodyId) as GameObject, bodySlot.position, bodySlot.rotation);
      // Assigning a parent keeps the world transform, so the local scale is reset afterwards to
      // make the item take the slot's scale. Every slot below follows the same pattern.
      go.transform.parent = bodySlot;
      go.transform.localScale = new Vector3(1, 1, 1);
      // Read here because the neck piece placed at the end is offset by it; a body prefab without
      // ModelAssociation makes this line throw.
      neckZPos = go.GetComponent<ModelAssociation>().neckAdjust;
      if(playerManager != null) {
        // Gives the player manager the animator of the newly loaded body model.
        playerManager.bodyAnimator = go.GetComponent<Animator>();
      }
      if(destroyChilds) {
        this.GetComponent<Animator>().Play("Aiming");
        go.GetComponent<Animator>().Play("Aiming");
      }
      // If it has to destroy the childs, because characters in scenarios, it just stops at the first Aiming frame
      

      // Instantiate the Face Equipment
      go = Instantiate(Resources.Load("FaceEquipment/" + faceId) as GameObject, faceSlot.position, faceSlot.rotation);
      go.transform.parent = faceSlot;
      go.transform.localScale = new Vector3(1, 1, 1);

      // Instantiate the Feet Equipment
      go = Instantiate(Resources.Load("FeetEquipment/" + feetId) as GameObject, feetSlot1.position, feetSlot1.rotation);
      go.transform.parent = feetSlot1;
      go.transform.localScale = new Vector3(1, 1, 1);

      // Instantiate the Feet Equipment
      go = Instantiate(Resources.Load("FeetEquipment/" + feetId) as GameObject, feetSlot2.position, feetSlot2.rotation);
      go.transform.parent = feetSlot2;
      go.transform.localScale = new Vector3(1, 1, 1);

      // Instantiate the Handle Equipment in RightHandle
      go = Instantiate(Resources.Load("HandleEquipment/" + handleId) as GameObject, handleSlot1.position, handleSlot1.rotation);
      go.transform.parent = handleSlot1;
      go.transform.localScale = new Vector3(1, 1, 1);

      // Instantiate the Handle Equipment in LeftHandle
      go = Instantiate(Resources.Load("HandleEquipment/" + handleId) as GameObject, handleSlot2.position, handleSlot2.rotation);
      go.transform.parent = handleSlot2;
      go.transform.localScale = new Vector3(1, 1, 1);

      // Instantiate the Head Equipment
      go = Instantiate(Resources.Load("HeadEquipment/" + headId) as GameObject, headSlot.position, headSlot.rotation);
      // Transform.Find with a plain name searches only direct children and returns null when
      // absent, which makes .gameObject throw.
      GameObject lifePivot = go.transform.Find("LifeAnchor").gameObject;
      // The life bar is only re-anchored when the player manager exists and has a life pivot;
      // lifeBG must carry a LifebarAlignment component.
      if(playerManager != null && playerManager.lifePivot) {
        Transform lifeAnchor = lifePivot.transform;
        playerManager.lifeBG.GetComponent<LifebarAlignment>().lifeAnchor = lifeAnchor;
      }
      go.transform.parent = headSlot;
      go.transform.localScale = new Vector3(1, 1, 1);

      // Instantiate the Neck Equipment
      go = Instantiate(Resources.Load("NeckEquipment/" + neckId) as GameObject, neckSlot.position, neckSlot.rotation);
      go.transform.parent = neckSlot;
      // Set after parenting so the offset is in the neck slot's local space; a neckAdjust of 0.2
      // puts the neck piece 0.2 units along the slot's z axis.
      go.transform.localPosition = new Vector3(0, 0, neckZPos);
      go.transform.localScale = new Vector3(1, 1, 1);
    }

    /// <summary>
    /// Fills only slots that have no child yet, so a repeated call leaves already-dressed slots
    /// untouched whatever ids it carries. itemIds needs at least six entries, and its ids are used
    /// as numbers directly, without the string parsing done in Assemble.
    /// </summary>
    public void NetworkAssemble(int[] itemIds) {
      // 0 -> body
      // 1 -> face
      // 2 -> feet
      // 3 -> handle
      // 4 -> head
      // 5 -> neck
      // Instantiate the Body Equipment
      if(bodySlot.transform.childCount == 0) {
        GameObject go;
        go = Instantiate(Resources.Load("BodyEquipment/" + itemIds[0]) as GameObject, bodySlot.position, bodySlot.rotation);
        go.transform.parent = bodySlot;
        go.transform.localScale = new Vector3(1, 1, 1);
        // Only refreshed when the body slot was empty; otherwise the neck below uses whatever
        // offset was stored earlier.
        neckZPos = go.GetComponent<ModelAssociation>().neckAdjust;
        if(playerManager != null) {
          playerManager.bodyAnimator = go.GetComponent<Animator>();
        }
      }

      // Instantiate the Face Equipment
      if(faceSlot.transform.childCount == 0) {
        GameObject go;
        go = Instantiate(Resources.Load("FaceEquipment/" + itemIds[1]) as GameObject, faceSlot.position, faceSlot.rotation);
        go.transform.parent = faceSlot;
        go.transform.localScale = new Vector3(1, 1, 1);
      }

      // Instantiate the Feet Equipment
      if(feetSlot1.transform.childCount == 0) {
        GameObject go;
        go = Instantiate(Resources.Load("FeetEquipment/" + itemIds[2]) as GameObject, feetSlot1.position, feetSlot1.rotation);
        go.transform.parent = feetSlot1;
        go.transform.localScale = new Vector3(1, 1, 1);
      }

      // Instantiate the Feet Equipment
      if(feetSlot2.transform.childCount == 0) {
        GameObject go;
        go = Instantiate(Resources.Load("FeetEquipment/" + itemIds[2]) as GameObject, feetSlot2.position, feetSlot2.rotation);
        go.transform.parent = feetSlot2;
        go.transform.localScale = new Vector3(1, 1, 1);
      }

      // Instantiate the Handle Equipment in RightHandle
      if(handleSlot1.transform.childCount == 0) {
        GameObject go;
        go = Instantiate(Resources.Load("HandleEquipment/" + itemIds[3]) as GameObject, handleSlot1.position, handleSlot1.rotation);
        go.transform.parent = handleSlot1;
        go.transform.localScale = new Vector3(1, 1, 1);
      }

      // Instantiate the Handle Equipment in LeftHandle
      if(handleSlot2.transform.childCount == 0) {
        GameObject go;
        go = Instantiate(Resources.Load("HandleEquipment/" + itemIds[3]) as GameObject, handleSlot2.position, handleSlot2.rotation);
        go.transform.parent = handleSlot2;
        go.transform.localScale = new Vector3(1, 1, 1);
      }

      // Instantiate the Head Equipment
      if(headSlot.transform.childCount == 0) {
        GameObject go;
        go = Instantiate(Resources.Load("HeadEquipment/" + itemIds[4]) as GameObject, headSlot.position, headSlot.rotation);
        GameObject lifePivot = go.transform.Find("LifeAnchor").gameObject;
        // Unlike Assemble, only playerManager is checked here, not its life pivot.
        if(playerManager != null) {
          Transform lifeAnchor = lifePivot.transform;
          playerManager.lifeBG.GetComponent<LifebarAlignment>().lifeAnchor = lifeAnchor;
        }
        go.transform.parent = headSlot;
        go.transform.localScale = new Vector3(1, 1, 1);
      }

      // Instantiate the Neck Equipment
      if(neckSlot.transform.childCount == 0) {
        GameObject go;
        go = Instantiate(Resources.Load("NeckEquipment/" + itemIds[5]) as GameObject, neckSlot.position, neckSlot.rotation);
        go.transform.parent = neckSlot;
        // Placed last so it uses the offset read from the body above.
        go.transform.localPosition = new Vector3(0, 0, neckZPos);
        go.transform.localScale = new Vector3(1, 1, 1);
      }
    }
      
  // Update is called once per frame
  void Update() {
      
  }
}
